/*
 * Mails each handled exception. Create reads the SMTP server, sender, recipient, subject and
 * format from a configuration section into an SMTPMailHelper, and HandleException formats the
 * exception as text or XML into its body and sends it.
 */
using System.Configuration;
using System;
using System.Xml;

using BRIMEBEX.Notifications.Email;

namespace BRIMEBEX.ExceptionHandling.EMail
{
    class EMailHandler : ExceptionHandlerBase, IConfigurationSectionHandler
    {
        private SMTPMailHelper _smtpHelper; public SMTPMailHelper SmtpHelper { get { return _smtpHelper; } set { _smtpHelper = value; } }


        /// <summary>
        /// The mail helper must already be set by Create or SmtpHelper; base.HandleException runs
        /// first so the new exception is formatted, not a cached one.
        /// </summary>
        public override void HandleException(Exception exceptionToHandle)
        {
            base.HandleException(exceptionToHandle);

            if (ExceptionFormatType == FormatType.Xml)
            {
                _smtpHelper.Body = FormatForXml();
            }
            else
            {
                _smtpHelper.Body = FormatForText();

            }

            _smtpHelper.Send();

        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            try
            {
                if (section == null) return null;

                _smtpHelper = new SMTPMailHelper(section["SMTPServerName"].InnerText, section["From"].InnerText, section["To"].InnerText);
                _smtpHelper.Subject = section["Subject"].InnerText;

                string formatType = section["FormatType"].InnerText;

                // Only "xml" in any letter case selects XML; any other value keeps the Text
                // default.
                if (formatType.ToLower() == "xml")
                {
                    ExceptionFormatType = FormatType.Xml;
                }
                return _smtpHelper;

            }
            catch (Exception e)
            {
                throw new ConfigurationErrorsException("Error loading the EmailExceptionHandler config section!", e);
            }
        }
    }
}
