using BRIMEBEX.BRIMEBEXApplicationConfiguration;
using BRIMEBEX.Security;
using BRIMEBEX.Security.BusinessEntities;
using BRIMEBEX.Security.BusinessProcessControllers;
using BRIMEBEX.Security.Cryptography;

namespace BRIMEBEX.Security.ActiveDirectory
{
    /// <summary>
    /// Provides a access to the ActiveDirectory custom configuration 
    /// section defined in the configuration file.
    /// </summary>
    internal class Settings
    {
        private static Settings _config = null;
        private static DomainDictionary _domainDictionary = null;
        private ApplicationConfigurationSection _configSection = null;		

        /// <summary>
        /// Private constructor. Can only construct internally. 
        /// </summary>
        private Settings()
        {
            _configSection = ApplicationConfigurationSection.GetSection("ActiveDirectory");
        }

        /// <summary>
        /// Gets the single instance of the Settings object.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (_config == null)
                    _config = new Settings();
                return _config;
            }
        }

        /// <summary>
        /// Property will be used by all clases that inherent from the DataAccessLogicBase class
        /// to get the connection string name in Common Config.
        /// </summary> 
        /// <returns>A connection string name for the Security Database in Common.</returns>
        internal string ConnectionString
        {
            get
            {
                return _configSection.ConnectionString;
            }
        }

        /// <summary>
        /// Gets the ADLookup information.
        /// </summary> 
        /// <returns>ADLookup information</returns>
        public IADLookup GetADLookupInfo(string domainName)
        {
            _domainDictionary = GetAllDomains();
            return _domainDictionary[domainName];
        }

        /// <summary>
        /// Gets all the Domain information.
        /// </summary>
        /// <returns>ADMEntityDictionary which consists of the domain details.</returns>
        private static DomainDictionary GetAllDomains()
        {
            using (SecurityBPC bpcController = new SecurityBPC())
            {
                return bpcController.GetAllDomains();
            }
        }

        public string ADPath
        {
            get 
            {
                return CryptographyHelper.Decrypt(_configSection.Settings["Path"].Value);
            }
        }

        public string ADServer
        {
            get
            {
                return CryptographyHelper.Decrypt(_configSection.Settings["Server"].Value);
            }
        }

        public string ADAdminUser
        {
            get
            {
                return CryptographyHelper.Decrypt(_configSection.Settings["AdminUser"].Value);
            }
        }

        public string ADAdminPassword
        {
            get
            {
                return CryptographyHelper.Decrypt(_configSection.Settings["AdminPassword"].Value);
            }
        }

        public string NewUserPassword
        {
            get
            {
                return CryptographyHelper.Decrypt(_configSection.Settings["NewUserPassword"].Value);
            }
        }
    }
}
