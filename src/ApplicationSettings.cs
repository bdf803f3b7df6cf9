/*
 * Exposes the web application's configuration as static properties that re-read the config on
 * every access, from appSettings, connection strings and the machine-level mail settings. Most
 * values come through getAppSetting, which gives null for a missing key. getRequiredAppSetting
 * turns that null into an exception, so the properties that wrap it fall back to a coded default
 * in their catch blocks. Session keys and the second decryption attempt for connection strings are
 * built from the ApplicationName setting. CheckWebConfig checks the required keys and the
 * panel-width pair, and throws one exception that names every missing key.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Net.Configuration;
using BRIMEBEX;
using BRIMEBEX.Security;

namespace BRIMEBEX
{
    public class ApplicationSettings
    {
        #region Properties

        /// <summary>
        /// The session key is ApplicationName followed by "SessionID", so with ApplicationName
        /// "Orders" the key is "OrdersSessionID". Any exception, such as no HttpContext, no session
        /// or a missing entry, returns an empty string instead.
        /// </summary>
        public static string currentSessionID
        {
            get
            {
                try
                {
                    string sessionID = ApplicationName + "SessionID";

                    return System.Web.HttpContext.Current.Session[sessionID].ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same pattern as currentSessionID, but the key suffix is "SID"; any failure also returns
        /// an empty string.
        /// </summary>
        public static string currentSID
        {
            get
            {
                try
                {
                    string sid = ApplicationName + "SID";

                    return HttpContext.Current.Session[sid].ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        public static ApplicationEnvironment Environment
        {
            get
            {
                // A missing setting becomes an empty string before lowercasing. Matching is
                // case-insensitive against the aliases below, so "PROD" and "Production" both map
                // to Production.
                string env = (getAppSetting("Environment") ?? "").ToLower();

                switch (env)
                {
                    case "dev":
                    case "development":
                        return ApplicationEnvironment.Development;
                    case "uat":
                    case "test":
                        return ApplicationEnvironment.UAT;
                    case "prod":
                    case "production":
                        return ApplicationEnvironment.Production;
                    case "staging":
                    case "stage":
                        return ApplicationEnvironment.Staging;
                    case "dr":
                    case "disaster":
                    case "disasterrecovery":
                        return ApplicationEnvironment.DR;
                    // Any unlisted value, including an empty one, maps to Unknown, which
                    // CheckWebConfig reports as a missing or invalid key.
                    default:
                        return ApplicationEnvironment.Unknown;
                }
            }
        }
        /// <summary>
        /// Each of these flags reads and parses the Environment setting again on every call.
        /// </summary>
        public static bool isDevelopment { get { return Environment == ApplicationEnvironment.Development; } }
        public static bool isUAT { get { return Environment == ApplicationEnvironment.UAT; } }
        public static bool isProduction { get { return Environment == ApplicationEnvironment.Production; } }
        public static bool isDR { get { return Environment == ApplicationEnvironment.DR; } }
        public static bool isStaging { get { return Environment == ApplicationEnvironment.Staging; } }

        static int mDefaultLoggerType = (int)LogType.ApplicationLog;
        public static int DefaultLoggerType
        {
            get { return mDefaultLoggerType; }
            // Only a value equal to one of LogType's underlying values is stored; any other value
            // is ignored and the previous logger type stays.
            set
            {
                foreach (int i in Enum.GetValues(typeof(LogType)))
                {
                    if (value == i)
                    {
                        mDefaultLoggerType = value;
                    }
                }
            }
        }

        public static string ApplicationName
        {
            get { return getAppSetting("ApplicationName"); }
        }

        public static string ApplicationDisplayName
        {
            get { return getAppSetting("ApplicationDisplayName"); }
        }

        [Obsolete("Please use the Library attribute", true)]
        public static string CommonWeb
        {
            get
            {
                string value = getAppSetting("CommonWeb");
                if (!value.EndsWith("/")) { value += "/"; }
                return value;
            }
        }

        public static string Library
        {
            get
            {
                // A missing key returns null here, so that CheckWebConfig can report it.
                string value = getAppSetting("Library");
                if (value == null) return null;

                // All trailing forward slashes are stripped, then all trailing backslashes, and
                // exactly one forward slash is appended. For example, "lib//" and "lib\\" both
                // become "lib/".
                while (value.EndsWith("/")) { value = value.TrimEnd('/'); }
                while (value.EndsWith("\\")) { value = value.TrimEnd('\\'); }

                value = value + "/";

                return value;
            }
        }

        public static string ExceptionEmailTo
        {
            get { return getAppSetting("ExceptionEmailTo"); }
        }

        public static string WebsiteEmailAddress
        {
            get { return getAppSetting("WebsiteEmailAddress"); }
        }

        public static string SMTPServer
        {
            get
            {
                try
                {
                    // This reads machine.config rather than the application's own file. Any
                    // exception, for example from a missing section or network element, returns an
                    // empty string.
                    Configuration settingsFile = ConfigurationManager.OpenMachineConfiguration();
                    MailSettingsSectionGroup mailSettings = (MailSettingsSectionGroup)settingsFile.GetSectionGroup("system.net/mailSettings");

                    return mailSettings.Smtp.Network.Host;
                }
                catch
                {
                    return "";
                }
            }
        }

        public static int SQLTimeout
        {
            get
            {
                try
                {
                    // Both a missing key and a non-integer value throw inside the try, so either
                    // one falls back to 7200.
                    return Convert.ToInt32(getRequiredAppSetting("SQLTimeout"));
                }
                catch
                {
                    return 7200;
                }
            }
        }

        public static string ConnectionString
        {
            // The named connection strings all go through getConnectionString, so each one may be
            // stored encrypted or as plain text.
            get { return getConnectionString("Default"); }
        }

        public static string TalosConnectionString
        {
            get { return getConnectionString("Talos"); }
        }

        public static string OperationsConnectionString
        {
            get { return getConnectionString("Operations"); }
        }

        public static string AuditLogConnectionString
        {
            get { return getConnectionString("AuditLog"); }
        }

        public static string WEB_LeftPanelWidth
        {
            get
            {
                try
                {
                    // A missing key gives 65%. Together with the right panel's 35% default, this
                    // passes CheckWebConfig's sum-to-100 check.
                    return getRequiredAppSetting("UI_LeftPanelWidth");
                }
                catch
                {
                    return "65%";
                }
            }
        }

        public static string WEB_RightPanelWidth
        {
            get 
            {
                try
                {
                    return getRequiredAppSetting("UI_RightPanelWidth");
                }
                catch
                {
                    return "35%";
                }
            }
        }
        public static string ReportCacheFolder
        {
            get
            {
                try
                {
                    // The default folder paths below are relative, with a backslash at both ends.
                    return getRequiredAppSetting("ReportCache");
                }
                catch
                {
                    return "\\ReportCache\\";
                }
            }
        }

        public static string TemplateFolder
        {
            get
            {
                try
                {
                    return getRequiredAppSetting("TemplateFolder");
                }
                catch
                {
                    return "\\Templates\\";
                }
            }
        }
        #endregion

        #region Methods
        public static void CheckWebConfig()
        {
            // Each missing key name is appended followed by " ,", and the final character is then
            // dropped. For example, a missing Library and Environment give "Library ,Environment
            // ".
            string newMessage = "";

            if (ApplicationName == null) newMessage += "ApplicationName ,";
            if (ApplicationDisplayName == null) newMessage += "ApplicationDisplayName ,";
            if (Library == null) newMessage += "Library ,";
            if (ExceptionEmailTo == null) newMessage += "ExceptionEmailTo ,";
            if (WebsiteEmailAddress == null) newMessage += "WebsiteEmailAddress ,";
            if (Environment == ApplicationEnvironment.Unknown) newMessage += "Environment ,";

            if (newMessage != "")
            {
                newMessage = newMessage.Substring(0, newMessage.Length - 1);
                throw new System.Exception("The following key(s) are missing or invalid in web.config : " + newMessage);
            }
            // This check runs only after all required keys are present. It strips "%" and parses
            // both widths: "60%" and "40%" pass, "60%" and "50%" throw, and a non-numeric width
            // throws FormatException from Convert.
            if (Convert.ToInt32(WEB_LeftPanelWidth.Replace("%", "")) + Convert.ToInt32(WEB_RightPanelWidth.Replace("%", "")) != 100)
            {
                throw new Exception ("UI_LeftPanelWidth + UI_RightPanelWidth must = 100%");
            }
        }




        /// <summary>
        /// Returns null for a missing key, or for any exception while reading. CheckWebConfig's
        /// null checks and getRequiredAppSetting's throw-to-default pattern both depend on that
        /// null.
        /// </summary>
        public static string getAppSetting(string pKeyName)
        {
            try
            {


                return ConfigurationManager.AppSettings[pKeyName];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The appSetting's value; throws when the key is missing, so that the caller's coded default applies.</summary>
        private static string getRequiredAppSetting(string pKeyName)
        {
            string value = getAppSetting(pKeyName);
            if (value == null) throw new ConfigurationErrorsException("The appSetting " + pKeyName + " is missing");
            return value;
        }

        public static string getConnectionString(string pKeyName)
        {
            // The value is first passed to encryption.Decrypt with the entry's own name as the
            // first argument, then with ApplicationName. If both attempts throw, the stored value
            // is used unchanged, so encrypted and plain-text entries can sit side by side.
            BRIMEBEX.Security.StringEncryption encryption = new StringEncryption();
            string connectionString = "";

            try
            {
                // A missing entry makes the indexer return null, so this line throws and the outer
                // catch returns an empty string.
                string value = ConfigurationManager.ConnectionStrings[pKeyName].ConnectionString;
                string name = ConfigurationManager.ConnectionStrings[pKeyName].Name;

                try
                {
                    connectionString = encryption.Decrypt(name, value);
                }
                catch
                {
                    try
                    {
                        connectionString = encryption.Decrypt(ApplicationName, value);
                    }
                    catch
                    {
                        connectionString = value;
                    }
                }
            }
            catch
            {
                connectionString = "";
            }

            return connectionString;
        }
        #endregion
    }
}
