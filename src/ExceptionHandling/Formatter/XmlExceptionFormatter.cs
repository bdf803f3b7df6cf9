/*
 * Writes an exception and each of its inner exceptions as XML: an Exception element holding Type,
 * Message, Source and StackTrace, with the inner exception nested in an InnerException element.
 */
using System;
using System.IO;
using System.Xml;

namespace BRIMEBEX.ExceptionHandling.Formatter
{
    public class XmlExceptionFormatter
    {
        private TextWriter _writer;
        private Exception _exception;

        public XmlExceptionFormatter(TextWriter writer, Exception exception)
        {
            _writer = writer;
            _exception = exception;
        }

        public void Format()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // the writer's encoding is not the file's: a declaration would misstate it
            settings.OmitXmlDeclaration = true;
            using (XmlWriter xmlWriter = XmlWriter.Create(_writer, settings))
            {
                WriteException(xmlWriter, "Exception", _exception);
            }
        }

        private static void WriteException(XmlWriter xmlWriter, string elementName, Exception exception)
        {
            xmlWriter.WriteStartElement(elementName);
            xmlWriter.WriteElementString("Type", exception.GetType().FullName);
            xmlWriter.WriteElementString("Message", exception.Message);
            xmlWriter.WriteElementString("Source", exception.Source ?? string.Empty);
            xmlWriter.WriteElementString("StackTrace", exception.StackTrace ?? string.Empty);
            if (exception.InnerException != null)
                WriteException(xmlWriter, "InnerException", exception.InnerException);
            xmlWriter.WriteEndElement();
        }
    }
}
