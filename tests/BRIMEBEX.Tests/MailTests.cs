/*
 * Sends real messages through an SMTP server on localhost and reads them back from the Maildir
 * that server writes, checking headers, recipients, bodies and attachments. ReceivedMail.Find
 * polls the maildir/new folder under the directory named by BRIMEBEX_TEST_RUN and returns the
 * first stored file that contains a token, so each fact gives its message a distinct subject to
 * search for. The X-RcptTo header in the stored files lists the envelope recipients, which is how
 * blind copies are checked while no Bcc header appears. The last two facts write to a folder and
 * to the Windows Application event log instead of sending mail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Email;
using BRIMEBEX.Enums;
using BRIMEBEX.ExceptionHandling;
using BRIMEBEX.Notifications;
using BRIMEBEX.Notifications.Email;
using BRIMEBEX.Notifications.EventLog;
using BRIMEBEX.Notifications.FlatFile;
using BRIMEBEX.Notifications.SMS;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>Reads what the SMTP server on loopback kept in its Maildir.</summary>
    internal static class ReceivedMail
    {
        /// <summary>
        /// Polls 100 times at 100 ms intervals, so a message has roughly ten seconds to arrive. Any
        /// file already in the folder that holds the token also matches.
        /// </summary>
        public static string Find(string token)
        {
            // Falls back to the current directory when the environment variable is unset.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("BRIMEBEX_TEST_RUN") ?? ".", "maildir", "new");
            for (int attempt = 0; attempt < 100; attempt++)
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        string text = File.ReadAllText(file);
                        // A plain substring test, so the token must appear literally, for example
                        // as the whole "Subject: ..." header line.
                        if (text.Contains(token))
                            return text;
                    }
                }
                Thread.Sleep(100);
            }
            // XunitException makes the timeout report as a test failure that names the token.
            throw new Xunit.Sdk.XunitException("No mail arrived with " + token);
        }

        /// <summary>
        /// Attachment content travels base64-encoded, so the expected text is encoded the same way
        /// before searching. The strings are short enough that the encoded form stays on one line.
        /// </summary>
        public static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(text));
        }
    }

    public class MailTests
    {
        [Fact]
        public void EMailNotifierSendsTheNotifierValues()
        {
            // For EMail the factory returns a notifier whose To is a user. That user's Email field
            // can hold several comma-separated addresses.
            NotifierBase notifier = NotifierFactory.GetNotifier(NotificationMethod.EMail);
            notifier.From = "ops@localhost";
            notifier.To = new BRIMEBEXUser { Email = "one@localhost, two@localhost" };
            notifier.Subject = "Notifier values";
            notifier.Message = "The job ran";
            notifier.Send();

            string mail = ReceivedMail.Find("Subject: Notifier values");
            Assert.Contains("From: ops@localhost", mail);
            // The sender is also used as the Reply-To address.
            Assert.Contains("Reply-To: ops@localhost", mail);
            // Both addresses in the single Email field become envelope recipients.
            Assert.Contains("X-RcptTo: one@localhost, two@localhost", mail);
            Assert.Contains("The job ran", mail);
        }

        [Fact]
        public void SMTPMailHelperSendsAddressesAttachmentsAndViews()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "file attachment");
            try
            {
                // The constructor takes the SMTP host that Send uses.
                SMTPMailHelper helper = new SMTPMailHelper("localhost");
                helper.From = "sender@localhost";
                helper.Subject = "Full message";
                helper.Body = "Body text";
                helper.AddAddressTo("to@localhost");
                helper.AddAddressCC("cc@localhost");
                // The blind copy goes only into the envelope, as the assertions on X-RcptTo and
                // the absent Bcc header show.
                helper.AddAddressBcc("bcc@localhost");
                // Four attachment routes are covered: a file path, a stream with a name, bytes
                // with a name and MIME type, and an AttachmentBE added straight to the Attachments
                // collection.
                helper.AttachFile(file);
                helper.AttachFile(new MemoryStream(Encoding.ASCII.GetBytes("stream attachment")), "stream.txt");
                helper.AddAttachment(Encoding.ASCII.GetBytes("byte attachment"), "bytes.txt", "text/plain");
                AttachmentBE fromCollection = new AttachmentBE();
                fromCollection.AddAttachment(Encoding.ASCII.GetBytes("collection attachment"), "collection.txt", "text/plain");
                helper.Attachments.Add(fromCollection);
                // Alternate views are keyed by view type. The HTML view refers to the linked
                // resource by cid:logo, and the key "logo" becomes that resource's content-ID.
                helper.AlternateViews[AlternateViewType.PlainText] = "Plain view";
                helper.AlternateViews[AlternateViewType.HTML] = "<img src='cid:logo'/>";
                helper.LinkedResources["logo"] = new MemoryStream(Encoding.ASCII.GetBytes("logo bytes"));
                helper.Send();

                string mail = ReceivedMail.Find("Subject: Full message");
                Assert.Contains("X-RcptTo: to@localhost, cc@localhost, bcc@localhost", mail);
                Assert.Contains("Cc: cc@localhost", mail);
                Assert.DoesNotContain("Bcc:", mail);
                Assert.Contains("Body text", mail);
                Assert.Contains("Plain view", mail);
                // The assertion is case-sensitive and matches the header casing found in the
                // stored mail.
                Assert.Contains("content-ID: <logo>", mail);
                Assert.Contains(ReceivedMail.Base64("logo bytes"), mail);
                foreach (string attachment in new[] { "file attachment", "stream attachment", "byte attachment", "collection attachment" })
                    Assert.Contains(ReceivedMail.Base64(attachment), mail);
                Assert.Contains("filename=bytes.txt", mail);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void QuickSendUsesTheGivenServer()
        {
            // This overload takes the sender, recipient, subject, body and server in one call,
            // with no properties set beforehand.
            new SMTPMailHelper().Send("quick@localhost", "to@localhost", "Quick send", "Quick body", "localhost");
            string mail = ReceivedMail.Find("Subject: Quick send");
            Assert.Contains("From: quick@localhost", mail);
            Assert.Contains("Quick body", mail);
        }

        [Fact]
        public void NotifierWithoutSenderFails()
        {
            // With no From set, Send throws ArgumentException or one of its subclasses, which is
            // why ThrowsAny is used.
            NotifierBase notifier = NotifierFactory.GetNotifier(NotificationMethod.EMail);
            notifier.To = new BRIMEBEXUser { Email = "to@localhost" };
            Assert.ThrowsAny<ArgumentException>(() => notifier.Send());
        }

        [Fact]
        public void SMSNotifierMailsTheGateway()
        {
            // The SMS notifier is an SMSHelper that mails the gateway address held in the user's
            // Email field.
            SMSHelper sms = (SMSHelper)NotifierFactory.GetNotifier(NotificationMethod.SMS);
            sms.From = "alerts@localhost";
            sms.To = new BRIMEBEXUser { Email = "27820000000@sms.localhost" };
            sms.Subject = "SMS alert";
            sms.Message = "Server down";
            sms.Send();

            string mail = ReceivedMail.Find("Subject: SMS alert");
            Assert.Contains("X-RcptTo: 27820000000@sms.localhost", mail);
            Assert.Contains("Server down", mail);
        }

        [Fact]
        public void EmailHelperSendsHtmlWithResourcesAndAttachments()
        {
            string image = Path.GetTempFileName();
            string attachment = Path.GetTempFileName();
            File.WriteAllText(image, "image bytes");
            File.WriteAllText(attachment, "report body");
            try
            {
                EmailHelper email = new EmailHelper("localhost");
                // FromAddress takes "address,display name", and the display name is quoted in the
                // From header.
                email.FromAddress = "web@localhost,Web Site";
                // Addresses are split on semicolons, and duplicates are dropped across To, CC and
                // BCC. Here a, b, c and d each reach the envelope once, in the order first seen.
                email.ToAddress = "a@localhost;b@localhost;a@localhost";
                email.CCAddress = "b@localhost;c@localhost";
                email.BCCAddress = "c@localhost;d@localhost";
                email.Subject = "Helper html";
                email.Body = "line one\nline two";
                email.addResource(image, "picture");
                email.addAttachment(attachment, "report.txt");
                // sendEmail reports success with true.
                Assert.True(email.sendEmail());

                string mail = ReceivedMail.Find("Helper html");
                // The sent subject gains a "[Development]" prefix, so the bare subject is the
                // search token and the full header is checked here.
                Assert.Contains("Subject: [Development]Helper html", mail);
                Assert.Contains("From: \"Web Site\" <web@localhost>", mail);
                Assert.Contains("X-RcptTo: a@localhost, b@localhost, c@localhost, d@localhost", mail);
                // A fixed fallback sentence is included for clients that cannot show HTML.
                Assert.Contains("You need a email client that supports HTML Email Messages.", mail);
                // a mail client shows the last alternative it can: the HTML view, with its resources
                string boundary = System.Text.RegularExpressions.Regex.Match(mail, "multipart/alternative; boundary=\"?([^\";\\s]+)").Groups[1].Value;
                // Splitting on the boundary makes the closing part after the final marker the last
                // element, so the second-to-last element is the last alternative.
                string[] alternatives = mail.Split(new[] { "--" + boundary }, StringSplitOptions.None);
                string last = alternatives[alternatives.Length - 2];
                Assert.Contains("content-type: text/html", last, StringComparison.OrdinalIgnoreCase);
                // Newlines in the body become <br> tags in the HTML view.
                Assert.Contains("line one<br>line two", last);
                Assert.DoesNotContain("text/plain", last);
                Assert.Contains(ReceivedMail.Base64("image bytes"), mail);
                Assert.Contains(ReceivedMail.Base64("report body"), mail);
                Assert.Contains("report.txt", mail);
            }
            finally
            {
                File.Delete(image);
                File.Delete(attachment);
            }
        }

        [Fact]
        public void EmailHelperSendsPlainText()
        {
            EmailHelper email = new EmailHelper("localhost");
            email.FromAddress = "web@localhost";
            email.ToAddress = "plain@localhost";
            // SendAsHtml set to false sends only a text/plain body, with no HTML part.
            email.SendAsHtml = false;
            email.Subject = "Helper plain";
            email.Body = "just text";
            Assert.True(email.sendEmail());

            string mail = ReceivedMail.Find("Helper plain");
            Assert.Contains("text/plain", mail);
            Assert.DoesNotContain("text/html", mail);
            Assert.Contains("just text", mail);
        }

        [Fact]
        public void EmailHelperChecksItsFields()
        {
            // An empty server name is one of the three problems reported together below.
            EmailHelper email = new EmailHelper("");
            Exception e = Assert.Throws<Exception>(() => email.sendEmail());
            // All missing fields are gathered into one message, in the order From, To, server.
            Assert.Equal("EmailHelper.sendEmail() - Email can not be sent. Missing From Address. Missing To Address. SMTP Server Not specified.", e.Message);
            // ThrowExcpetions set to false turns the same failures into a false return value
            // instead of an exception.
            email.ThrowExcpetions = false;
            Assert.False(email.sendEmail());
            // a malformed recipient fails the send as quietly
            EmailHelper malformed = new EmailHelper("localhost") { FromAddress = "web@localhost", ToAddress = "not an address", ThrowExcpetions = false };
            Assert.False(malformed.sendEmail());
            // A from value with more than one comma is rejected when it is assigned, before any
            // send.
            Assert.Throws<Exception>(() => email.FromAddress = "a@localhost,b,c");
        }

        [Fact]
        public void EMailHandlersMailTheFormattedException()
        {
            Exception exception = new InvalidOperationException("mailed failure", new ArgumentException("mailed cause"));
            // Handlers are looked up by configuration section name, and both sections used here
            // send mail with their own subject.
            ExceptionManager.HandleException(exception, "EMailExceptionHandler");
            ExceptionManager.HandleException(exception, "EMailXmlExceptionHandler");

            string text = ReceivedMail.Find("Subject: Text exception report");
            // The text report includes the inner exception's message as well as the outer one.
            Assert.Contains("Message: mailed failure", text);
            Assert.Contains("Message: mailed cause", text);
            string xml = ReceivedMail.Find("Subject: Xml exception report");
            Assert.Contains("<Message>mailed failure</Message>", xml);
            // The XML report nests the cause in an InnerException element.
            Assert.Contains("<InnerException>", xml);
        }

        [Fact]
        public void FlatFileHelperWritesItsFile()
        {
            // The Guid gives each run its own folder, which does not exist yet; the first Send
            // creates it.
            string folder = Path.Combine(Path.GetTempPath(), "brimebex-flatfile-" + Guid.NewGuid().ToString("N"));
            FlatFileHelper flatFile = new FlatFileHelper { Destination = folder, FileName = "note.txt", FileContents = "03:10 pump 7 stopped\n" };
            // Both sends go to the same file name, and the second one appends rather than
            // replaces, as the expected contents show.
            flatFile.Send();
            flatFile.FileContents = "03:20 pump 7 ok\n";
            flatFile.Send();
            try
            {
                Assert.Equal("03:10 pump 7 stopped\n03:20 pump 7 ok\n", File.ReadAllText(Path.Combine(folder, "note.txt")));
            }
            finally
            {
                // Deletes the folder recursively because it still holds the written file.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EventLogHelperWritesAnEntry()
        {
            string message = "Event " + Guid.NewGuid();
            // The arguments are message, source, event id and category; the assertions below show
            // that the entry is written as an Error.
            new EventLogHelper(message, "BrimebexTests", 42, 3).Send();

            // The Guid makes the message unique, and Last picks the newest matching entry in a log
            // that keeps old entries.
            EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Last(e => e.Message == message);
            Assert.Equal("BrimebexTests", entry.Source);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
            Assert.Equal(42, entry.InstanceId);
            Assert.Equal(3, entry.CategoryNumber);
            // The entry's raw data holds the message as UTF-16 bytes.
            Assert.Equal(Encoding.Unicode.GetBytes(message), entry.Data);
        }
    }
}
