using System.IO;
using System.Net.Sockets;
using System.Text;

namespace BRIMEBEX.Notifications.TCP
{
    public class TCPHelper : NotifierBase
    {
        private string _server = "localhost";
        private int _port;

        #region Constructors
        public TCPHelper()
        {
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// The host the notification is sent to; "localhost" unless set.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// The port the host listens on.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Connects to the server and writes the Subject and the Message as ASCII lines.
        /// </summary>
        public override void Send()
        {
            using (TcpClient client = new TcpClient(_server, _port))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII))
            {
                writer.NewLine = "\r\n";
                writer.WriteLine(Subject);
                writer.WriteLine(Message);
            }
        }
        #endregion Public Methods
    }
}
