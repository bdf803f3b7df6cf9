/*
 * Contract for a notification sender with a single parameterless Send method.
 */
namespace BRIMEBEX.Notifications
{
    public interface INotifier
    {
        void Send();
    }
}
