using System.Net.Mail;

namespace BRIMEBEX.Notifications
{
    public static class NotifierFactory
    {
        public static NotifierBase GetNotifier(NotificationMethod method)
        {
            NotifierBase mailHelper = null;
            switch (method)
            {
                case NotificationMethod.EMail:
                    mailHelper = new Email.SMTPMailHelper("localhost");
                    break;

                case NotificationMethod.SMS:
                    mailHelper = new SMS.SMSHelper();
                    break;

                case NotificationMethod.TCPBroadcast:
                    mailHelper = new TCP.TCPHelper();
                    break;

                case NotificationMethod.SysTrayNotification:
                    mailHelper = null;
                    break;
            }
            return mailHelper;
        }
    }
}
