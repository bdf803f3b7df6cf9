/*
 * Exposes the IBM queue connection values from the GARVOTOR.Messaging configuration section
 * through a lazily created shared instance. The section is loaded once, on first access to
 * Instance, and GetSection throws there if the section is absent.
 */
using BRIMEBEX.BRIMEBEXApplicationConfiguration;

namespace BRIMEBEX.Messaging
{
    internal class Settings
    {
        private static Settings _config;

        private ApplicationConfigurationSection _configSection;

        private Settings()
        {
            _configSection = ApplicationConfigurationSection.GetSection("GARVOTOR.Messaging");
        }

        public static Settings Instance
        {
            get
            {
                if (_config == null)
                {
                    _config = new Settings();
                }
                return _config;
            }
        }

        internal string IBMPutQueueName
        {
            // Each property reads the entry's Value directly, so the key must be present in the
            // section's settings.
            get { return _configSection.Settings["IBMPutQueueName"].Value; }
        }

        internal string IBMQueueManager
        {
            get { return _configSection.Settings["IBMQueueManager"].Value; }
        }

        internal string IBMChannelName
        {
            get { return _configSection.Settings["IBMChannelName"].Value; }
        }

        internal string IBMTransportType
        {
            get { return _configSection.Settings["IBMTransportType"].Value; }
        }

        internal string IBMConnectionServer
        {
            get { return _configSection.Settings["IBMConnectionServer"].Value; }
        }
    }
}
