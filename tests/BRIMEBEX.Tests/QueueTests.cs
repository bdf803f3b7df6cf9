/*
 * Drives MSMQSender and MSMQReader against private queues on the local machine. Each fact puts a
 * fresh Guid in its queue name so facts do not see each other's messages. Messages are sent
 * through one instance and read through another, so only the queue connects them. The facts cover
 * ordering (transactional queues keep sending order, non-transactional ones hand out higher
 * priorities first), creating missing queues, stream bodies, peeking, timeouts and purging.
 */
using System;
using System.IO;
using System.Messaging;
using System.Text;
using BRIMEBEX.Messaging.MQ;
using Xunit;

namespace BRIMEBEX.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// Time allowed for each Receive or Peek that is expected to find a message.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(2);

        private static string NewQueue()
        {
            // .\private$\ is the MSMQ path syntax for a private queue on the local machine.
            return @".\private$\orders-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void SentStringsAreReceivedInOrderByAnotherInstance()
        {
            string queue = NewQueue();
            MSMQSender sender = new MSMQSender();
            // a transactional queue keeps the sending order, whatever the priorities
            sender.Send("first", "label", MessagePriority.Low, MessageQueueTransactionType.Single, queue, true);
            sender.Send("second", "label", MessagePriority.High, MessageQueueTransactionType.Single, queue, true);
            // An empty string body round-trips as an empty string.
            sender.Send("", "label", MessagePriority.Normal, MessageQueueTransactionType.Single, queue, true);
            Assert.True(MessageQueue.Exists(queue));

            MSMQReader reader = new MSMQReader();
            Assert.Equal("first", reader.Receive(queue, false, Wait));
            Assert.Equal("second", reader.Receive(queue, false, Wait));
            Assert.Equal("", reader.Receive(queue, false, Wait));
            // On an empty queue Receive throws after the timeout, with IOTimeout as the error
            // code, rather than returning null.
            MessageQueueException e = Assert.Throws<MessageQueueException>(() => reader.Receive(queue, false, TimeSpan.FromMilliseconds(100)));
            Assert.Equal(MessageQueueErrorCode.IOTimeout, e.MessageQueueErrorCode);
        }

        [Fact]
        public void StreamBodiesGoToAnExistingQueueAndPeekLeavesThem()
        {
            string queue = NewQueue();
            // The queue is created non-transactional, which is why these sends use
            // MessageQueueTransactionType.None.
            MessageQueue.Create(queue, false);
            MSMQSender sender = new MSMQSender();
            // Stream bodies come back from the reader as their text. The second overload also
            // takes an integer before the label.
            sender.Send(new MemoryStream(Encoding.ASCII.GetBytes("stream body")), "label", MessagePriority.High,
                MessageQueueTransactionType.None, queue, true, false);
            sender.Send(new MemoryStream(Encoding.ASCII.GetBytes("stream with body")), 42, "label", MessagePriority.High,
                MessageQueueTransactionType.None, queue, true, false);

            MSMQReader reader = new MSMQReader();
            Assert.True(reader.MessagesInQueue(queue));
            // Peek leaves the message in place, so two peeks and then a receive all return the
            // same first message.
            Assert.Equal("stream body", reader.Peek(queue, false, Wait));
            Assert.Equal("stream body", reader.Peek(queue, false, Wait));
            Assert.Equal("stream body", reader.Receive(queue, false, Wait));
            Assert.Equal("stream with body", reader.Receive(queue, false, Wait));
            Assert.False(reader.MessagesInQueue(queue));
        }

        [Fact]
        public void NonTransactionalQueueHandsOutHigherPrioritiesFirstThroughItsFormatName()
        {
            string queue = NewQueue();
            MessageQueue.Create(queue, false);
            // A direct format name addresses the same queue, and messages can be read through
            // either name, as the path-based read below shows.
            string formatName = "FormatName:DIRECT=OS:" + queue;
            MSMQSender sender = new MSMQSender();
            sender.Send("low", "label", MessagePriority.Low, MessageQueueTransactionType.None, formatName);
            sender.Send("high", "label", MessagePriority.High, MessageQueueTransactionType.None, formatName);
            sender.Send("normal", "label", MessagePriority.Normal, MessageQueueTransactionType.None, formatName);
            sender.Send("second high", "label", MessagePriority.High, MessageQueueTransactionType.None, formatName);

            MSMQReader reader = new MSMQReader();
            // The order is high, second high, normal, low: higher priority first, then sending
            // order within the same priority.
            Assert.Equal("high", reader.Receive(formatName, false, Wait));
            Assert.Equal("second high", reader.Receive(formatName, false, Wait));
            Assert.Equal("normal", new MSMQReader().Receive(queue, false, Wait));
            Assert.Equal("low", reader.Receive(formatName, false, Wait));
        }

        [Fact]
        public void MissingQueueIsNotFound()
        {
            // Receive does not create a missing queue; it fails with QueueNotFound.
            MessageQueueException e = Assert.Throws<MessageQueueException>(() => new MSMQReader().Receive(NewQueue(), false, Wait));
            Assert.Equal(MessageQueueErrorCode.QueueNotFound, e.MessageQueueErrorCode);
        }

        [Fact]
        public void PurgeEmptiesTheQueueOnceItIsOpened()
        {
            string queue = NewQueue();
            new MSMQSender().Send("to purge", "label", MessagePriority.Low, MessageQueueTransactionType.Single, queue, true);

            MSMQReader reader = new MSMQReader();
            // Purge acts on the queue the reader last opened, so it throws before any queue is
            // opened. MessagesInQueue opens one, after which Purge empties it.
            Assert.Throws<NullReferenceException>(() => reader.Purge());
            Assert.True(reader.MessagesInQueue(queue));
            reader.Purge();
            Assert.False(reader.MessagesInQueue(queue));
        }
    }
}
