/*
 * Loads the configured directory domains from the security database into a DomainDictionary keyed
 * by domain name. The constructor takes its connection string from the Active Directory settings
 * singleton. Before executing, GetAllDomains sets the stored procedure, clears the parameters and
 * registers the record-count output parameter.
 */
using System;
using System.Data;
using BRIMEBEX.Security;
using BRIMEBEX.Security.ActiveDirectory;
using BRIMEBEX.DataAccessLogic;

namespace BRIMEBEX.Security.DataAccessLogic
{
    internal class SecurityDAL : DataAccessLogicBase
    {
        #region Constructors

        internal SecurityDAL()
        {
            ConnectionString = Settings.Instance.ConnectionString;
        }
        #endregion

        internal DomainDictionary GetAllDomains()
        {
            ADLookup objADLookup;
            DomainDictionary outDictionary = new DomainDictionary();

            CommandText = "SecMan.sps_Domain";
            ClearAllParameters();
            AddOutParameter("@NumberOfRecords", SqlDbType.Int);

            using (IDataReader reader = ExecuteReader())
            {
                while (reader.Read())
                {
                    objADLookup = new ADLookup();

                    // Path and credentials are stored exactly as read, in the Encrypted
                    // properties, without being decrypted here.
                    objADLookup.EncryptedLDAPPath = GetFieldValue<String>(reader["Path"]);
                    objADLookup.EncryptedUserName = GetFieldValue<String>(reader["AdminUser"]);
                    objADLookup.EncryptedPassword = GetFieldValue<String>(reader["AdminPassword"]);

                    // Each row's Name column becomes the dictionary key for that domain's lookup
                    // entry.
                    outDictionary.Add(GetFieldValue<String>(reader["Name"]), objADLookup);
                }
            }

            return outDictionary;
        }
    }
}
