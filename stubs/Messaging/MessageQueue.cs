/*
 * Stand-in for the System.Messaging assembly of Microsoft Message Queuing (MSMQ), which no machine
 * here has. It holds only the types and members that BRIMEBEX calls. Each queue is a folder under
 * a root that the appSetting "MessageQueueRoot" gives (the system's temporary folder otherwise),
 * and each message a file in it, named so that the files sort in the order they are handed out:
 * in a transactional queue the order they were sent, in any other higher priorities first, then
 * the order they were sent; so a sender and a reader in two processes share a queue. A direct
 * format name (FormatName:DIRECT=OS:.\private$\name) opens the queue of its path. Receive
 * takes the first message away, Peek reads it, and both throw MessageQueueException(IOTimeout)
 * when none comes within the time-out; every call on a queue that does not exist throws
 * MessageQueueException(QueueNotFound).
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace System.Messaging
{
    public enum MessagePriority
    {
        Lowest, VeryLow, Low, Normal, AboveNormal, High, VeryHigh, Highest
    }

    public enum MessageQueueTransactionType
    {
        None, Automatic, Single
    }

    [Flags]
    public enum MessageQueueAccessRights
    {
        FullControl = 0xF003F
    }

    public enum MessageQueueErrorCode
    {
        IOTimeout, QueueNotFound
    }

    public class MessageQueueException : Exception
    {
        private readonly MessageQueueErrorCode _errorCode;

        internal MessageQueueException(MessageQueueErrorCode errorCode)
            : base(errorCode == MessageQueueErrorCode.IOTimeout ? "Timeout for the requested operation has expired."
                : "The queue does not exist or you do not have sufficient permissions to perform the operation.")
        {
            _errorCode = errorCode;
        }

        public MessageQueueErrorCode MessageQueueErrorCode
        {
            get { return _errorCode; }
        }
    }

    public class Message
    {
        public Message()
        {
            BodyStream = new MemoryStream();
        }

        /// <summary>Sent through BodyStream: when the stream is empty, Body is written to it as XML.</summary>
        public object Body { get; set; }
        public Stream BodyStream { get; set; }
        public string Label { get; set; }
        public MessagePriority Priority { get; set; } = MessagePriority.Normal;
        public bool UseDeadLetterQueue { get; set; }
    }

    public class MessageQueue
    {
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds(uint.MaxValue);

        private static int _sent;
        private readonly string _folder;

        public MessageQueue(string path)
        {
            _folder = Folder(path);
        }

        public string Label
        {
            get { return File.Exists(LabelFile) ? File.ReadAllText(LabelFile) : string.Empty; }
            set { File.WriteAllText(LabelFile, value); }
        }

        private string LabelFile
        {
            get { return Path.Combine(Found(), "queue.label"); }
        }

        public bool Transactional
        {
            get { return File.Exists(Path.Combine(Found(), "queue.transactional")); }
        }

        /// <summary>The queue's folder; MSMQ's QueueNotFound when there is none.</summary>
        private string Found()
        {
            if (!Directory.Exists(_folder))
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            return _folder;
        }

        public static bool Exists(string path)
        {
            return Directory.Exists(Folder(path));
        }

        public static MessageQueue Create(string path, bool transactional)
        {
            Directory.CreateDirectory(Folder(path));
            if (transactional)
                File.WriteAllText(Path.Combine(Folder(path), "queue.transactional"), "");
            return new MessageQueue(path);
        }

        /// <summary>A folder has no access list of its own to set.</summary>
        public void SetPermissions(string user, MessageQueueAccessRights rights)
        {
        }

        public void Send(object obj, MessageQueueTransactionType transactionType)
        {
            Message message = (Message)obj;
            if (message.BodyStream.Length == 0 && message.Body != null)
                new Xml.Serialization.XmlSerializer(message.Body.GetType()).Serialize(message.BodyStream, message.Body);

            byte[] body = new byte[message.BodyStream.Length];
            message.BodyStream.Position = 0;
            message.BodyStream.Read(body, 0, body.Length);

            string order = Transactional ? "" : (MessagePriority.Highest - message.Priority) + "-";
            string name = order + DateTime.UtcNow.Ticks.ToString("D20") + "-" + Interlocked.Increment(ref _sent).ToString("D10")
                + "-" + Guid.NewGuid().ToString("N");
            string temporary = Path.Combine(_folder, name + ".tmp");
            using (BinaryWriter writer = new BinaryWriter(File.Create(temporary)))
            {
                writer.Write(message.Label ?? string.Empty);
                writer.Write(body.Length);
                writer.Write(body);
            }
            File.Move(temporary, Path.Combine(_folder, name + ".msg"));
        }

        public Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            return Take(timeout, true);
        }

        public Message Peek(TimeSpan timeout)
        {
            return Take(timeout, false);
        }

        public void Purge()
        {
            foreach (string file in Directory.GetFiles(Found(), "*.msg"))
                File.Delete(file);
        }

        private Message Take(TimeSpan timeout, bool remove)
        {
            DateTime deadline = timeout == InfiniteTimeout ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (true)
            {
                List<string> files = new List<string>(Directory.GetFiles(Found(), "*.msg"));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string source = file;
                    if (remove)
                    {
                        // whoever moves the file first has taken the message
                        source = file + ".taken";
                        try { File.Move(file, source); }
                        catch (IOException) { continue; }
                    }
                    try
                    {
                        return Read(source);
                    }
                    catch (FileNotFoundException)
                    {
                        continue;
                    }
                    finally
                    {
                        if (remove)
                            File.Delete(source);
                    }
                }
                if (DateTime.UtcNow >= deadline)
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
                Thread.Sleep(20);
            }
        }

        private static Message Read(string file)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                Message message = new Message();
                message.Label = reader.ReadString();
                message.BodyStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()));
                return message;
            }
        }

        private static string Folder(string path)
        {
            string root = ConfigurationManager.AppSettings["MessageQueueRoot"];
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "message-queues");
            const string direct = "FormatName:DIRECT=OS:";
            if (path.StartsWith(direct, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(direct.Length);
            foreach (char invalid in Path.GetInvalidFileNameChars())
                path = path.Replace(invalid, '_');
            return Path.Combine(root, path.Replace('\\', '_').Replace('$', '_').ToLowerInvariant());
        }
    }
}
