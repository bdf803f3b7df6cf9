/*
 * Appends each handled exception to a file. Create builds a FlatFileHelper from the Destination,
 * FileName and FormatType elements of a configuration section, and HandleException formats the
 * exception as text or XML and hands the result to the helper's Send.
 */
using System;
using System.Configuration;
using System.Xml;

using BRIMEBEX.Notifications.FlatFile;

namespace BRIMEBEX.ExceptionHandling.FlatFile
{
    class FlatFileHandler : ExceptionHandlerBase, IConfigurationSectionHandler
    {
        private FlatFileHelper _flatFile = new FlatFileHelper(); public FlatFileHelper FlatFile { get { return _flatFile; } set { _flatFile = value; } }

        public override void HandleException(Exception exceptionToHandle)
        {
            base.HandleException(exceptionToHandle);

            if (ExceptionFormatType == FormatType.Xml)
            {
                _flatFile.FileContents = FormatForXml();
            }
            else
            {
                _flatFile.FileContents = FormatForText();
            }

            _flatFile.Send();
        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            try
            {
                _flatFile = new FlatFileHelper();
                // Without a section, the helper keeps an empty destination and file name.
                if (section == null)
                    return _flatFile;


                _flatFile.Destination = section["Destination"].InnerText;
                // The timestamp goes before the last dot, so error.log becomes error + yyyy-MM-dd
                // HH.mm.ss + .log; it is taken once here, so later exceptions share one file. A
                // name with no dot makes Insert throw, which is reported as a configuration error.
                _flatFile.FileName = section["FileName"].InnerText.Insert(section["FileName"].InnerText.LastIndexOf("."), DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));

                string formatType = section["FormatType"].InnerText;

                if (formatType.ToLower() == "xml")
                {
                    ExceptionFormatType = FormatType.Xml;
                }

                return _flatFile;
            }

            catch (Exception e)
            {
                throw new ConfigurationErrorsException("Error loading the FlatFileExceptionHandler config section!", e);
            }
        }
    }
}
