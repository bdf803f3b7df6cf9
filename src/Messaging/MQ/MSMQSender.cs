/*
 * Sends messages to a Microsoft Message Queuing queue, either as text written through the
 * message's body stream or as a caller-supplied stream and object. The first Send binds the
 * instance to a queue, creating it on request, and every later Send reuses that queue whatever
 * format name it passes. Each message carries the given label and priority, uses the dead-letter
 * queue, and is sent with the caller's transaction type.
 */
using System;
using System.Messaging;
using System.IO;

namespace BRIMEBEX.Messaging.MQ
{
    public class MSMQSender
    {
        /// <summary>
        /// Null until the first Send; Initialize sets it only while it is still null.
        /// </summary>
        MessageQueue _messageQueue;
        private object _padLock = new object();

        private void Initialize(string formatName)
        {
            _messageQueue = new MessageQueue(formatName);
        }
        private void Initialize(string formatName, bool create)
        {
            Initialize(formatName, create, true);
        }
        /// <summary>
        /// The lock serializes queue creation among Initialize calls on this instance.
        /// </summary>
        private void Initialize(string formatName, bool create, bool createTransactional)
        {
            lock (_padLock)
            {
                // Creates the queue only when asked, when the name is a path rather than a
                // FormatName string, and when no queue exists there; otherwise the name is opened
                // as given.
                if (create && formatName.IndexOf("FormatName") < 0 && !MessageQueue.Exists(formatName))
                {
                    _messageQueue = MessageQueue.Create(formatName, createTransactional);
                    // The label is the last backslash-separated segment, e.g. .\private$\orders
                    // gives orders.
                    string[] arr = formatName.Split('\\');
                    _messageQueue.Label = arr[arr.Length - 1];

                    // Grants the administrators group full control over the new queue.
                    _messageQueue.SetPermissions(
                       "administrators",
                       MessageQueueAccessRights.FullControl);
                }
                else
                {
                    _messageQueue = new MessageQueue(formatName);
                }
            }
        }

        public void Send(string bodyString, string label, MessagePriority priority, MessageQueueTransactionType transactionType, string formatName, bool create)
        {
            Send(bodyString, label, priority, transactionType, formatName, create, true);
        }

        public void Send(string bodyString, string label, MessagePriority priority, MessageQueueTransactionType transactionType, string formatName, bool create, bool createTransactional)
        {
            if (_messageQueue == null)
                Initialize(formatName, create, createTransactional);

            Message message = new Message();

            StreamWriter writer = new StreamWriter(message.BodyStream);
            message.Label = label;
            writer.Write(bodyString);
            // Flushing pushes the written text into BodyStream before the message is sent.
            writer.Flush();

            message.Priority = priority;
            message.UseDeadLetterQueue = true;

            _messageQueue.Send(message, transactionType);
        }

        public void Send(string bodyString, string label, MessagePriority priority, MessageQueueTransactionType transactionType, string formatName)
        {
            Send(bodyString, label, priority, transactionType, formatName, false);
        }

        public void Send(Stream bodyString, string label, MessagePriority priority, MessageQueueTransactionType transactionType, string formatName, bool create, bool createTransactional)
        {
            if (_messageQueue == null)
                Initialize(formatName, create, createTransactional);

            Message message = new Message();
            message.BodyStream = bodyString;
            message.Label = label;
            message.Priority = priority;
            message.UseDeadLetterQueue = true;
            _messageQueue.Send(message, transactionType);
        }

        public void Send(Stream bodyString, object body, string label, MessagePriority priority, MessageQueueTransactionType transactionType, string formatName, bool create, bool createTransactional)
        {
            if (_messageQueue == null)
                Initialize(formatName, create, createTransactional);

            Message message = new Message();
            message.BodyStream = bodyString;
            message.Label = label;
            message.Body = body;
            message.Priority = priority;
            message.UseDeadLetterQueue = true;
            _messageQueue.Send(message, transactionType);
        }
    }
}
