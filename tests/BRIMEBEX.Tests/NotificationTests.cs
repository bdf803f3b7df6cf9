/*
 * Checks notifiers and exception handlers that write outside the process. A TCP broadcast is read
 * by a loopback listener, and flat-file handlers write text and XML reports of an exception into
 * folders under the working directory. GenericFactory is shown refusing types it cannot build. The
 * flat-file fact first deletes its three report folders so each file count starts from zero. It
 * then handles one thrown exception through two configured sections and finally through a handler
 * it configures itself.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BRIMEBEX.ExceptionHandling;
using BRIMEBEX.Notifications;
using BRIMEBEX.Notifications.TCP;
using Xunit;

namespace BRIMEBEX.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void TCPBroadcastWritesSubjectAndMessageLines()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint for the notifier.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The accept runs on another task before Send so the notifier's connection is
                // taken. ReadToEnd returns only once the notifier closes that connection.
                Task<string> received = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                        return reader.ReadToEnd();
                });

                TCPHelper notifier = (TCPHelper)NotifierFactory.GetNotifier(NotificationMethod.TCPBroadcast);
                notifier.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                notifier.Subject = "Alert";
                notifier.Message = "Disk full";
                notifier.Send();

                // The five-second limit turns a hang into a failed assertion.
                Assert.True(received.Wait(5000));
                // Subject and message are each written as their own line ending in CRLF.
                Assert.Equal("Alert\r\nDisk full\r\n", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void FlatFileHandlerWritesTheFormattedException()
        {
            // These relative folders resolve against the working directory, where the configured
            // handlers write. They are cleared so that Single counts only this run's files.
            string folder = Path.GetFullPath("exceptions");
            foreach (string old in new[] { folder, Path.GetFullPath("exceptions-xml"), Path.GetFullPath("exceptions-kept") })
                if (Directory.Exists(old))
                    Directory.Delete(old, true);

            Exception exception;
            try
            {
                // Throwing and catching gives the exception a stack trace, which is why this
                // method's name appears in the report.
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception e)
            {
                exception = e;
            }
            ExceptionManager.HandleException(exception, "FlatFileExceptionHandler");

            string[] files = Directory.GetFiles(folder, "error*.txt");
            Assert.Single(files);
            string text = File.ReadAllText(files[0]);
            Assert.Contains("Type: System.InvalidOperationException", text);
            Assert.Contains("Message: outer", text);
            Assert.Contains("FlatFileHandlerWritesTheFormattedException", text);
            // Inner exceptions get numbered sections in the text report.
            Assert.Contains("Inner Exception 1", text);
            Assert.Contains("Message: inner", text);

            // the XML report is a file that an XML reader loads
            ExceptionManager.HandleException(exception, "FlatFileXmlExceptionHandler");
            System.Xml.XmlDocument report = new System.Xml.XmlDocument();
            // Single also asserts that exactly one XML report was written, and Load proves it is
            // well-formed.
            report.Load(System.Linq.Enumerable.Single(Directory.GetFiles(Path.GetFullPath("exceptions-xml"), "error*.xml")));
            Assert.Equal("inner", report.SelectSingleNode("/Exception/InnerException/Message").InnerText);

            // a handler that a caller keeps reports each exception that it is handed
            IExceptionHandler handler = (IExceptionHandler)GenericFactory.Create("BRIMEBEX.ExceptionHandling.FlatFile.FlatFileHandler, BRIMEBEX");
            System.Xml.XmlDocument section = new System.Xml.XmlDocument();
            section.LoadXml("<Handler><Destination>" + Path.GetFullPath("exceptions-kept") + "</Destination><FileName>error.txt</FileName><FormatType>Text</FormatType></Handler>");
            ((System.Configuration.IConfigurationSectionHandler)handler).Create(null, null, section.DocumentElement);
            handler.HandleException(new Exception("first failure"));
            handler.HandleException(new Exception("second failure"));
            // After two exceptions the folder holds a single file, and that file contains the
            // second report.
            Assert.Contains("Message: second failure", File.ReadAllText(System.Linq.Enumerable.Single(Directory.GetFiles(Path.GetFullPath("exceptions-kept")))));
        }

        [Fact]
        public void HandlerOfAnUnknownSectionOrTypeIsRefused()
        {
            // An unknown section name surfaces as ConfigurationErrorsException.
            Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => ExceptionManager.HandleException(new Exception(), "NoSuchSection"));
            // System.String has no public parameterless constructor, so creating it fails with
            // this exact message.
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => GenericFactory.Create("System.String"));
            Assert.Equal("Can't create instance of 'System.String' using ActivateInstance().", e.Message);
            // A type whose assembly cannot be loaded raises TypeLoadException with the full type
            // name in its message.
            TypeLoadException load = Assert.Throws<TypeLoadException>(() => GenericFactory.Create("No.Such.Type, NoSuchAssembly"));
            Assert.Equal("Can't create object of type 'No.Such.Type, NoSuchAssembly' because the assembly couldn't be loaded.", load.Message);
        }
    }
}
