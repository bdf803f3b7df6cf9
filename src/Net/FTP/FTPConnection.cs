/*
 * Base for an FTP client. It holds connection settings (user and password defaulting to anonymous,
 * transfer type A, a timeout), keeps an in-memory record of the traffic with passwords masked, and
 * works out the data port from the server's passive-mode reply. The constructor wraps the traffic
 * stream in the writer that Record writes through, and Traffic reads that stream back.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace BRIMEBEX.Net.FTP
{
	public class FTPConnection 
	{
		#region Traffic Declarations
        // each connection keeps its own traffic
        private MemoryStream _trafficStream = new MemoryStream();
        
        private StreamWriter _traffic;
		#endregion 
	
		#region Protected Declarations & Constants
		protected const string CONNECTION_ERROR	= "Connection to remote server failed" ;
		protected const string LOGON_ERROR	    = "Unable to logon to remote host" ;
		protected const string SOCKET_ERROR	    = "Unable to open socket" ;
		protected const int DEFAULT_PORT        = 21 ;
		protected const string CRLF             = "\r\n";
		protected const string EOL				= "1310" ;
		protected const string COMMA			= ","	 ;
		protected const int RETRIES				= 3		 ;
		/// <summary>
		/// Holds the port last computed by DataPort(int, int), and is 20 until then.
		/// </summary>
		private int _port      = 20;
		protected System.Text.Encoding _ascii = System.Text.Encoding.ASCII ;
		protected string _user       = "anonymous";
		protected string _password   = "anonymous" ;
		protected string _transferType = "A";
		protected int TIMEOUT = 5000;
		#endregion 

		#region Protected Internal Variable
        private string _ipAddress;
        protected string _uri;
		#endregion 

		#region Public Properties
		public int Timeout
		{ 
			set
			{
				TIMEOUT = value;
			}
			get	
			{
				return TIMEOUT;
			}
		}
		#endregion

		#region interface : Traffic
		/* return the traffic between the client and the server */
        public string Traffic
        {

            get
            {
                // Record flushes on every call, so the whole record is visible here; reading to
                // the end leaves the position at the end, so later records still append.
                _trafficStream.Position = 0;
                StreamReader trafficRdr = new StreamReader(_trafficStream);
                return trafficRdr.ReadToEnd();
            }
        }

		#region protected method : Record - record the stream
		protected void Record(StringBuilder data)
		{
			Record(data.ToString());
		}	
		protected void Record(string data)
		{
			// Entries shorter than five characters are not written; a PASS command is written as
			// PASS ******** plus CRLF, whatever its own ending.
			if(data.Length >=5)
			{
				/* I really hate to do this, but I can't let the password show up in the logs */
				if(data.Substring(0,5) == "PASS ")
				{
					_traffic.Write("PASS ");
					_traffic.Write("********");
					_traffic.Write(CRLF);
				}
				else
				{
					_traffic.Write(data);
				}
			}
            _traffic.Flush();
		}	
		#endregion

		#endregion 

		#region Protected Properties

        protected string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value.ToString();
            }
        }
		#endregion 

		#region Protected methods, used by public methods
		#region protected method : DataPort		
		/* We get (ip1,ip2,ip3,ip4,x,y)   
		 * port = (x<<8) + y
		 */
		protected int DataPort(string response)
		{
			// The greedy pattern strips everything up to the last opening parenthesis, and the
			// next one strips the closing parenthesis through the final CRLF, leaving
			// h1,h2,h3,h4,p1,p2; a reply with fewer than six fields or no trailing CRLF makes the
			// index or parse below throw.
			Regex er = new Regex(@"^.{0,}\(");
			StringBuilder ipPortionOfTheResponse = new StringBuilder();
            string[] param;

			string rawResponse = er.Replace(response, "");
			er = new Regex(@"\).{0,}\r\n$");   
			rawResponse = er.Replace(rawResponse,"");

            er = new Regex(COMMA);
            param = er.Split(rawResponse);

			for(int i = 0; i < 4; i++)
			{
				if(i == 3)
				{
                    ipPortionOfTheResponse.Append(param[i]);
				}
				else
				{
                    ipPortionOfTheResponse.Append(param[i]);
					ipPortionOfTheResponse.Append(".");
				}
			}
			return DataPort((int.Parse(param[4])) , int.Parse(param[5]));
		}

		#endregion  
			
		#region protected method : DataPort- overload	
		protected int DataPort(string p1 , string p2)
		{
			return DataPort(int.Parse(p1),int.Parse(p2));
		}
		#endregion  
	
		#region protected method : DataPort (overload)
		protected int DataPort(int p1, int p2)
		{
			// The first number is the high byte: fields 19 and 137 give 19<<8 = 4864, plus 137,
			// which is 5001; the result is kept for DataPort().
			_port = (p1 <<8) + p2 ;
			return _port;
		}
		#endregion 

		#region protected  method : DataPort (overload)	
		protected int DataPort()
		{
			return _port;
		}	
		#endregion 
		
		#endregion 
		public FTPConnection()
		{
			_traffic = new StreamWriter(_trafficStream);
		}
	}
}
