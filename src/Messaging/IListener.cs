/*
 * Contract, visible only inside its assembly, for an object that listens at a settable Location
 * when Listen is called.
 */
namespace BRIMEBEX.Messaging
{
    interface IListener
    {
        string Location { get; set; }
        void Listen();
    }
}
