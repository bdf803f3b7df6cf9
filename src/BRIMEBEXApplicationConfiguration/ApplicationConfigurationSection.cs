/*
 * Loads a named custom section from the web configuration when running under ASP.NET or WCF, or
 * from the executable's configuration otherwise, and keeps the opened Configuration so that edits
 * to the section can be saved back. GetSection is the only code here that sets Config, so
 * PersistConfig works only on instances it returned; the connection string properties read the
 * application's default connection strings, not the opened file.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Web.Configuration;
using System.Web;

namespace BRIMEBEX.BRIMEBEXApplicationConfiguration
{
    public class ApplicationConfigurationSection : ConfigurationSection
    {
        private Configuration _config;

        internal Configuration Config
        {
            get { return _config; }
            set { _config = value; }
        }

        protected ApplicationConfigurationSection()
        { }

        public static ApplicationConfigurationSection GetSection(string sectionName)
        {
            Configuration config = null;

            try
            {
                // A current HTTP or WCF operation context means a web host, so the root web.config
                // ("~") is opened; otherwise the exe's own config file with no user-level
                // overrides.
                if (HttpContext.Current != null || OperationContext.Current != null)
                {
                    config = WebConfigurationManager.OpenWebConfiguration("~");
                }
                else
                {
                    config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                }

                ApplicationConfigurationSection section =
                        config.Sections[sectionName] as ApplicationConfigurationSection;

                // A missing section and a section of another type both give null from the as-cast,
                // and both raise ConfigurationErrorsException naming the section.
                if (section == null)
                {
                    throw new ConfigurationErrorsException(
                        String.Format("The section name \"{0}\" does not exist in the configuration file.", sectionName));
                }
                // Keeping the opened Configuration is what lets PersistConfig save later changes.
                section.Config = config;
                return section;
            }
            finally
            {
                config = null;
            }
        }

        #region Properties
        [ConfigurationProperty("appCode", DefaultValue = "")]
        public string AppCode
        {
            get { return (string)this["appCode"]; }
            set { this["appCode"] = value; }
        }
        [ConfigurationProperty("connectionStringName", DefaultValue = "")]
        public string ConnectionStringName
        {
            get { return (string)this["connectionStringName"]; }
            set { this["connectionStringName"] = value; }
        }

        public string ConnectionString
        {
            get 
            {
                // An unknown ConnectionStringName yields "" instead of throwing.
                ConnectionStringSettings settings =
                    ConfigurationManager.ConnectionStrings[this.ConnectionStringName];
                if (settings != null)
                    return settings.ConnectionString;
                return "";
            }
        }

        public string ProviderName
        {
            get
            {
                ConnectionStringSettings settings =
                ConfigurationManager.ConnectionStrings[this.ConnectionStringName];
                if (settings != null)
                    return settings.ProviderName;
                return "";
            }
        }

        /// <summary>
        /// As the default collection, its add, remove and clear elements sit directly inside the
        /// section element.
        /// </summary>
        [ConfigurationProperty("settings", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(NameValueConfigurationCollection), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
        public NameValueConfigurationCollection Settings
        {
            get
            {
                return (System.Configuration.NameValueConfigurationCollection)base["settings"];
            }
        }

        #endregion Properties

        /// <summary>
        /// Full mode writes every property, unchanged defaults included.
        /// </summary>
        public void PersistConfig()
        {
            if (_config != null)
                _config.Save(ConfigurationSaveMode.Full);
            else
                throw new InvalidOperationException("This can only be called if this object was created using the static GetSection method.");
        }
    }
}
