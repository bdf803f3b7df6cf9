/*
 * Public start of exception handling: the handler named by a config section's declaration is
 * created through ExceptionHandlerFactory, configured from that section's XML and handed the
 * exception.
 */
using System;
using System.Configuration;
using System.Xml;

namespace BRIMEBEX.ExceptionHandling
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Handles the exception with the handler that the named config section declares, for
        /// example a section of type BRIMEBEX.ExceptionHandling.FlatFile.FlatFileHandler.
        /// </summary>
        public static void HandleException(Exception exceptionToHandle, string sectionName)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSection section = config.GetSection(sectionName);
            if (section == null)
            {
                throw new ConfigurationErrorsException(
                    String.Format("The section name \"{0}\" does not exist in the configuration file.", sectionName));
            }

            ExceptionHandlerBase handler = ExceptionHandlerFactory.GetExceptionHandler(section.SectionInformation.Type);

            XmlDocument sectionXml = new XmlDocument();
            sectionXml.LoadXml(section.SectionInformation.GetRawXml());
            ((IConfigurationSectionHandler)handler).Create(null, null, sectionXml.DocumentElement);

            handler.HandleException(exceptionToHandle);
        }
    }
}
