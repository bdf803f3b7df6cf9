using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Text;

namespace BRIMEBEX.Net.FTP
{
	public class StateMaintenance {
		#region Instance Variables

		//
		// state buffer size (4k)
		//
		private static int _bufferSize = 4096;

		//
		// socket used to maintain State (Connection)
		//
		private Socket _socket;

		//
		// Line feed character(s)
		//
		protected const string CRLF = "\r\n";

		//
		// Buffer to store response bytes in
		//
		private byte[] _buffer = new byte[_bufferSize];

		//
		// Buffer to store response string in
		// 
		private StringBuilder _response = new StringBuilder();

		//
		// function to call when receiving response
		//
		private AsyncCallback _callback;

		//
		// FTP command string to send
		//
		private string _commandString;

		//
		// response return code
		//
		private int _returncode;

		//
		// FTP command as bytes
		//
		private Byte[] _commandBytes;

		#endregion
		//
		// socket used in FTP command connection
		//

		public Socket Socket {
			get {
				return _socket;
			}
			set {
				_socket = value;
			}
		}

		//
		// retrieve data receive callback method
		//
		public AsyncCallback Callback {
			get {
				return _callback;
			}
			set {
				_callback = value;
			}
		}

		//
		// data receive buffer
		//
		public byte[] Buffer {
			get {
				return _buffer;
			}
			set {
				_buffer = value;
			}
		}

		//
		// state buffer size
		//
		public int BUFFER_SIZE {
			get {
				return _bufferSize;
			}
		}

		//
		// FTP command string
		//
		public string Command {
			get {
				return _commandString;
			}
			set {
				Regex stringPattern = new Regex("\\s{2,}");
				StringBuilder fixedString = new StringBuilder();

				string tempCommand = stringPattern.Replace(value.ToString(), " ");

				stringPattern = new Regex("\\s{1,}$");
				fixedString.Append(stringPattern.Replace(tempCommand, ""));
				fixedString.Append(CRLF);

				_commandString = fixedString.ToString();
				_commandBytes = System.Text.Encoding.ASCII.GetBytes(_commandString);
			}
		}

		//
		// FTP command bytes
		//
		public byte[] Bytes {
			get {
				return _commandBytes;
			}
		}

		//
		// FTP command response
		//
		public string Response {
			get {
				return _response.ToString();
			}
			set {
				_response.Append(value);
				// only a reply starts with a code; data, such as a listing, does not
				if (Regex.IsMatch(_response.ToString(), "^\\d{3}"))
					_returncode = int.Parse(_response.ToString().Substring(0, 3));
			}
		}

		//
		// FTP command response return code
		//
		public int ReturnCode {
			get {
				return _returncode;
			}
			set {
				_returncode = value;
			}
		}

		//
		// re-initialize response
		//
		public void Reset() {
			_response = new StringBuilder();
			// a read that brings no reply leaves no code of an earlier one
			_returncode = 0;
		}

		//
		// close socket
		//
		public void Close() {
			_socket.Close();
		}

		//
		// format error message
		//
		public string Error() {
			Regex stringPattern = new Regex("\\r\\n");
			StringBuilder localBuffer = new StringBuilder();

			localBuffer.Append("FTP ");
			localBuffer.Append(stringPattern.Replace(_commandString, ""));
			localBuffer.Append(" command failed");

			return localBuffer.ToString();
		}
	}

   


}
