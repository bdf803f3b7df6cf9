/*
 * Shared base for exception handlers. HandleException stores the exception and clears the cached
 * output, and FormatForText and FormatForXml each format it at most once into a StringWriter, so
 * repeated calls for the same exception return the same string.
 */
using System;
using System.IO;

using BRIMEBEX.ExceptionHandling.Formatter;

namespace BRIMEBEX.ExceptionHandling
{
    class ExceptionHandlerBase : IExceptionHandler
    {
        protected enum FormatType
        {
            Text,
            Xml
        }

        TextExceptionFormatter _textExceptionFormatter;
        XmlExceptionFormatter _xmlExceptionFormatter;

        TextWriter _textWriter;
        TextWriter _xmlWriter;

        protected Exception _exceptionToHandle;

        /// <summary>
        /// Text is the default until a subclass sets Xml from its configuration.
        /// </summary>
        FormatType _formatType = FormatType.Text;

        protected FormatType ExceptionFormatType { get { return _formatType; } set { _formatType = value; } }

        /// <summary>
        /// Subclasses call this first; without the reset, a later exception would get the cached
        /// output of the previous one.
        /// </summary>
        public virtual void HandleException(Exception exceptionToHandle) 
        {
            _exceptionToHandle = exceptionToHandle;
            // each exception is formatted anew, not from the writers of the one before
            _textWriter = null;
            _xmlWriter = null;
        }

        protected string FormatForText()
        {
            if (_textWriter == null)
            {
                _textWriter = new StringWriter();
                _textExceptionFormatter = new TextExceptionFormatter(_textWriter, _exceptionToHandle);
                _textExceptionFormatter.Format();
            }

            return _textWriter.ToString();
        }

        protected string FormatForXml()
        {
            if (_xmlWriter == null)
            {
                _xmlWriter = new StringWriter();
                _xmlExceptionFormatter = new XmlExceptionFormatter(_xmlWriter, _exceptionToHandle);
                _xmlExceptionFormatter.Format();
            }

            return _xmlWriter.ToString();
        }
    }
}
