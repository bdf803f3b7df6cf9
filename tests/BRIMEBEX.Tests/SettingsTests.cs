/*
 * Tests for ApplicationSettings and ApplicationConfigurationSection. They read the test project's
 * own configuration, and they run CheckWebConfig against throwaway configurations inside a
 * separate AppDomain so cached static settings start fresh each time. Some tests change shared
 * state: DefaultLoggerType, and the saved TestApplication section. Those tests restore the
 * previous value before they finish, so other tests still see the original configuration.
 */
using System.Configuration;
using BRIMEBEX.BRIMEBEXApplicationConfiguration;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>A caller's own section, as the protected constructor of the base asks for.</summary>
    public class TestApplicationSection : ApplicationConfigurationSection
    {
    }

    public class SettingsTests
    {
        [Fact]
        public void ApplicationSettingsReadTheConfiguration()
        {
            // These values come from the test project's configuration; Environment must parse to
            // Development, so isDevelopment is true and isProduction false.
            Assert.Equal("BrimebexTests", ApplicationSettings.ApplicationName);
            Assert.Equal(ApplicationEnvironment.Development, ApplicationSettings.Environment);
            Assert.True(ApplicationSettings.isDevelopment);
            Assert.False(ApplicationSettings.isProduction);
            Assert.Equal("http://localhost/library/", ApplicationSettings.Library);
            // Must not throw with the test configuration, since all the required keys are present
            // there.
            ApplicationSettings.CheckWebConfig();
            // not a session outside a web request
            Assert.Equal("", ApplicationSettings.currentSessionID);
        }

        /// <summary>
        /// These are the six keys CheckWebConfig requires; 'prod' is an accepted Environment value,
        /// so this set passes the key check on its own.
        /// </summary>
        private const string RequiredKeys = "<add key='ApplicationName' value='a' /><add key='ApplicationDisplayName' value='a' />"
            + "<add key='Library' value='lib' /><add key='ExceptionEmailTo' value='a' /><add key='WebsiteEmailAddress' value='a' /><add key='Environment' value='prod' />";

        [Fact]
        public void CheckWebConfigNamesWhatIsMissingOrInvalid()
        {
            // With only an unrecognised Environment value, all six keys are named in this fixed
            // order, each followed by a space and the next by a comma, so the text must match
            // exactly.
            Assert.Equal("The following key(s) are missing or invalid in web.config : ApplicationName ,ApplicationDisplayName ,Library ,ExceptionEmailTo ,WebsiteEmailAddress ,Environment ",
                CheckWebConfigWith("<add key='Environment' value='moon' />"));
            // Once the keys pass, the widths are summed: 50 + 40 = 90, not 100, so this message is
            // produced.
            Assert.Equal("UI_LeftPanelWidth + UI_RightPanelWidth must = 100%",
                CheckWebConfigWith(RequiredKeys + "<add key='UI_LeftPanelWidth' value='50%' /><add key='UI_RightPanelWidth' value='40%' />"));
        }

        [Fact]
        public void MissingKeysGiveTheCodedDefaults()
        {
            // With none of the optional keys present, the coded defaults appear; 65% + 35% = 100,
            // so the default widths also pass the width check.
            Assert.Equal("checked 7200 65% 35% \\ReportCache\\ \\Templates\\", InDomainWith(RequiredKeys, () =>
            {
                ApplicationSettings.CheckWebConfig();
                return "checked " + ApplicationSettings.SQLTimeout + " " + ApplicationSettings.WEB_LeftPanelWidth + " " + ApplicationSettings.WEB_RightPanelWidth
                    + " " + ApplicationSettings.ReportCacheFolder + " " + ApplicationSettings.TemplateFolder;
            }));
        }

        private static string CheckWebConfigWith(string appSettings)
        {
            // Gives null when the check passes, otherwise the exception message.
            return InDomainWith(appSettings, () => { ApplicationSettings.CheckWebConfig(); return null; });
        }

        /// <summary>Runs read in a domain of its own whose configuration holds these appSettings; gives what it returns or the message of what it throws.</summary>
        private static string InDomainWith(string appSettings, System.Func<string> read)
        {
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            System.AppDomainSetup setup = System.AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = file;
            // Static settings and ConfigurationManager caches are held per AppDomain, so a new
            // domain reads the temporary file instead of the already-loaded configuration.
            System.AppDomain domain = System.AppDomain.CreateDomain("settings", null, setup);
            try
            {
                // The delegate travels to the new domain as domain data; the callback below
                // captures nothing, so it can be run there.
                domain.SetData("read", read);
                domain.DoCallBack(() =>
                {
                    System.AppDomain current = System.AppDomain.CurrentDomain;
                    // The exception is caught inside the domain and only its message is passed
                    // back, so the caller receives a plain string instead of an exception crossing
                    // the domain boundary.
                    try { current.SetData("result", ((System.Func<string>)current.GetData("read"))()); }
                    catch (System.Exception e) { current.SetData("result", e.Message); }
                });
                return (string)domain.GetData("result");
            }
            finally
            {
                // The domain is unloaded before the file is deleted, and both happen even when the
                // read fails.
                System.AppDomain.Unload(domain);
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void ConnectionStringsAreDecryptedWhenTheyCanBe()
        {
            // The test connection strings are stored unencrypted and come back unchanged; the
            // audit log string is expected to be empty.
            Assert.Equal("Server=plain", ApplicationSettings.ConnectionString);
            Assert.Equal("Server=plain", ApplicationSettings.TalosConnectionString);
            Assert.Equal("", ApplicationSettings.AuditLogConnectionString);
        }

        [Fact]
        public void DefaultLoggerTypeTakesOnlyLogTypes()
        {
            ApplicationSettings.DefaultLoggerType = (int)LogType.File;
            // 99 is not a LogType value, so the setter leaves File in place.
            ApplicationSettings.DefaultLoggerType = 99;
            Assert.Equal((int)LogType.File, ApplicationSettings.DefaultLoggerType);
            // Restores ApplicationLog because this static value is shared with every other test in
            // the domain.
            ApplicationSettings.DefaultLoggerType = (int)LogType.ApplicationLog;
        }

        [Fact]
        public void SMTPServerComesFromTheMachineConfiguration()
        {
            // The expected host is read from the machine-wide configuration, not from the
            // application's own file.
            System.Net.Configuration.MailSettingsSectionGroup mail = (System.Net.Configuration.MailSettingsSectionGroup)
                ConfigurationManager.OpenMachineConfiguration().GetSectionGroup("system.net/mailSettings");
            Assert.Equal(mail.Smtp.Network.Host, ApplicationSettings.SMTPServer);
        }

        [Fact]
        public void ApplicationConfigurationSectionReadsItsSection()
        {
            ApplicationConfigurationSection section = ApplicationConfigurationSection.GetSection("TestApplication");
            Assert.Equal("TST", section.AppCode);
            Assert.Equal("Server=plain", section.ConnectionString);
            Assert.Equal("System.Data.SqlClient", section.ProviderName);
            Assert.Equal("Blue", section.Settings["Colour"].Value);

            // An unknown section name throws ConfigurationErrorsException rather than returning
            // null.
            Assert.Throws<ConfigurationErrorsException>(() => ApplicationConfigurationSection.GetSection("NoSuchSection"));
        }

        [Fact]
        public void PersistConfigSavesTheSection()
        {
            ApplicationConfigurationSection section = ApplicationConfigurationSection.GetSection("TestApplication");
            section.Settings["Colour"].Value = "Green";
            // PersistConfig writes to the configuration file, so reading the section again with
            // GetSection must see Green.
            section.PersistConfig();
            try
            {
                Assert.Equal("Green", ApplicationConfigurationSection.GetSection("TestApplication").Settings["Colour"].Value);
            }
            finally
            {
                // Setting Blue back and saving again leaves the file as the other tests expect.
                section.Settings["Colour"].Value = "Blue";
                section.PersistConfig();
            }
        }
    }
}
