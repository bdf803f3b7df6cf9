/*
 * Event data carrying one received message, set by the constructor and replaceable through the
 * public setter.
 */
using System.Messaging;

namespace BRIMEBEX.Messaging
{
    public class MessageReceivedEventArgs
    {
        public MessageReceivedEventArgs(Message receivedMessage)
        {
            this.ReceivedMessage = receivedMessage;
        }

        public Message ReceivedMessage { get; set; }
    }
}
