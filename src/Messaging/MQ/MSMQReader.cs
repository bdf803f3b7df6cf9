/*
 * Reads message bodies as strings from a single message queue, which is opened or created lazily
 * on the first call. The first queue path given to Receive, Peek or MessagesInQueue fixes the
 * queue for the whole instance. Later calls reuse that queue and ignore their own queue argument.
 * Purge needs one of those calls to run first, because until then the queue is unset.
 */
using System;
using System.Messaging;
using System.IO;

namespace BRIMEBEX.Messaging.MQ
{
    public class MSMQReader
    {
        private object _padLock = new object();
        private MessageQueue _messageQueue;
        public string Receive(string queue, bool create)
        {
            // InfiniteTimeout makes the call block until a message arrives.
            return this.Receive(queue, create, MessageQueue.InfiniteTimeout);
        }

        public string Receive(string queue, bool create, TimeSpan timeout)
        {
            if (_messageQueue == null)
            {
                Initialize(queue, create);
            }

            string recvdString;
            // With the Automatic transaction type, the removal joins the current external
            // transaction context when one exists.
            Message recvdMessage = _messageQueue.Receive(timeout, MessageQueueTransactionType.Automatic);
            StreamReader sr = new StreamReader(recvdMessage.BodyStream);

            // The body stream is rewound so the whole body is read from its start.
            sr.BaseStream.Position = 0;
            recvdString = sr.ReadToEnd();

            sr.Close();
            return recvdString;

        }

        public string Peek(string queue, bool create)
        {
            return Peek(queue, create, MessageQueue.InfiniteTimeout);
        }

        public string Peek(string queue, bool create, TimeSpan timeout)
        {
            if (_messageQueue == null)
            {
                Initialize(queue, create);
            }

            string recvdString;
            // Peek leaves the message in the queue, so repeated calls return the same front
            // message.
            Message recvdMessage = _messageQueue.Peek(timeout);
            StreamReader sr = new StreamReader(recvdMessage.BodyStream);

            sr.BaseStream.Position = 0;
            recvdString = sr.ReadToEnd();

            sr.Close();
            return recvdString;

        }

        public bool MessagesInQueue(string queue)
        {
            bool messagesInQueue = true;

            if (_messageQueue == null)
            {
                Initialize(queue);
            }

            try
            {
                // A 500 ms peek that times out means the queue is empty; any other queue error
                // leaves the result true.
                _messageQueue.Peek(new TimeSpan(0, 0, 0, 0, 500));
            }
            catch (MessageQueueException mqe)
            {
                if (mqe.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                {
                    messagesInQueue = false;
                }
            }

            return messagesInQueue;
        }

        public void Purge()
        {
            _messageQueue.Purge();
        }

        private void Initialize(string formatName)
        {
            _messageQueue = new MessageQueue(formatName);
        }

        private void Initialize(string queuePath, bool create)
        {
            lock (_padLock)
            {
                // Only plain paths are created. A FormatName string is opened as given, an
                // existing queue is never recreated, and a newly created queue is transactional.
                if (create && queuePath.IndexOf("FormatName") < 0 && !MessageQueue.Exists(queuePath))
                {
                    _messageQueue = MessageQueue.Create(queuePath, true);
                    
                    string[] queueArray = queuePath.Split('\\');
                    // The label is the last backslash-separated part of the path: a path ending in
                    // private$\orders gets the label orders.
                    _messageQueue.Label = queueArray[queueArray.Length - 1];

                    _messageQueue.SetPermissions("administrators", MessageQueueAccessRights.FullControl);
                }
                else
                {
                    _messageQueue = new MessageQueue(queuePath);
                }
            }

        }
    }  
}
