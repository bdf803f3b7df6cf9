/*
 * Lists the directory domains visible to the machine as lookup entries, each with an LDAP path as
 * ID and the enumerated domain name as Name. Each domain is resolved on its own. A domain that
 * cannot be found is skipped, and the enumeration continues with the rest.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Exceptions;


namespace BRIMEBEX.Net.NetworkManagement
{
    public static class NetworkManager
    {
        public static LookUpBECollection<string> GetCurrentDomains()
        {
            LookUpBECollection<string> lookUpBE = new LookUpBECollection<string>();

            // Get the multiple domains and add it to an array of domains contained in the current domain
            ServerEnumerator serverEnum = new ServerEnumerator(ServerType.DomainEnum);
            LookupBE<string> lookUpBELDAP;
            while (serverEnum.MoveNext())
            {
                // A new entry for each domain keeps a failed lookup from carrying the previous
                // domain's values into the result.
                lookUpBELDAP = new LookupBE<string>();
                try
                {
                    // Get the current domain from the Enviornment
                    lookUpBELDAP.ID = "LDAP://" + System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(DirectoryContextType.Domain,serverEnum.Current.ToString())).Name;
                    // Name is set only after the LDAP lookup succeeds, so a non-empty Name marks a
                    // resolved domain and decides inclusion below.
                    lookUpBELDAP.Name = serverEnum.Current.ToString();
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                {
                    // If a specific domain has some problem in gettting retrival it should fail the current domain and moves to the next domain
                }

                // If the specific domain is found in the search it will be included in the return.
                if (!string.IsNullOrEmpty(lookUpBELDAP.Name))
                {
                    lookUpBE.Add(lookUpBELDAP);
                }
                
            }
            return lookUpBE;
        }
    }
}
