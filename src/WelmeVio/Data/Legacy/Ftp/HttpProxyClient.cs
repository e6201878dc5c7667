using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

using WelmeVio.Data.Legacy.Ftp.Engine;
using WelmeVio.Data.Utils.Security.Ssl;
using FtpAsyncResult = WelmeVio.Data.Ftp.Engine.FtpAsyncResult;

namespace WelmeVio.Data.Legacy.Ftp
{
    /// <summary>
    /// Represents a standard HTTP/1.1 proxy server client.
    /// </summary>
    public class HttpProxyClient: ProxyClient
    {
        #region [Constructors]

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpProxyClient"/> class
        /// using the specified host name for the HTTP server.
        /// </summary>
        /// <param name="hostName">The host name of the HTTP server.</param>
        public HttpProxyClient(string hostName): this(hostName, 80)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpProxyClient"/> class
		/// using the specified host name and login credentials for the HTTP server.
		/// </summary>
		/// <param name="hostName">The host name for the HTTP server.</param>
		/// <param name="userName">The username to login with.</param>
		/// <param name="password">The password to login with.</param>
		public HttpProxyClient(string hostName, string userName, string password): this(hostName, 80, userName, password)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpProxyClient"/> class
		/// using the specified host name and port for the HTTP server.
		/// </summary>
		/// <param name="hostName">The host name of the HTTP server.</param>
		/// <param name="port">The port for the HTTP server.</param>
		public HttpProxyClient(string hostName, int port): base(hostName, port)
        {
			// Nothing more to do here.
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpProxyClient"/> class
		/// using the specified host name, port and login credentials for the HTTP server.
		/// </summary>
		/// <param name="hostName">The host name of the HTTP server.</param>
		/// <param name="port">The port for the HTTP server.</param>
		/// <param name="userName">The username to login with.</param>
		/// <param name="password">The password to login with.</param>
		public HttpProxyClient(string hostName, int port, string userName, string password): base(hostName, port)
		{
			// An empty password is accepted; only the user name must be non-empty, since it
			// decides whether credentials are sent at all.
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}

			if (userName.Length == 0)
			{
				throw new ArgumentException("The userName cannot be empty.", "userName");
			}

			if (password == null)
			{
				throw new ArgumentNullException("password");
			}

			m_userName = userName;
			m_password = password;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:HttpProxyClient"/> class
		/// using the specified IP endpoint for the HTTP server.
		/// </summary>
		/// <param name="address">The IP endpoint of the HTTP server.</param>
		public HttpProxyClient(IPEndPoint address): base(address)
        {
			// Nothing more to do here.
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:HttpProxyClient"/> class
		/// using the specified IP endpoint and login credentials for the HTTP server.
		/// </summary>
		/// <param name="address">The IP endpoint of the HTTP server.</param>
		/// <param name="userName">The username to login with.</param>
		/// <param name="password">The password to login with.</param>
		public HttpProxyClient(IPEndPoint address, string userName, string password): base(address)
        {
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}

			if (userName.Length == 0)
			{
				throw new ArgumentException("The userName cannot be empty.", "userName");
			}

			if (password == null)
			{
				throw new ArgumentNullException("password");
			}

			m_userName = userName;
			m_password = password;
        }

        #endregion

		#region [Instance Methods]

		/// <summary>
		/// Carries what the send and receive callbacks need between the steps of one handshake; it
		/// travels as the FtpAsyncResult's user state.
		/// </summary>
		private class ProxyProcessingState
		{
			private SecureSocket m_socket;
			private FtpCommandChannel m_commandChannel;
			private AsyncReceiveState m_asyncReceiveState;
			private IPEndPoint m_remoteAddress;
			private HttpReply m_reply;

			public ProxyProcessingState(FtpCommandChannel commandChannel, SecureSocket socket)
			{
				if (commandChannel == null)
				{
					throw new ArgumentNullException("commandChannel");
				}

				if (socket == null)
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
					return (m_asyncReceiveState);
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
					return (m_reply);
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
					return (m_remoteAddress);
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
					return (m_socket);
				}
			}
			public FtpCommandChannel CommandChannel
			{
				get
				{
					return (m_commandChannel);
				}
			}
		}

		/// <summary>
		/// Holds the receive buffer plus the decoded text not yet consumed as lines. Text left
		/// after the reply headers stays here and is later handed back as bytes.
		/// </summary>
		private class AsyncReceiveState
		{
			private AsyncCallback m_callback;
			private byte[] m_buffer = new byte[4 * 1024];
			private StringBuilder m_cache = new StringBuilder();

