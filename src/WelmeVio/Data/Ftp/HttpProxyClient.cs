/*
 * Runs an HTTP CONNECT handshake with a proxy over a SecureSocket. BeginHandshake builds the
 * request, writes it to the trace with credential values hidden, and starts an asynchronous send.
 * SendCompleted then starts receiving, and ReceiveCompleted decodes the reply into lines. It feeds
 * those lines to an HttpReply until the reply type is known, and then collects the body up to
 * ContentLength. A ProxyProcessingState, carried as the FtpAsyncResult's UserState, holds the
 * channel, socket, receive buffer and reply across these callbacks. EndHandshake waits for
 * completion, rethrows any stored error and returns the bytes that arrived after the reply.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;

using WelmeVio.Data.Ftp.Engine;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// This class implements an HTTP proxy client (see http://www.ietf.org/rfc/rfc2817.txt)
	/// </summary>
	public class HttpProxyClient: ProxyClient
	{
		/// <summary>
		/// Both stay null unless a credential constructor sets them, and BuildConnectCommand adds
		/// authorization headers only when the user name is non-empty.
		/// </summary>
		string m_userName = null;
		string m_password = null;

		/// <summary>
		/// Holds one reusable receive buffer and a text cache. Each received chunk is decoded into
		/// the cache, and ReadLine consumes complete lines from its front.
		/// </summary>
		class AsyncReceiveState
		{
			AsyncCallback m_callback;

			/// <summary>
			/// Every BeginReceive writes into this same 4096-byte array and never asks for more
			/// than its length, which is why AddBuffer rejects larger counts.
			/// </summary>
			byte[] m_buffer = new byte[4096];
			StringBuilder m_cache = new StringBuilder();

			public AsyncReceiveState(AsyncCallback callback)
			{
				if(callback == null)
				{
					throw new FtpInternalException("No callback provided for line processing.");
				}
				m_callback = callback;
			}

			public AsyncCallback AsyncCallback
			{
				get
				{
					return m_callback;
				}
			}

			public byte[] Buffer
			{
				get
				{
					return m_buffer;
				}
			}

			public void AddBuffer(int count, Encoding encoding)
			{
				if(count == 0)
				{
					throw new FtpInternalException("Cannot add empty buffer.");
				}
				if(count > m_buffer.Length)
				{
					throw new FtpInternalException("Byte count out of range.");
				}
				if(encoding == null)
				{
					encoding = Encoding.UTF8;
				}

				m_cache.Append(encoding.GetString(m_buffer, 0, count));
			}

			/// <summary>
			/// Returns the cached text that ReadLine has not consumed, encoded back to bytes, or
			/// null when nothing is left.
			/// </summary>
			public byte[] GetRemainingBuffer(Encoding encoding)
			{
				if(m_cache.Length == 0)
				{
					return null;
				}
				if(encoding == null)
				{
					encoding = Encoding.UTF8;
				}

				return encoding.GetBytes(m_cache.ToString());
			}

			/// <summary>
			/// Returns the text before the first '\r' and removes that line plus its terminator
			/// from the cache. With no '\r' yet it returns null and leaves the partial line cached
			/// until more data arrives. For example, a cache of "HTTP/1.1 200 OK\r\nX" yields
			/// "HTTP/1.1 200 OK" and leaves "X".
			/// </summary>
			public string ReadLine()
			{
				string s = m_cache.ToString();

				int pos = s.IndexOf('\r');
				if(pos == -1)
				{
					return null;
				}
				try
				{
					return s.Substring(0, pos);
				}
				finally
				{
					// The finally block runs after the substring has been taken, so removal cannot
					// affect the returned line. When '\r' is the last cached character, only the
					// '\r' is removed.
					if(s.Length > pos + 1 && s[pos + 1] == '\n')
					{
						pos++; // Include end of line as well.
					}
					m_cache.Remove(0, pos + 1);
				}
			}
		}

		/// <summary>
		/// Per-handshake state shared by SendCompleted and ReceiveCompleted. Reply stays null until
		/// the first complete line arrives.
		/// </summary>
		class ProxyProcessingState
		{
			FtpCommandChannel m_commandChannel;
			AsyncReceiveState m_asyncReceiveState = null;
			IPEndPoint m_remoteAddress = null;
			HttpReply m_reply = null;
			SecureSocket m_socket;

			public ProxyProcessingState(FtpCommandChannel commandChannel, SecureSocket socket)
			{
				if(commandChannel == null)
				{
					throw new ArgumentNullException("commandChannel");
				}
				if(socket == null)
				{
					throw new ArgumentNullException("socket");
				}

				m_commandChannel = commandChannel;
				m_socket = socket;
			}

			public AsyncReceiveState AsyncReceiveState
			{
				get
				{
					return m_asyncReceiveState;
				}
				set
				{
					m_asyncReceiveState = value;
				}
			}

			public HttpReply Reply
			{
				get
				{
					return m_reply;
				}
				set
				{
					m_reply = value;
				}
			}

			public IPEndPoint RemoteAddress
			{
				get
				{
					return m_remoteAddress;
				}
				set
				{
					m_remoteAddress = value;
				}
			}

			public SecureSocket Socket
			{
				get
				{
					return m_socket;
				}
			}

			public FtpCommandChannel CommandChannel
			{
				get
				{
					return m_commandChannel;
				}
			}
		}

		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="hostName">The name of the proxy.</param>
		public HttpProxyClient(string hostName) : this(hostName, 80)
		{
		}
		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="hostName">The hostname of the proxy.</param>
		/// <param name="userName">The username to use for authentication.</param>
		/// <param name="password">The password to use for authentication.</param>
		public HttpProxyClient(string hostName, string userName, string password) : this(hostName, 80, userName, password)
		{
		}
		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="hostName">The hostname of the proxy.</param>
		/// <param name="port">The port number of the proxy.</param>
		public HttpProxyClient(string hostName, int port) : base(hostName, port)
		{
		}
		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="hostName">The hostname of the proxy.</param>
		/// <param name="port">The port number of the proxy.</param>
		/// <param name="userName">The username to use for authentication.</param>
		/// <param name="password">The password to use for authentication.</param>
		public HttpProxyClient(string hostName, int port, string userName, string password) : base(hostName, port)
		{
			// The user name must be non-empty, while the password may be empty but not null.
			if(userName == null)
			{
				throw new ArgumentNullException("userName");
			}
			if(userName.Length == 0)
			{
				throw new ArgumentException("The userName cannot be empty.", "userName");
			}
			if(password == null)
			{
				throw new ArgumentNullException("password");
			}
			m_userName = userName;
			m_password = password;
		}

		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="address">The host-port pair of the proxy.</param>
		[CLSCompliant(false)]
		public HttpProxyClient(IPEndPoint address) : base(address)
		{
		}
		/// <summary>
		/// Initializes a new HttpProxyClient instance.
		/// </summary>
		/// <param name="address">The host-port pair of the proxy.</param>
		/// <param name="userName">The username to use for authentication.</param>
		/// <param name="password">The password to use for authentication.</param>
		[CLSCompliant(false)]
		public HttpProxyClient(IPEndPoint address, string userName, string password) : base(address)
		{
			if(userName == null)
			{
				throw new ArgumentNullException("userName");
			}
			if(userName.Length == 0)
			{
				throw new ArgumentException("The userName cannot be empty.", "userName");
			}
			if(password == null)
			{
				throw new ArgumentNullException("password");
			}
			m_userName = userName;
			m_password = password;
		}

		/// <summary>
		/// A null socket is rejected by the ProxyProcessingState constructor. The returned
		/// FtpAsyncResult carries that state as UserState, which EndHandshake requires.
		/// </summary>
		[CLSCompliant(false)]
		internal override IAsyncResult BeginHandshake(FtpCommandChannel commandChannel, SecureSocket socket, string hostName, int port, AsyncCallback callback, object state)
		{
			if(commandChannel == null)
			{
				throw new ArgumentNullException("commandChannel");
			}
			if(hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}
			if(hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			// The target host and port go into the request as given, without range checks.
			string connectCommand = this.BuildConnectCommand(hostName, port);

			// Tracing
			using(StringReader sr = new StringReader(connectCommand))
			{
				string line = null;

				while((line = sr.ReadLine()) != null)
				{
					// Authorization lines are traced only up to and including the colon. For
					// example, "Proxy-Authorization: Basic abc" appears as ">>
					// Proxy-Authorization: *****".
					if(line.StartsWith("Authorization:") || line.StartsWith("Proxy-Authorization:"))
					{
						commandChannel.Engine.Tracing.WriteLine(">> {0} *****", line.Substring(0, line.IndexOf(':') + 1));
					}
					else
					{
						commandChannel.Engine.Tracing.WriteLine(">> {0}", line);
					}
				}
			}

			byte[] buffer = Encoding.UTF8.GetBytes(connectCommand);
			ProxyProcessingState proxyState = new ProxyProcessingState(commandChannel, socket);
			FtpAsyncResult ar = new FtpAsyncResult(proxyState, callback, state);

			try
			{
				socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(SendCompleted), ar);
			}
			catch(Exception ex)
			{
				// If BeginSend throws synchronously, the result is disposed and the callback never
				// runs, so the caller sees the FtpIOException directly.
				ar.Dispose();
				throw new FtpIOException("An error occurred while communicating with the proxy server.", ex);
			}

			return ar;
		}

		/// <summary>
		/// Blocks for up to the engine's DefaultTimeout. The using block disposes the result on
		/// every path, including timeout and error. It returns the bytes received after the reply
		/// body, or null.
		/// </summary>
		[CLSCompliant(false)]
		internal override byte[] EndHandshake(IAsyncResult asyncResult)
		{
			if((asyncResult as FtpAsyncResult) == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			ProxyProcessingState state = (asyncResult as FtpAsyncResult).UserState as ProxyProcessingState;
			if(state == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			FtpAsyncResult ar = asyncResult as FtpAsyncResult;
			using(ar)
			{
				if(!ar.AsyncWaitHandle.WaitOne(state.CommandChannel.Engine.DefaultTimeout, false))
				{
					throw new FtpTimeoutException("The handshake with the HTTP proxy timed out.");
				}
				if(ar.Error != null)
				{
					throw ar.Error;
				}
				return (ar.ReturnValue as byte[]);
			}
		}

		/// <summary>
		/// For host "h" and port 21 without credentials this yields "CONNECT h:21 HTTP/1.1\r\nHost:
		/// h\r\n\r\n". The Host header carries no port.
		/// </summary>
		string BuildConnectCommand(string hostName, int port)
		{
			StringBuilder res = new StringBuilder();

			res.Append("CONNECT ");
			res.Append(hostName);
			res.Append(":");
			res.Append(port.ToString());
			res.Append(" HTTP/1.1\r\n");
			res.Append("Host: ");
			res.Append(hostName);
			res.Append("\r\n");

			if(m_userName != null && m_userName.Length > 0)
			{
				// Basic credentials are the base64 of the UTF-8 bytes of "user:password". The same
				// value is sent in both authorization headers.
				string toEncode = m_userName + ":" + m_password;
				string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));

				// Compatibility Mode
				res.Append("Authorization: Basic ");
				res.Append(encoded);
				res.Append("\r\n");

				// Proxy Authorization
				// http://bytes.com/forum/thread114.html
				res.Append("Proxy-Authorization: Basic ");
				res.Append(encoded);
				res.Append("\r\n");
			}

			// This empty line ends the header block, and a proxy only replies once it has seen it.
			res.Append("\r\n");

			return res.ToString();
		}

		/// <summary>
		/// After the request is sent, this starts the first receive into the full buffer with
		/// ReceiveCompleted as callback. Errors are passed to ar.Complete so that EndHandshake
		/// rethrows them. SocketException is wrapped as FtpIOException, FtpException passes through
		/// unchanged, and anything else becomes FtpInternalException.
		/// </summary>
		void SendCompleted(IAsyncResult asyncResult)
		{
			FtpAsyncResult ar = asyncResult.AsyncState as FtpAsyncResult;
			ProxyProcessingState state = ar.UserState as ProxyProcessingState;

			try
			{
				state.Socket.EndSend(asyncResult);

				state.AsyncReceiveState = new AsyncReceiveState(new AsyncCallback(ReceiveCompleted));
				state.Socket.BeginReceive(state.AsyncReceiveState.Buffer, 0, state.AsyncReceiveState.Buffer.Length, SocketFlags.None, state.AsyncReceiveState.AsyncCallback, ar);
			}
			catch(SocketException se)
			{
				ar.Complete(new FtpIOException("An I/O error occurred while performing the handshake with the proxy server.", se), null);
			}
			catch(FtpException ex)
			{
				ar.Complete(ex, null);
			}
			catch(Exception ex)
			{
				ar.Complete(new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy server.", ex), null);
			}
		}

		void ReceiveCompleted(IAsyncResult asyncResult)
		{
			FtpAsyncResult ar = asyncResult.AsyncState as FtpAsyncResult;
			ProxyProcessingState state = ar.UserState as ProxyProcessingState;

			try
			{
				int received = state.Socket.EndReceive(asyncResult);
				// Zero bytes means the proxy closed the connection before the reply was complete.
				if(received == 0)
				{
					throw new FtpIOException("An IO error occurred while receiving an HTTP proxy reply.");
				}

				byte[] remainingContent = null;
				// Header phase: runs while no reply line has been parsed or the reply type is
				// still unknown. The received text is split into lines and each is added to the
				// reply.
				if(state.Reply == null || state.Reply.Type == HttpReplyType.Unknown)
				{
					state.AsyncReceiveState.AddBuffer(received, null);
					string line = null;

					while((line = state.AsyncReceiveState.ReadLine()) != null)
					{
						state.CommandChannel.Engine.Tracing.WriteLine("<< " + line);
						if(state.Reply == null)
						{
							state.Reply = new HttpReply();
						}
						state.Reply.AddLine(line);
						if(state.Reply.Type != HttpReplyType.Unknown)
						{
							// To avoid possible terminating line separator issues, we get the bytes instead of the next line.
							remainingContent = state.AsyncReceiveState.GetRemainingBuffer(null);
							// Once the type is known, the cache's leftover bytes go into the reply
							// content up to ContentLength, and any excess is kept for the caller.
							// For example, with ContentLength 10 and 25 leftover bytes, 10 become
							// content and 15 are returned.
							if(remainingContent != null && remainingContent.Length > 0 && state.Reply.ContentLength > 0)
							{
								int copyCount = remainingContent.Length;
								if(copyCount > state.Reply.ContentLength)
								{
									copyCount = state.Reply.ContentLength;
								}
								state.Reply.AddContent(remainingContent, 0, copyCount);

								// Got more content?
								if(copyCount < remainingContent.Length)
								{
									byte[] res = remainingContent;
									remainingContent = new byte[res.Length - copyCount];
									Buffer.BlockCopy(res, copyCount, remainingContent, 0, remainingContent.Length);
								}
								else
								{
									remainingContent = null;
								}
							}
							// Stops line parsing so that bytes after the headers are never treated
							// as header lines.
							break;
						}
					}
				}
				else
				{
					// Body phase: raw bytes are appended to the content without decoding.
					state.Reply.AddContent(state.AsyncReceiveState.Buffer, 0, received);
				}

				int contentSize = (state.Reply == null || state.Reply.Content == null) ? 0 : state.Reply.Content.Length;
				// Receiving continues while the headers are incomplete or the body is still short
				// of ContentLength.
				if(state.Reply == null || state.Reply.Type == HttpReplyType.Unknown || contentSize < state.Reply.ContentLength)
				{
					int receiveSize = state.AsyncReceiveState.Buffer.Length;
					if(state.Reply != null && state.Reply.Type != HttpReplyType.Unknown)
					{
						// Caps the receive at the bytes still owed so nothing past the body is
						// read. For example, with ContentLength 100 and 30 bytes held, at most 70
						// are requested.
						receiveSize = Math.Min(state.Reply.ContentLength - contentSize, receiveSize);
					}

					state.Socket.BeginReceive(state.AsyncReceiveState.Buffer, 0, receiveSize, SocketFlags.None, state.AsyncReceiveState.AsyncCallback, ar);
				}
				else
				{
					// A successful reply completes with the leftover bytes, which may be null. Any
					// other reply type completes with an HttpReplyException carrying the reply.
					if(state.Reply.Type == HttpReplyType.Success)
					{
						ar.Complete(null, remainingContent);
					}
					else
					{
						ar.Complete(new HttpReplyException(state.Reply), null);
					}
				}
			}
			catch(SocketException se)
			{
				ar.Complete(new FtpIOException("An I/O error occurred while performing handshake with the proxy server.", se), null);
			}
			catch(FtpException ex)
			{
				ar.Complete(ex, null);
			}
			catch(Exception ex)
			{
				ar.Complete(new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy server.", ex), null);
			}
		}
	}
}
