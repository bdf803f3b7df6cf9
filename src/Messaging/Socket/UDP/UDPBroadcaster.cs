using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BRIMEBEX.Messaging.Socket.UDP
{
    public class UDPBroadcaster : UdpClient
    {
        private Encoding _characterEncoding;
        private IPEndPoint _multicastEndPoint;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public UDPBroadcaster()
        {
            this._characterEncoding = Encoding.ASCII;
        }

        /// <summary>
        /// Constructor used to send notifications
        /// </summary>
        /// <param name="port">Port that the client is listening on</param>
        /// <param name="ipAddress">IP Address the client is listening on</param>
        public UDPBroadcaster(int port, string ipAddress)
            : base(port + 1)
        {
            this._multicastEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            this._characterEncoding = Encoding.ASCII;
        }

        /// <summary>
        /// Sends a message to the client IP Address and Port from the constructor
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(string message)
        {
            Send(_characterEncoding.GetBytes(message), message.Length, _multicastEndPoint);
        }

        /// <summary>
        /// Sends multiple messages to the client IP Address and Port from the constructor
        /// </summary>
        /// <param name="messages"></param>
        public void SendMessage(string[] messages)
        {
            this.SendMessage("<BOF>");

            foreach (string message in messages)
            {
                this.SendMessage(message);
            }

            this.SendMessage("<EOF>");
        }
    }
}
