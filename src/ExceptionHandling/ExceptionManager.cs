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
            XmlDocument config = new XmlDocument();
            config.Load(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);

            XmlElement section = config.DocumentElement[sectionName];
            XmlElement declaration = null;
            XmlElement declarations = config.DocumentElement["configSections"];
            if (declarations != null)
            {
                foreach (XmlElement candidate in declarations.GetElementsByTagName("section"))
                {
                    if (candidate.GetAttribute("name") == sectionName)
                        declaration = candidate;
                }
            }
            if (section == null || declaration == null)
            {
                throw new ConfigurationErrorsException(
                    String.Format("The section name \"{0}\" does not exist in the configuration file.", sectionName));
            }

            ExceptionHandlerBase handler = ExceptionHandlerFactory.GetExceptionHandler(declaration.GetAttribute("type"));
            ((IConfigurationSectionHandler)handler).Create(null, null, section);

            handler.HandleException(exceptionToHandle);
        }
    }
}