			public AsyncReceiveState(AsyncCallback callback)
			{
				if (callback == null)
				{
					throw new FtpInternalException("No callback provided for line processing.");
				}

				m_callback = callback;
			}

			public AsyncCallback AsyncCallback
			{
				get
				{
					return (m_callback);
				}
			}
			public byte[] Buffer
			{
				get
				{
					return (m_buffer);
				}
			}

			/// <summary>
			/// A zero count is rejected; ReceiveCompleted treats a zero-byte receive as a closed
			/// connection before it gets here.
			/// </summary>
			public void AddBuffer(int count, Encoding encoding)
			{
				if (count == 0)
				{
					throw new FtpInternalException("Cannot add empty buffer.");
				}

				if (count > m_buffer.Length)
				{
					throw new FtpInternalException("Byte count out of range.");
				}

				if (encoding == null)
				{
					encoding = Encoding.UTF8;
				}

				m_cache.Append(encoding.GetString(m_buffer, 0, count));
			}

			/// <summary>
			/// Re-encodes the text still cached after the last header line; returns null when
			/// nothing is left.
			/// </summary>
			public byte[] GetRemainingBuffer(Encoding encoding)
			{
				if (m_cache.Length == 0)
				{
					return null;
				}

				if (encoding == null)
				{
					encoding = Encoding.UTF8;
				}

				return (encoding.GetBytes(m_cache.ToString()));
			}

			/// <summary>
			/// Returns null until a '\r' is cached, leaving a partial line in place. Example: with
			/// "HTTP/1.1 200 OK\r\nVia" cached it returns "HTTP/1.1 200 OK" and keeps "Via".
			/// </summary>
			public string ReadLine()
			{
				string cacheString = m_cache.ToString();
				int position = cacheString.IndexOf('\r');

				if (position == -1)
				{
					return null;
				}

				try
				{
					return (cacheString.Substring(0, position));
				}
				finally
				{
					// The finally block removes the returned line and its terminator, taking a
					// '\n' only if it directly follows the '\r'.
					if ((cacheString.Length > position + 1) && cacheString[position + 1] == '\n')
					{
						position++;
					}

					m_cache.Remove(0, position + 1);
				}
			}
		}

