/*
 * Drives an FTP session over a raw control socket: the constructors resolve the host, connect on
 * port 21 and log in, and every command method then sends one command line and blocks until the
 * reply arrives. All commands share one StateMaintenance object, _state, which holds the control
 * socket, the last command, the reply text and its code. Methods must therefore be called one at a
 * time, and each returns the reply left in that shared state. Sends and receives start
 * asynchronously and become blocking calls through ManualResetEvents that the callbacks set, and
 * each wait gives up after TIMEOUT. Transfers and listings open a second socket through
 * SocketConnect, to the data port of the last EnterPassiveTransferMode, and use it alongside the
 * control replies.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;

namespace BRIMEBEX.Net.FTP
{
	public class FTPHelper : FTPConnection
	{
		#region Private member declaration section

		/// <summary>
		/// Created once in Initialize and assigned to state.Callback before each async call, so the
		/// state object always carries the callback for the current operation.
		/// </summary>
		private AsyncCallback _connectCB;
		private AsyncCallback _sendCB;
		private AsyncCallback _receiveCB;

		/// <summary>
		/// Replaced with a fresh unsignalled event at the start of every connect, send or receive,
		/// and the callback sets whichever instance is current, so calls on one instance must not
		/// overlap.
		/// </summary>
		private ManualResetEvent _sendEvent;
		private ManualResetEvent _receiveEvent;

		/// <summary>
		/// Control-channel state shared by every command; Response and ReturnCode reflect the most
		/// recent reply read into it.
		/// </summary>
		private StateMaintenance _state = new StateMaintenance();

		/// <summary>
		/// Hold the names given to the last RNFR and RNTO commands.
		/// </summary>
		private String _rnfrFile = "";
		private String _rntoFile = "";

		#endregion
		//------------------------------------------------------------
		#region Public constructor declaration section

		public FTPHelper(String host) 
		{
			_uri = host.ToString();
			// Connects and logs in at once, so a failed login surfaces as an exception from the
			// constructor.
			Initialize();
		}

		public FTPHelper(String host, String user, String password)
		{
			_uri = host.ToString();
			_user = user.ToString();
			_password = password.ToString();
			Initialize();			
		}

		#endregion
		//------------------------------------------------------------
		#region Public Property declaration section

		public Int32 ReturnCode
		{
			// Code of the last reply read on the control channel.
			get { return _state.ReturnCode; }
		}

		/// <summary>
		/// Setting this replaces the control channel that every later command uses.
		/// </summary>
		public StateMaintenance State
		{
			get { return _state; }
			set { _state = value; }
		}

		#endregion 
		//------------------------------------------------------------
		#region Public methods declaration section - alphabetically in order

		private void Initialize()
		{
			// Takes the first resolved address and the FTP control port 21; the socket below is
			// created for that address's family, IPv4 or IPv6.
			IPAddress _IP = Dns.GetHostEntry(_uri).AddressList[0];
            IPEndPoint _port = new IPEndPoint(_IP, DEFAULT_PORT);

			_state.Socket = new Socket(_IP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			_connectCB	= new AsyncCallback(ConnectCallBack);
			_sendCB 	= new AsyncCallback(SendCallBack);
			_receiveCB	= new AsyncCallback(ReceiveCallBack); 
			// Routes the greeting read during Connect through the CONNE branch of ReceiveCallBack,
			// which requires reply code 220.
			_state.Command  = "CONNE";

			Connect(_port, _state);
			// Reply 331 asks for the password, which must then earn 230. Reply 220 means a
			// greeting line was still queued, so one more reply is read before deciding. Replies
			// 230 and 250 need no password, and anything else aborts the login.
			switch (User())
			{
				case 331:
					if (Password() != 230) 
						throw new Exception(LOGON_ERROR);
					break;
				case 220:{
					Receive(_state);
					if (_state.ReturnCode == 331) 
					{
						if (Password() != 230)
							throw new Exception(LOGON_ERROR);
					}
					break;
						 }
				case 230:
				case 250:
                    break;
                default:
                    throw new Exception(LOGON_ERROR);
			} // end switch
			// Drains further queued lines: each pass clears the code and reads again until a
			// reply's code is not 230, 250 or 220. When the server has nothing more to send, that
			// last read waits out the full TIMEOUT.
			while (_state.ReturnCode == 230 | _state.ReturnCode == 250 | _state.ReturnCode == 220)
			{
				_state.ReturnCode = 0;
				Receive(_state);
			}
		}

		/// <summary>
		/// Starts the TCP connect and waits for ConnectCallBack to signal _sendEvent. It then reads
		/// the greeting into _state, logs it and returns its code; a connect that fails, a greeting
		/// other than 220 and any exception are rethrown as CONNECTION_ERROR.
		/// </summary>
		private Int32 Connect(IPEndPoint endPoint, StateMaintenance state)
		{
			StringBuilder _sbuff = new StringBuilder();
			_sendEvent = new ManualResetEvent(false);
			state.Callback = _connectCB;
			_sbuff.Append("Attempting connection to FTP server...");
			_sbuff.Append(CRLF);
			Record(_sbuff);
			try 
			{
				state.Socket.BeginConnect(endPoint, state.Callback, state);
				// block waiting for connect
				_sendEvent.WaitOne(TIMEOUT, true);
				// check to make sure that we connected
				if (!state.Socket.Connected)
					throw new Exception(CONNECTION_ERROR);
				Receive(_state);
				Record(_state.Response);
				if (_state.ReturnCode != 220)
					throw new Exception(CONNECTION_ERROR);
			} 
			catch (Exception)
			{
				throw new Exception(CONNECTION_ERROR);
			}
			return _state.ReturnCode;
		}

		/// <summary>
		/// Runs on a thread-pool thread, completes the connect and releases the waiting Connect
		/// call, which finds the socket unconnected when the connect failed: an exception thrown
		/// here would end the process.
		/// </summary>
		private void ConnectCallBack(IAsyncResult result)
		{
			 
			try 
			{
				StateMaintenance _state = (StateMaintenance)result.AsyncState;
				_state.Socket.EndConnect(result);
				_sendEvent.Set();
			} 
			catch (Exception) 
			{
				_sendEvent.Set();
			}
		}

		private void SendCommand(StateMaintenance state, StringBuilder data)
		{
			SendCommand(state, data.ToString());
		}
        
		/// <summary>
		/// Logs the command with any PASS argument masked, then sends state.Bytes, which is read
		/// after Command has been set. It returns once SendCallBack signals or TIMEOUT elapses,
		/// without waiting for the reply.
		/// </summary>
		private void SendCommand(StateMaintenance state, String data)
		{
			_sendEvent  = new ManualResetEvent(false);
			state.Callback	= _sendCB;
			state.Command = data;
			Record(data != null && data.StartsWith("PASS ") ? "PASS ********" : state.Command);
			Record(CRLF);
			state.Socket.BeginSend(state.Bytes, 0, state.Bytes.Length, SocketFlags.None, state.Callback, state);
			// block waiting for data
			_sendEvent.WaitOne(TIMEOUT, true);
		}
        
		/// <summary>
		/// Errors from EndSend are swallowed, so a failed send shows up only as SendCommand waiting
		/// out its TIMEOUT.
		/// </summary>
		private void SendCallBack(IAsyncResult result)
		{
			try
			{
				StateMaintenance _state = (StateMaintenance)result.AsyncState;
				_state.Socket.EndSend(result);
				_sendEvent.Set();
			} 
			catch (Exception)
			{}
		}

		/// <summary>
		/// Reads one reply into state; the callback keeps reading until the data ends with the EOL
		/// marker, or on a data connection until the server closes it, then signals. When nothing
		/// comes within TIMEOUT the response stays empty. A socket other than the control socket
		/// is closed after the wait.
		/// Exceptions are printed with their inner chain rather than thrown, so callers see only
		/// what Response and ReturnCode hold.
		/// </summary>
		private void Receive(StateMaintenance state)
		{
			_receiveEvent = new ManualResetEvent(false);
			state.Callback = _receiveCB;

			// reset the state of the buffer
			state.Reset();

			try
			{
				// Reads only once data has come within TIMEOUT, so a read that times out leaves no
				// receive pending to swallow the reply of the next command.
				if (!state.Socket.Poll(TIMEOUT * 1000, SelectMode.SelectRead))
					return;
				// start the async receive operation, remember to pass the callback and the state obj.
				state.Socket.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, state.Callback, state);
				// block while waiting for the packet
				_receiveEvent.WaitOne(TIMEOUT, true);
				//Close data channel
				if (!_state.Socket.Equals(state.Socket))
				{
					state.Socket.Close();
				}
			} 
			catch (Exception e) 
			{
				Exception x = e;
				while (x != null)
				{
					Console.WriteLine(x.ToString());
					x = x.InnerException;
				}
			}
		}
        
		/// <summary>
		/// Reads until the reply is whole, one line "xyz text" or lines from "xyz-text" to
		/// "xyz text", or a read brings nothing; returns the text of all the reads.
		/// </summary>
		private String ReceiveWholeReply()
		{
			StringBuilder _reply = new StringBuilder();
			do
			{
				Receive(_state);
				_reply.Append(_state.Response);
			} while (_state.Response.Length > 0 && !Regex.IsMatch(_reply.ToString(), "^(\\d{3})( |-[\\s\\S]*\\r\\n\\1 )[^\\r\\n]*\\r\\n$"));
			return _reply.ToString();
		}

		/// <summary>
		/// This callback is used whenever a packet is received
		/// </summary>
		/// <param name="result"></param>
		 [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		private void ReceiveCallBack(IAsyncResult result)
		{
			int _bytesReceived;
			StateMaintenance _state	= (StateMaintenance)result.AsyncState;
			Regex _rx				= new Regex("$");
			StringBuilder _sb		= new StringBuilder();
			String _command;

			// Appends two spaces and then turns every whitespace run into two spaces, so the first
			// five characters form the case label. "USER bob" becomes "USER  bob  ", giving "USER
			// ", and "CDUP " becomes "CDUP  ", giving "CDUP ".
			_command = _rx.Replace(_state.Command, "  ");
			
			try
			{
				_bytesReceived = _state.Socket.EndReceive(result);
			}
			catch (Exception)
			{
				// the socket was closed or reset: the waiting Receive times out, as an exception
				// thrown here would end the process
				return;
			}
			// the other side has closed: nothing more comes, as at the end of a data connection
			if (_bytesReceived == 0)
			{
				_receiveEvent.Set();
				return;
			}
			
			_rx = new Regex("\\s{1,}");
			_command = _rx.Replace(_command, "  ");
			
			// Response is replaced by each chunk, so after a reply that took several reads it
			// holds only the final chunk.
			if (_bytesReceived > 0) 
				_state.Response = Encoding.ASCII.GetString(_state.Buffer, 0, _bytesReceived);
			
			// Joins the decimal values of the last two bytes received, so CR then LF gives "1310",
			// and compares that text with EOL to decide whether the reply is complete.
			if (_bytesReceived >= 2)
			{
				_sb.Append(_state.Buffer[_bytesReceived - 2].ToString());
				_sb.Append(_state.Buffer[_bytesReceived - 1].ToString());
			}

			// Branches differ only in that CONNE insists on code 220 and the listed commands log
			// each chunk; NLST and the placeholder command used for data sockets fall to the
			// unlogged default.
			switch(_command.Substring(0,5))
			{
				case "CONNE":
					// Connect refuses a greeting other than 220 once the read ends
					if (_state.ReturnCode != 220) 
					{
						_receiveEvent.Set();
						break;
					}
					// An incomplete reply starts another read into the same buffer from offset 0,
					// handled again by this callback with the same state.
					if (_sb.ToString() == EOL)
						_receiveEvent.Set();
					else 
						_state.Socket.BeginReceive(_state.Buffer, 0, _state.Buffer.Length, SocketFlags.None, _state.Callback, _state);
					break;
				case "USER ":
				case "PASS ":
				case "CWD  ":
				case "ACCT ":
				case "REIN ":
				case "QUIT ":
				case "PORT ":
				case "PASV ":
				case "TYPE ":
				case "STRU ":
				case "MODE ":
				case "RETR ":
				case "STOR ":
				case "STOU ":
				case "APPE ":
				case "RNFR ":
				case "RNTO ":
				case "ABOR ":
				case "DELE ":
				case "RMD  ":
				case "MKD  ":
				case "PWD  ":
				case "LIST ":
				case "SITE ":
				case "SYST ":
				case "STAT ":
				case "HELP ":
				case "NOOP ":
				case "MDTM ":
				case "SIZE ":
				case "CDUP ":
					Record(_state.Response);
					if (_sb.ToString() == EOL)
						_receiveEvent.Set();
					else 
						_state.Socket.BeginReceive(_state.Buffer, 0, _state.Buffer.Length, SocketFlags.None, _state.Callback, _state);
					break;
				default:
					// a data connection, unlike the control one, ends only when the server closes it
					if (_sb.ToString() == EOL && _state.Socket == this._state.Socket)
						_receiveEvent.Set();
					else
						_state.Socket.BeginReceive(_state.Buffer, 0, _state.Buffer.Length, SocketFlags.None, _state.Callback, _state);
					break;
			}
		}

		/// <summary>
		/// Used to open a socket.
		/// </summary>
		/// <returns></returns>
		private StateMaintenance SocketConnect()
		{
			// Opens the data connection, synchronously, to the address and port that the last PASV
			// reply announced (EnterPassiveTransferMode), which transfer and listing methods use as
			// their second socket; any failure is wrapped in SOCKET_ERROR.
			StateMaintenance _state = new StateMaintenance();

			try
			{
                IPAddress _IP = System.Net.IPAddress.Parse(IPAddress);
                IPEndPoint _port = new IPEndPoint(_IP, DataPort());

				_state.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				_state.Socket.Connect(_port);
			} 
			catch (Exception e) 
			{
				throw new Exception(SOCKET_ERROR, e);
			}
			return _state;
		}

		/// <summary>
		/// This command tells the server to abort the previous FTP service
		/// command and any associated transfer of data.
		/// </summary>
		/// <returns></returns>
		public String Abort()
		{
			SendCommand(_state, "ABOR ");
			Receive(_state);
			return _state.Response;
		}

		public String Append(String file)
		{
			// Uses the local path as the remote name too, and closes the file stream after the
			// transfer, or when it fails.
			using (Stream _fStream = File.OpenRead(file))
				Append (file, _fStream);
			return _state.Response;
		}

		public String Append(String localFile, String remoteFile)
		{
			using (Stream _fStream = File.OpenRead(localFile))
				Append(remoteFile, _fStream);
			return _state.Response;
		}

		/// <summary>
		/// Data goes out on the second socket only when the APPE reply is 125 or 150. The stream is
		/// rewound to 0, so it must be seekable, and is sent in BUFFER_SIZE chunks. Closing the
		/// socket marks end of data before the final reply is read. Any other first reply is
		/// returned as is, and the second socket closed.
		/// </summary>
		public String Append(String remoteFile, Stream stream)
		{
			StateMaintenance _sState = SocketConnect();
			StringBuilder _sb = new StringBuilder();
			byte[] _buffer = new byte[_sState.BUFFER_SIZE];
			int _read;
			_sb.Append("APPE ");
			_sb.Append(remoteFile);
			SendCommand(_state, _sb);
			Receive(_state);
			if (_state.ReturnCode == 125 || _state.ReturnCode == 150)
			{
				stream.Position = 0;
				while ((_read = stream.Read(_buffer, 0, _sState.BUFFER_SIZE)) > 0)
				{
					_sState.Socket.Send(_buffer, _read, SocketFlags.None);
				}
				// close socket to send EOF
				_sState.Socket.Close();
				Receive(_state);
			}
			else
				_sState.Socket.Close();
			return _state.Response;
		}

		public String ChangeDirectoryUp()
		{
			SendCommand(_state, "CDUP ");
			Receive(_state);
			return _state.Response;
		}

		public String ChangeCurrentWorkingDirectory(String directory)
		{
			// Trims "CWD  " to "CWD ", so the line reads "CWD dir". It is resent up to three times
			// until the code is 250, and the last reply is returned either way.
			Regex _rx = new Regex("\\s{2,}$");
			StringBuilder _sb = new StringBuilder();
			int _tries = RETRIES;

			_sb.Append(_rx.Replace("CWD  ", " "));
			_sb.Append(directory);
			do
			{	
				SendCommand(_state, _sb);
				Receive(_state);
				_tries--;
			} while (_state.ReturnCode != 250 & _tries > 0);
			return _state.Response;
		}

		/// <summary>
		/// Remove the specified file from the remote FTP server
		/// </summary>
		public String DeleteFile(String file)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("DELE ");
			_sb.Append(file);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}

		public String Help()
		{
			return Help(null);
		}

		/// <summary>
		/// Return Supported commands
		/// </summary>
		/// <remarks>
		/// May not be supported - see RFC959
		/// </remarks>
		public String Help(String command)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("HELP ");
			// A null command appends nothing, leaving "HELP ".
			_sb.Append(command);
			SendCommand(_state, _sb);
			// Help text may span several reads
			return ReceiveWholeReply();
		}

		public String ListFiles()
		{
			// The listing arrives on the second socket while the control channel reports progress;
			// replies coded 125 or 150 are consumed before the data is read.
			StateMaintenance _sState = SocketConnect();
			SendCommand(_state, "LIST ");
			do
			{
				_state.ReturnCode = 0;
				Receive(_state);
			} while ((_state.ReturnCode == 125) | (_state.ReturnCode == 150));
			// This command text matches no label in ReceiveCallBack, so the data read takes the
			// default branch; since this is not the control socket, Receive also closes it.
			_sState.Command = "XYZZY";
			Receive(_sState);
			_sState.Socket.Close();
			Record(_sState.Response);
			return _sState.Response;
		}

		public String ModifyFileDateTime(String file)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("MDTM ");
			_sb.Append(file);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}
        
		public String MakeDirectory(String directory)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("MKD  ");
			_sb.Append(directory);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}

		public String FilteredFileList(String mask)
		{
			StateMaintenance _sState = SocketConnect();
			StringBuilder _sb = new StringBuilder();
			
			// Reads one control reply, then the name list from the second socket, then the closing
			// control reply; the list text is returned.
			_sb.Append("NLST ");
			_sb.Append(mask);
			SendCommand(_state, _sb);
			Receive(_state);
			_sState.Command = "XYZZY";
			Receive(_sState);
			Receive(_state);
			_sState.Socket.Close();
			Record(_sState.Response);
			return _sState.Response;
		}

		public String ExecuteFTPNoOperation()
		{
			SendCommand(_state,"NOOP ");
			Receive(_state);
			return _state.Response;
		}

		/// <summary>
		/// Resends the password stored by the constructor or the last Pass call.
		/// </summary>
		public Int32 Password()
		{
			return Pass(_password);
		}

		public Int32 Pass(String password)
		{
			StringBuilder _sb = new StringBuilder();
			_password = password;			//store password for reconnecting ability
			_sb.Append("PASS ");
			_sb.Append(password);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.ReturnCode;
		}

		public String EnterPassiveTransferMode()
		{
			Regex _rx;
			StringBuilder _sb = new StringBuilder();
			int _tries = RETRIES;

			_state.ReturnCode = 0;
			do 
			{
				_tries--;
				SendCommand(_state,"PASV ");
				if (_state.ReturnCode != 227) 
				{
					Receive(_state);
				}
			} while (_state.ReturnCode != 227 & _tries > 0);
			
			if (_state.ReturnCode != 227)
			{
				throw new Exception(_state.Error());
			} 
			
			_rx = new Regex("^.{0,}\\(");
			_sb.Length = 0;
            
			String[] _parts;
			String _work = _rx.Replace(_state.Response, "");
			_rx = new Regex("\\).{0,}\\r\\n$");
			_work = _rx.Replace(_work, "");
			_rx = new Regex(COMMA);
			_parts = _rx.Split(_work);
			// At least six comma-separated fields are required; fewer makes the indexing throw
			// IndexOutOfRangeException.
			for (int i = 0; i < 4; i++)
			{
				_sb.Append(_parts[i]);
				if (i != 3) 
					_sb.Append(".");
			}
			IPAddress = _sb.ToString();
			DataPort(_parts[4], _parts[5]);
			return _state.Response;
		}

		public String CurrentWorkingDirectory()
		{
			SendCommand(_state,"PWD  ");
			Receive(_state);
			return _state.Response;
		}

		public String Quit()
		{
			try 
			{
				// Errors during QUIT or closing are ignored, and the last reply text is returned
				// regardless.
				SendCommand(_state,"QUIT ");
				Receive(_state);
				_state.Close();
			} 
			catch (Exception)
			{}

			return _state.Response;
		}

		public String Reinitialise()
		{
			SendCommand(_state,"REIN ");
			Receive(_state);
			return _state.Response;
		}

		/// <summary>
		/// Sends a retrieve request for the given file
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public String RetrieveFile(String file)
		{
			StateMaintenance _sState = SocketConnect();
			StringBuilder _sb = new StringBuilder();
			_sb.Append("RETR ");
			_sb.Append(file);
			
			SendCommand(_state, _sb);
			// As in ListFiles: control replies coded 125 or 150 are consumed, then the file's
			// contents are read from the second socket and returned.
			do
			{
				_state.ReturnCode = 0;
				Receive(_state);
			} while ((_state.ReturnCode == 125) | (_state.ReturnCode == 150));
			_sState.Command = "XYZZY";
			Receive(_sState);
			_sState.Socket.Close();
			Record(_sState.Response);
			return _sState.Response;
		}

		/// <summary>
		/// Retrieves a file from an OS/390 system. This has to be called after
		/// connecting and loggin in.
		/// </summary>
		/// <param name="remFileName"></param> The file to retrieve
		/// <returns>The file's text, which comes over the data connection of the last
		/// EnterPassiveTransferMode, as in RetrieveFile.</returns>
		public String RetrieveMainframeFile(string remFileName)
		{
			// TYPE A goes through SendCommand and its reply is read, so RETR reads its own replies.
			SendCommand(_state, "TYPE A");
			Receive(_state);

			return RetrieveFile(remFileName);
		}

		public String RemoveDirectory(String directory)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("RMD  ");
			_sb.Append(directory);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}

		public String RenameFrom(String file)
		{
			StringBuilder _sb = new StringBuilder();
			// RenameTo must follow this call.
			_rnfrFile = file;
			_sb.Append("RNFR ");
			_sb.Append(_rnfrFile);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}

		public String RenameTo(String file)
		{
			StringBuilder _sb = new StringBuilder();
			_rntoFile = file;
			_sb.Append("RNTO ");
			_sb.Append(_rntoFile);
			SendCommand(_state, _sb);
			// Reads at least once and keeps reading while the code is 350, the intermediate reply
			// RNFR leaves, so the returned text is the RNTO outcome.
			do
			{
				Receive(_state);
			} while (_state.ReturnCode == 350);
			return _state.Response;
		}

		public String IssueSiteCommand(String command)
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("SITE ");
			_sb.Append(command);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.Response;
		}

		public int GetFileSize(String file)
		{
			StringBuilder _sb = new StringBuilder();
			int _bytes = 0;
			
			_sb.Append("SIZE ");
			_sb.Append(file);
			SendCommand(_state, _sb);
			Receive(_state);
			// Only a 213 reply is parsed, taking the text after the code and space: "213 1024\r\n"
			// gives 1024, since int.Parse accepts trailing whitespace. Any other reply returns 0,
			// and a value outside Int32 makes int.Parse throw.
			if (_state.ReturnCode == 213)
			{
				_bytes = int.Parse(_state.Response.Substring(4));
			}
			if (_bytes < 0) 
				_bytes = _bytes * -1;
			return _bytes;
		}

		/// <summary>
		/// This command indicates current status information about the host.
		/// </summary>
		/// <returns></returns>
		public String HostStatus ()
		{				 
			SendCommand(_state, "STAT ");
			return ReceiveWholeReply();
		}

		public String UploadFile(String file)
		{
			// Stores the file under the same path name as the local file.
			using (Stream _fStream = File.OpenRead(file))
				UploadFile(file, _fStream);
			return _state.Response;
		}

		/// <summary>
		/// Follows the same steps as Append but with STOR: data goes out only after a 125 or 150 reply,
		/// from stream position 0, and closing the second socket ends the file; after any other
		/// reply the second socket is closed unused.
		/// </summary>
		public String UploadFile(String file, Stream stream)
		{
			StateMaintenance _sState = SocketConnect();
			StringBuilder _sb = new StringBuilder();
			byte[] _buffer = new byte[_sState.BUFFER_SIZE];
			int _read;
			_sb.Append("STOR ");
			_sb.Append(file);
			SendCommand(_state, _sb);
			Receive(_state);
			if (_state.ReturnCode == 125 || _state.ReturnCode == 150)
			{
				stream.Position = 0;
				while ((_read = stream.Read(_buffer, 0, _sState.BUFFER_SIZE)) > 0)
				{
					_sState.Socket.Send(_buffer, _read, SocketFlags.None);
				}
				// close socket to send EOF
				_sState.Socket.Close();
				Receive(_state);
			}
			else
				_sState.Socket.Close();
			return _state.Response;
		}

		public String GetHostSystemType()
		{
			SendCommand(_state, "SYST ");
			Receive(_state);
			return _state.Response;
		}

		/// <summary>
		/// Sends the stored user name and returns the server's reply code
		/// </summary>
		/// <returns></returns>
		public Int32 User()
		{
			return User(_user);
		}

		public Int32 User(String userName)
		{
			StringBuilder _sb = new StringBuilder();
			// Stored for later calls to the parameterless User().
			_user = userName;
			_sb.Append("USER ");
			_sb.Append(_user);
			SendCommand(_state, _sb);
			Receive(_state);
			return _state.ReturnCode;
		}
		#endregion
	}
}
