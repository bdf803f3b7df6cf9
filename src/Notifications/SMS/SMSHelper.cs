/*
 * Sends a notification as a text message through an e-mail to SMS gateway: the Message goes, as
 * an e-mail, to the recipient's gateway address (To.Email).
 */
using BRIMEBEX.Notifications.Email;

namespace BRIMEBEX.Notifications.SMS
{
    public class SMSHelper : NotifierBase
    {
        private string _smtpServer = "localhost";

        /// <summary>
        /// The SMTP relay the gateway e-mail goes through; "localhost" unless set.
        /// </summary>
        public string SMTPServer
        {
            get { return _smtpServer; }
            set { _smtpServer = value; }
        }

        public override void Send()
        {
            NotifierBase mail = new SMTPMailHelper(_smtpServer);
            mail.From = From;
            mail.ReplyTo = ReplyTo;
            mail.To = To;
            mail.Subject = Subject;
            mail.Message = Message;
            mail.Send();
        }
    }
}