		/// <summary>
		/// Sends the CONNECT request and returns at once; SendCompleted and ReceiveCompleted read
		/// the reply, and EndHandshake collects the outcome.
		/// </summary>
		internal override IAsyncResult BeginHandshake(FtpCommandChannel commandChannel, SecureSocket socket,
			string hostName, int port, AsyncCallback callback, object state)
		{
			if (commandChannel == null)
			{
				throw new ArgumentNullException("commandChannel");
			}

			if (hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}

			if (hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			string connectCmd = this.BuildConnectCommand(hostName, port);

			using (StringReader reader = new StringReader(connectCmd))
			{
				string line = null;

				while ((line = reader.ReadLine()) != null)
				{
					// Credential headers are traced by name only, as ">> Proxy-Authorization:
					// *****", so the encoded password never reaches the trace log.
					if (line.StartsWith("Authorization:") || line.StartsWith("Proxy-Authorization:"))
					{
						commandChannel.Engine.Tracing.WriteLine(">> {0} *****", line.Substring(0, line.IndexOf(':') + 1));
					}
					else
					{
						commandChannel.Engine.Tracing.WriteLine(">> {0}", line);
					}
				}
			}

			byte[] commandBytes = Encoding.UTF8.GetBytes(connectCmd);
			
			ProxyProcessingState proxyState = new ProxyProcessingState(commandChannel, socket);
			FtpAsyncResult asyncResult = new FtpAsyncResult(proxyState, callback, state);

			try
			{
				socket.BeginSend(commandBytes, 0, commandBytes.Length,
					SocketFlags.None, new AsyncCallback(this.SendCompleted), asyncResult);

				return (asyncResult);
			}
			catch (Exception except)
			{
				// We don't need to save the exception that will occure in the worker thread.
				asyncResult.Dispose();
				// If BeginSend throws, no callback will run, so the result is disposed here and
				// the error goes straight to the caller.
				throw new FtpIOException("An error occurred while communicating with the proxy server.", except);
			}
		}

		internal override byte[] EndHandshake(IAsyncResult asyncResult)
		{
			FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;

			if (ftpAsyncResult == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			ProxyProcessingState proxyState = ftpAsyncResult.UserState as ProxyProcessingState;

			if (proxyState == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			using (ftpAsyncResult)
			{
				// Waits at most the engine's DefaultTimeout; the using block disposes the result
				// on every exit, including a timeout.
				if (!ftpAsyncResult.AsyncWaitHandle.WaitOne(proxyState.CommandChannel.Engine.DefaultTimeout, false))
				{
					throw new FtpTimeoutException("The handshake with the HTTP proxy timed out.");
				}

				// Don't check if the object was disposed here
				// because we need to wait until the End... method
				// is called. Otherwise, we might end up with a
				// deadlock. As an existing asynchronous operation
				// is terminated asynchronously, we can't chek for
				// a disposed object.
				//
				// If an unhandled exception occured, it will be rethrown
				// on the calling thread.
				if (ftpAsyncResult.Error != null)
				{
					throw ftpAsyncResult.Error;
				}

				// Holds the bytes received beyond the reply and its content, or null; they belong
				// to the tunnelled connection.
				return (ftpAsyncResult.ReturnValue as byte[]);
			}
		}

		/// <summary>
		/// Example for host "files" and port 21 without credentials: "CONNECT files:21
		/// HTTP/1.1\r\nHost: files\r\n\r\n". The final empty line ends the request headers.
		/// </summary>
		private string BuildConnectCommand(string hostName, int port)
		{
			StringBuilder commandBuilder = new StringBuilder();

			commandBuilder.Append("CONNECT ");
			commandBuilder.Append(hostName);
			commandBuilder.Append(":");
			commandBuilder.Append(port.ToString());
			commandBuilder.Append(" HTTP/1.1\r\n");

			commandBuilder.Append("Host: ");
			commandBuilder.Append(hostName);
			commandBuilder.Append("\r\n");

			if ((m_userName != null) && (m_userName.Length > 0))
			{
				// Basic credentials are the Base64 of UTF-8 "user:password"; user "a" with
				// password "b" gives "YTpi". The same value is sent under both header names.
				string clearCredentials = String.Concat(m_userName, ":", m_password);
				string basicCredentials = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(clearCredentials));

				commandBuilder.Append("Authorization: Basic ");
				commandBuilder.Append(basicCredentials);
				commandBuilder.Append("\r\n");

				commandBuilder.Append("Proxy-Authorization: Basic ");
				commandBuilder.Append(basicCredentials);
				commandBuilder.Append("\r\n");
			}

			commandBuilder.Append("\r\n");

			return (commandBuilder.ToString());
		}

		/// <summary>
		/// Runs on a socket callback thread, so failures are stored in the result rather than
		/// thrown, and EndHandshake rethrows them.
		/// </summary>
		private void SendCompleted(IAsyncResult asyncResult)
		{
			FtpAsyncResult ftpAsyncResult = asyncResult.AsyncState as FtpAsyncResult;
			ProxyProcessingState proxyState = ftpAsyncResult.UserState as ProxyProcessingState;

			try
			{
				proxyState.Socket.EndSend(asyncResult);
				proxyState.AsyncReceiveState = new AsyncReceiveState(new AsyncCallback(this.ReceiveCompleted));

				proxyState.Socket.BeginReceive(proxyState.AsyncReceiveState.Buffer, 0,
					proxyState.AsyncReceiveState.Buffer.Length, SocketFlags.None,
					proxyState.AsyncReceiveState.AsyncCallback, ftpAsyncResult);
		
			}
			catch (SocketException except)
			{
				ftpAsyncResult.Complete(new FtpIOException("An I/O error occurred while performing the handshake with the proxy server.", except), null);
			}
			catch (FtpException except)
			{
				ftpAsyncResult.Complete(except, null);
			}
			catch (Exception except)
			{
				ftpAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy server.", except), null);
			}
		}

		private void ReceiveCompleted(IAsyncResult asyncResult)
		{
			FtpAsyncResult ftpAsyncResult = asyncResult.AsyncState as FtpAsyncResult;
			ProxyProcessingState proxyState = ftpAsyncResult.UserState as ProxyProcessingState;

			try
			{
				int receiveCount = proxyState.Socket.EndReceive(asyncResult);

				// Zero bytes means the proxy closed the connection before the reply was complete.
				if (receiveCount == 0)
				{
					throw new FtpIOException("An IO error occurred while receiving an HTTP proxy reply.");
				}

				byte[] contentBuffer = null;

				// Until the reply type is known, incoming bytes are parsed as header lines; after
				// that they are raw content.
				if ((proxyState.Reply == null) || (proxyState.Reply.Type == HttpReplyType.Undefined))
				{
					proxyState.AsyncReceiveState.AddBuffer(receiveCount, null);

					string line = null;

					while ((line = proxyState.AsyncReceiveState.ReadLine()) != null)
					{
						proxyState.CommandChannel.Engine.Tracing.WriteLine("<< " + line);

						if (proxyState.Reply == null)
						{
							proxyState.Reply = new HttpReply();
						}

						proxyState.Reply.AddLine(line);

						if (proxyState.Reply.Type != HttpReplyType.Undefined)
						{
							// Whatever followed the header lines is split: the first ContentLength
							// bytes go to the reply body, and the rest is kept for the caller.
							// Example: ContentLength 10 with 25 leftover bytes leaves 15 in
							// contentBuffer.
							contentBuffer = proxyState.AsyncReceiveState.GetRemainingBuffer(null);

							if ((contentBuffer != null) && (contentBuffer.Length > 0) && (proxyState.Reply.ContentLength > 0))
							{
								int srcBytesToCopy = contentBuffer.Length;

								// We might have received more than what caller neededs.
								if (srcBytesToCopy > proxyState.Reply.ContentLength)
								{
									srcBytesToCopy = proxyState.Reply.ContentLength;
								}

								proxyState.Reply.AddContent(contentBuffer, 0, srcBytesToCopy);

								if (srcBytesToCopy < contentBuffer.Length)
								{
									byte[] tempBuffer = contentBuffer;
									contentBuffer = new byte[tempBuffer.Length - srcBytesToCopy];
									Buffer.BlockCopy(tempBuffer, srcBytesToCopy, contentBuffer, 0, contentBuffer.Length);
								}
								else
								{
									contentBuffer = null;
								}
							}

							// Line parsing stops once the reply is known, so later text is not
							// taken for headers.
							break;
						}
					}
				}
				else
				{
					// The previous receive was capped at the missing content, so the whole chunk
					// belongs to the body.
					proxyState.Reply.AddContent(proxyState.AsyncReceiveState.Buffer, 0, receiveCount);
				}

				int currentContentLength = (proxyState.Reply == null) || (proxyState.Reply.Content == null)
					? 0 : proxyState.Reply.Content.Length;

				if ((proxyState.Reply == null) || (proxyState.Reply.Type == HttpReplyType.Undefined)
					|| (currentContentLength < proxyState.Reply.ContentLength))
				{
					int bufferLength = proxyState.AsyncReceiveState.Buffer.Length;
					
					if ((proxyState.Reply != null) && (proxyState.Reply.Type != HttpReplyType.Undefined))
					{
						// Reads no further than the end of the body. Example: ContentLength 6000
						// with 1500 held asks for min(4096, 4500) = 4096 bytes.
						bufferLength = Math.Min(bufferLength, proxyState.Reply.ContentLength - currentContentLength);
					}

					proxyState.Socket.BeginReceive(proxyState.AsyncReceiveState.Buffer, 0,
						bufferLength, SocketFlags.None,
						proxyState.AsyncReceiveState.AsyncCallback, ftpAsyncResult);
				}
				else
				{
					// Only a success reply completes without error and passes on the leftover
					// bytes; any other reply fails the handshake with the reply attached.
					if (proxyState.Reply.Type == HttpReplyType.Success)
					{
						ftpAsyncResult.Complete(null, contentBuffer);
					}
					else
					{
						ftpAsyncResult.Complete(new HttpReplyException(proxyState.Reply), null);
					}
				}
			}
			catch (SocketException except)
			{
				// SocketExceptions become FtpIOException, FtpExceptions pass through unchanged,
				// and anything else becomes FtpInternalException.
				ftpAsyncResult.Complete(new FtpIOException("An I/O error occurred while performing handshake with the proxy server.", except), null);
			}
			catch (FtpException except)
			{
				ftpAsyncResult.Complete(except, null);
			}
			catch (Exception except)
			{
				ftpAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy server.", except), null);
			}
		}

		#endregion
	
		#region [Instance Data Members]

		private string m_userName = null;
		private string m_password = null;

		#endregion
	}
}
