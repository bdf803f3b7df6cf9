/*
 * Sends HTML e-mail over SMTP. The message is built either from per-address calls on this class or
 * from the From, ReplyTo, To, Subject and Message values inherited from NotifierBase. The override
 * Send chooses by recipient count. A message with no To addresses is rebuilt from the inherited
 * values, which discards any From, Subject, Body, CC, Bcc or attachments already placed on it. A
 * message with addresses is sent as it stands. Alternate views, linked resources and the
 * Attachments collection are added when Send runs.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Mime;
using System.IO;
using BRIMEBEX.Enums;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Exceptions;


namespace BRIMEBEX.Notifications.Email
{
    public class SMTPMailHelper : NotifierBase
    {
        //Fields
        MailMessage _message = new MailMessage();
        /// <summary>
        /// The server-name constructors replace this client; the parameterless constructor keeps
        /// it, so the host then comes from the application's mail settings, if any.
        /// </summary>
        SmtpClient _smtpClient = new SmtpClient();
        string _smtpServerName = string.Empty;
        MailAddressCollection _mailAddressTo = new MailAddressCollection();
        MailAddressCollection _mailAddressBcc = new MailAddressCollection();
        MailAddressCollection _mailAddressCc = new MailAddressCollection();
        /// <summary>
        /// Keyed by view type, so at most one plain-text view and one HTML view are built.
        /// </summary>
        Dictionary<AlternateViewType, string> _alternateViews = new Dictionary<AlternateViewType, string>();
        /// <summary>
        /// Each key becomes the Content-ID of a linked resource, so the HTML can refer to an image
        /// as cid:key.
        /// </summary>
        Dictionary<string, Stream> _linkedResources = new Dictionary<string, Stream>();
        AttachmentBECollection _attachmentColl = new AttachmentBECollection();

        /// <summary>
        /// Default Constructor that initializes Message
        /// </summary>
        public SMTPMailHelper()
        {
            Message = new MailMessage();
        }

        /// <summary>
        /// Constructor that assigns a SMTP Server name
        /// </summary>
        public SMTPMailHelper(string smtpServer)
        {
            Message = new MailMessage();
            SMTPServerName = smtpServer;
            SMTPClient = new SmtpClient(smtpServer);
        }
        
        /// <summary>
        /// Constructor that takes three string parameters.
        /// 1. smtpServer   - Specifies the SMTP Server
        /// 2. from         - sets the MailMessage object to identify who has sent the message
        /// 3. to           - sets the MailMessage object to identify the recipept of the message        
        /// </summary>
        public SMTPMailHelper(string smtpServer, string from, string to)
        {
            Message = new MailMessage(new MailAddress(from),new MailAddress(to));
            SMTPServerName = smtpServer;
            SMTPClient = new SmtpClient(smtpServer);
        }

        //Properties

        /// <summary>
        /// Attachments to send in the SMTPMailHelper.
        /// </summary>
        public AttachmentBECollection Attachments
        {
            get { return _attachmentColl; }
            set { _attachmentColl = value; }
        }

        /// <summary>
        /// private Property to access the Message object
        /// </summary>
        private MailMessage Message
        {
            get { return _message; }
            set { _message = value; }
        }
        
        /// <summary>
        /// private property to create a SMTPClient object to assign with a SMTP Server name
        /// </summary>
        private SmtpClient SMTPClient
        {
            get { return _smtpClient; }
            set { _smtpClient = value; }
        }

        /// <summary>
        /// public property that accesses the From property of the Message object
        /// </summary>
        public string From
        {
            // This From, the Subject below and the private Message all hide NotifierBase members.
            // Through an SMTPMailHelper reference they write to the MailMessage. The rebuild in
            // Send reads base.From, base.Subject and base.Message, which only a reference typed as
            // NotifierBase can set.
            get { return Message.From.ToString(); }
            set {Message.From = new MailAddress(value);}
        }

        /// <summary>
        /// public property that accesses the Subject property of the Message object
        /// </summary>
        public string Subject
        {
            get { return Message.Subject; }
            set { Message.Subject = value; }
        }
 
        /// <summary>
        /// public property that accesses the Body property of the Message object
        /// </summary>
        public string Body
        {
            // Send always marks the message as HTML, so text set here is rendered as HTML.
            get { return Message.Body; }
            set { Message.Body = value; }
        }
                
        /// <summary>
        /// Read only when Send runs, and only if the dictionary is not empty; keys other than
        /// PlainText and HTML are ignored.
        /// </summary>
        public  Dictionary<AlternateViewType, string> AlternateViews
        {
            get { return _alternateViews; }
            set { _alternateViews = value; }
        }

        /// <summary>
        /// Used only when an HTML alternate view exists. The streams are read when the message is
        /// sent, so they must stay open until Send returns.
        /// </summary>
        public Dictionary<string, Stream> LinkedResources
        {
            get { return _linkedResources; }
            set { _linkedResources = value; }
        }
        
        /// <summary>
        /// private Property to set the SMTPServerName local variable
        /// </summary>
        private string SMTPServerName
        {
            get { return _smtpServerName; }
            set { _smtpServerName = value; }
        }

        /// <summary>
        /// A member or 'friend' method to Attach an Attachment object through a byte array
        /// </summary>
        public void AddAttachment(byte[] byteArray, string attachmentName, string mediaType)
        {
            // The stream wraps the array without copying it, and it stays open for as long as the
            // message holds the attachment.
            MemoryStream memStream = new MemoryStream(byteArray);
            Message.Attachments.Add(new Attachment(memStream, attachmentName, mediaType));
        }

        /// <summary>
        /// A method to attach a string type filename to the Attachement objects collection
        /// </summary>
        /// <param name="fileName">filename to be attached</param>
        public void AttachFile(string fileName)
        {
            Message.Attachments.Add(new Attachment(fileName));
        }
        
        /// <summary>
        /// A method to assign a filename and a Stream object to the Attachments collection
        /// </summary>
        /// <param name="stream">Stream object associated with data</param>
        /// <param name="name">Filename of the Data</param>
        public void AttachFile(Stream stream, string name)
        {
            // The stream is read when the message is sent, so it must stay open and positioned at
            // the data until then.
            Message.Attachments.Add(new Attachment(stream, name));
        }

        /// <summary>
        /// Method to add string addressTo to the recipient of the mail
        /// </summary>
        /// <param name="addressTo">recipient of the mail</param>
        public void AddAddressTo(string addressTo)
        {
            // Adding an address to the message's To list makes Send use this message as it is
            // instead of rebuilding it from the NotifierBase values.
            _mailAddressTo.Add(addressTo);
            Message.To.Add(new MailAddress(addressTo));
        }

        /// <summary>
        /// Method to add string addressCC to the recipient of the mail
        /// </summary>
        /// <param name="addressCC">recipient of the CC part of the mail</param>
        public void AddAddressCC(string addressCC)
        {
            // CC and Bcc addresses are kept only when at least one To address was added; otherwise
            // Send rebuilds the message without them.
            Message.CC.Add(new MailAddress(addressCC));
        }

        /// <summary>
        /// Method to add string addressBCC to the recipient of the mail
        /// </summary>
        /// <param name="addressBcc">recipient of the Bcc part of the mail</param>
        public void AddAddressBcc(string addressBcc)
        {
            Message.Bcc.Add(new MailAddress(addressBcc));
        }

        /// <summary>
        /// method to send mail by using the Send method of the SmtpClient object
        /// </summary>
        public override void Send()
        {

            // The rebuild below creates a new message and loses this flag, which is why the flag
            // is set again just before sending.
            _message.IsBodyHtml = true;

            // With no To address, the message is built from the NotifierBase properties, and
            // anything added earlier through From, Subject, Body, CC, Bcc or the attachment
            // methods is dropped.
            if (_message.To.Count == 0)
            {
                _message = new MailMessage();
                _message.From = new MailAddress(base.From);
                // ReplyTo falls back to the base sender, so a null or empty base From makes both
                // MailAddress constructors throw.
                _message.ReplyTo = new MailAddress(this.ReplyTo);
                // MailAddressCollection.Add(string) accepts a comma-separated list, so one Email
                // value can hold several recipients.
                _message.To.Add(To.Email);
                _message.Subject = base.Subject;
                _message.Body = base.Message;
            }

            if (_alternateViews.Count > 0)
            {
                // Alternate views are added after any rebuild, so they attach to the message that
                // is actually sent.
                this.BuildAlternateViews(_message);
            }

            if (_attachmentColl.Count > 0)
            {
                // One AttachmentBE can produce up to three attachments: one for a stream, one for
                // a file path and one for a byte array that it carries.
                foreach (AttachmentBE attachment in _attachmentColl)
                {
                    if (attachment.Stream != null)
                    {
                        this.AttachFile(attachment.Stream, attachment.AttachmentName);
                    }

                    // FilePath and ByteArray are read for their Length, so every entry must hold
                    // non-null values for both, empty when unused.
                    if (attachment.FilePath.Length > 0)
                    {
                        this.AttachFile(attachment.FilePath);
                    }

                    if (attachment.ByteArray.Length > 0)
                    {
                        this.AddAttachment(attachment.ByteArray, attachment.AttachmentName, attachment.MediaType);
                    }
                }
            }

            // Always send Html
            _message.IsBodyHtml = true;
            SMTPClient.DeliveryMethod = SmtpDeliveryMethod.Network;

            // Default credentials authenticate as the Windows account of the running process and
            // replace any configured user name and password. Mono has no such account and refuses
            // them, so there the message goes without.
            try
            {
                SMTPClient.UseDefaultCredentials = true;
            }
            catch (System.NotImplementedException)
            {
            }
            SMTPClient.Send(_message);
        }

        private void BuildAlternateViews(MailMessage message)
        {
            if (_alternateViews.ContainsKey(AlternateViewType.PlainText))
            {
                // A null encoding lets the framework choose the character set. The plain-text view
                // goes first because mail clients prefer later alternatives, so the HTML view
                // added after it is favored.
                AlternateView textView = AlternateView.CreateAlternateViewFromString(_alternateViews[AlternateViewType.PlainText], null, MediaTypeNames.Text.Plain);
                message.AlternateViews.Add(textView);
            }

            if (_alternateViews.ContainsKey(AlternateViewType.HTML))
            {
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(_alternateViews[AlternateViewType.HTML], null, MediaTypeNames.Text.Html);
                LinkedResource linkedResource;
                foreach (string name in _linkedResources.Keys)
                {
                    // Each key becomes the Content-ID of its resource, which is how cid:
                    // references in the HTML view find it.
                    linkedResource = new LinkedResource(_linkedResources[name]);
                    linkedResource.ContentId = name;
                    htmlView.LinkedResources.Add(linkedResource);
                }
                message.AlternateViews.Add(htmlView);
            }
        }

        /// <summary>
        /// Quick method to set all properties and send mail from one place
        /// </summary>
        /// <param name="from">from mail</param>
        /// <param name="to">to mail id</param>
        /// <param name="subject">subject</param>
        /// <param name="body">body of the mail</param>
        public void Send(string from, string to, string subject, string body, string smtpServerName)
        {
            // This overload adds to the existing message state, so recipients from earlier calls
            // are kept. It sends without setting the HTML flag, credentials, delivery method,
            // alternate views or the Attachments collection used by the override.
            Message.To.Add(new MailAddress(to));
            Message.From = new MailAddress(from);
            Message.ReplyTo = new MailAddress(from);
            Message.Subject = subject;
            Message.Body = body;
            // A new client replaces the one from the constructor, so smtpServerName decides the
            // host for this send.
            SMTPClient = new SmtpClient(smtpServerName);
            SMTPClient.Send(Message);
        }
        

    }
}
