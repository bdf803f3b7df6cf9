/*
 * Channels a notification can go by; EMail is zero and is therefore the default.
 */
namespace BRIMEBEX.Notifications
{
    public enum NotificationMethod
    {
        EMail,
        SMS,
        TCPBroadcast,
        SysTrayNotification,
        EventLog
    }
}
