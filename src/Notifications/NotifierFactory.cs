/*
 * Maps a notification method to a new notifier: e-mail through an SMTP helper on localhost, SMS,
 * or TCP broadcast.
 */
using System.Net.Mail;

namespace BRIMEBEX.Notifications
{
    public static class NotifierFactory
    {
        public static NotifierBase GetNotifier(NotificationMethod method)
        {
            NotifierBase notifier = null;
            switch (method)
            {
                case NotificationMethod.EMail:
                    notifier = new Email.SMTPMailHelper("localhost");
                    break;

                case NotificationMethod.SMS:
                    notifier = new SMS.SMSHelper();
                    break;

                case NotificationMethod.TCPBroadcast:
                    notifier = new TCP.TCPHelper();
                    break;

                // System-tray notification, like any value not listed, returns null, so callers
                // must check before use.
                case NotificationMethod.SysTrayNotification:
                    notifier = null;
                    break;
            }
            return notifier;
        }
    }
}
