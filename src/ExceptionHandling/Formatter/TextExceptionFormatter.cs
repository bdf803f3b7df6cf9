/*
 * Writes an exception and each of its inner exceptions as text: type, message, source and stack
 * trace.
 */
using System;
using System.IO;

namespace BRIMEBEX.ExceptionHandling.Formatter
{
    public class TextExceptionFormatter
    {
        private TextWriter _writer;
        private Exception _exception;

        public TextExceptionFormatter(TextWriter writer, Exception exception)
        {
            _writer = writer;
            _exception = exception;
        }

        /// <summary>
        /// Walks from the outer exception through each InnerException until null. The first block
        /// is headed Exception and later ones Inner Exception 1, Inner Exception 2 and so on, and a
        /// blank line ends each block.
        /// </summary>
        public void Format()
        {
            int depth = 0;
            for (Exception exception = _exception; exception != null; exception = exception.InnerException)
            {
                _writer.WriteLine(depth == 0 ? "Exception" : "Inner Exception " + depth);
                _writer.WriteLine("Type: " + exception.GetType().FullName);
                _writer.WriteLine("Message: " + exception.Message);
                _writer.WriteLine("Source: " + exception.Source);
                _writer.WriteLine("Stack Trace: " + exception.StackTrace);
                _writer.WriteLine();
                depth++;
            }
            // The writer is flushed but not closed, so the caller still owns it and can write
            // more; with a null exception only this flush happens.
            _writer.Flush();
        }
    }
}
