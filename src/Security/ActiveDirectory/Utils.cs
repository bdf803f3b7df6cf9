using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using BRIMEBEX.Security.BusinessEntities;
using BRIMEBEX.Security.Cryptography;
using System.Security.Principal;

namespace BRIMEBEX.Security.ActiveDirectory
{
    internal class Utils
    {
        /// <summary>
        /// Creates a DirectoryEntry for the configured Active Directory path using the configured user/password.
        /// </summary>
        public static DirectoryEntry GetDirectoryObject()
        {
            return Utils.GetDirectoryObject(
                Settings.Instance.ADPath, Settings.Instance.ADAdminUser, Settings.Instance.ADAdminPassword);
        }

        public static DirectoryEntry GetDirectoryObject(string domainName)
        {
            IADLookup adLookup = Settings.Instance.GetADLookupInfo(domainName);

            return Utils.GetDirectoryObject(
                CryptographyHelper.Decrypt(adLookup.EncryptedLDAPPath), 
                CryptographyHelper.Decrypt(adLookup.EncryptedUserName),
                CryptographyHelper.Decrypt(adLookup.EncryptedPassword));
        }

        /// <summary>
        /// Creates a DirectoryEntry for the configured Active Directory path using the specified user/password.
        /// </summary>
        /// <param name="activeDirectoryUserName">The user name to connect with.</param>
        /// <param name="activeDirectoryPassword">The password for the user specified.</param>
        public static DirectoryEntry GetDirectoryObject(string activeDirectoryUserName, string activeDirectoryPassword)
        {
            return Utils.GetDirectoryObject(
                Settings.Instance.ADPath, activeDirectoryUserName, activeDirectoryPassword);
        }

        /// <summary>
        /// Creates a DirectoryEntry for the given active directory path using the specified user/password.
        /// </summary>
        /// <param name="activeDirectoryPath">The path to connect to - for example: LDAP://DC01 </param>
        /// <param name="activeDirectoryUserName">The user name to connect with.</param>
        /// <param name="activeDirectoryPassword">The password for the user specified.</param>
        public static DirectoryEntry GetDirectoryObject(string activeDirectoryPath, string activeDirectoryUserName, string activeDirectoryPassword)
        {
            if (string.IsNullOrEmpty(activeDirectoryUserName))
                return new DirectoryEntry(activeDirectoryPath, null, null, AuthenticationTypes.Secure);
            else
                return new DirectoryEntry(activeDirectoryPath, activeDirectoryUserName, activeDirectoryPassword, AuthenticationTypes.Secure);
        }

        /// <summary>
        /// Creates a DirectoryEntry using a DirectorySearcher to resolve the object.
        /// Encapsulates the logic behind the heirachical nature of AD objects with a filter search.
        /// </summary>
        /// <param name="filter">The LDAP search string.</param>
        /// <param name="path">The path to the root of the search.</param>
        /// <param name="userName">The Active Directory user name.</param>
        /// <param name="password">The password for the user.</param>
        public static DirectoryEntry GetDirectoryObjectByFilter(string filter, string path, string userName, string password)
        {
            using (DirectoryEntry root = Utils.GetDirectoryObject(path, userName, password))
            using (DirectorySearcher dirSearcher = new DirectorySearcher(root, filter))
            {
                SearchResult result = dirSearcher.FindOne();
                return (result != null) ? Utils.GetDirectoryObject(result.Path, userName, password): null;
            }
        }

        public static SearchResultCollection GetDirectoryObjects(string filter, List<string> propertiesToLoad, string domainName)
        {
            DirectorySearcher dirSearcher = new DirectorySearcher(
                Utils.GetDirectoryObject(domainName), filter);

            foreach (string property in propertiesToLoad)
            {
                dirSearcher.PropertiesToLoad.Add(property);
            }
            
            dirSearcher.PageSize = 5;

            return dirSearcher.FindAll();
        }

        /// <summary>
        /// Sets the value of a property of an entry in Active Directory.
        /// </summary>
        /// <param name="entry">The active directory object to set the property on.</param>
        /// <param name="name">The property to set.</param>
        /// <param name="value">The value to set.</param>
        public static void SetProperty(DirectoryEntry entry, string name, string value)
        {
            if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(value))
            {
                if (entry.Properties.Contains(name))
                    entry.Properties[name][0] = value;
                else
                    entry.Properties[name].Add(value);
            }
        }

        /// <summary>
        /// Gets a property value from the given DirectoryEntry or returns an empty string.
        /// </summary>
        /// <param name="entry">the DirectoryEntry to look in</param>
        /// <param name="name">the property to search for</param>
        /// <returns>the property value as a string or String.Empty</returns>
        public static string GetProperty(DirectoryEntry entry, string name)
        {
            if (entry.Properties.Contains(name))
                return entry.Properties[name][0].ToString();
            else
                return String.Empty;
        }

        public static string GetProperty(SearchResult result, string name)
        {
            if (result.Properties.Contains(name))
                return result.Properties[name][0].ToString();
            else
                return String.Empty;
        }

        public static string GetSID(DirectoryEntry entry)
        {
            SecurityIdentifier SID = new SecurityIdentifier((byte[])entry.Properties["objectSID"][0], 0);
            return SID.Value;
        }

        public static string GetSID(SearchResult result)
        {
            SecurityIdentifier SID = new SecurityIdentifier((byte[])result.Properties["objectSID"][0], 0);
            return SID.Value;
        }

        public static string GetLDAPDomain(string ldapPath)
        {
            StringBuilder LDAPPath = new StringBuilder(); 
            string [] x = ldapPath.Split('.');
            for (int i = 0; i < x.Length; i++)
            {
                LDAPPath.Append("DC=" + x[i]);
                if (i < x.GetUpperBound(0))
                    LDAPPath.Append(",");
            }
            return LDAPPath.ToString();
        }

        public static bool IsAccountActive(int userAccountControl)
        {
            int flagExists = userAccountControl &
                Convert.ToInt32(ADAccountOptions.UF_ACCOUNTDISABLE);
            return flagExists <= 0;
        }


    }


    /// <summary>
    /// Provides standard error messages for thrown exceptions.
    /// </summary>
    internal static class ErrorMessages
    {
        public static readonly string InitialsTooLong = "Middle Initials cannot be more than six characters";
    }
}
