using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the special "CONNECT" command.</summary>
	internal class ConnectFtpCommand : FtpCommand {

		#region Class Variables

		/// <summary>The local address to bind to.</summary>
		private IPEndPoint	m_localAddress		= null;

		/// <summary>The FTP server name.</summary>
		private string		m_hostName			= string.Empty;

		/// <summary>The FTP server TCP port number.</summary>
		private int			m_port				= 21;

		/// <summary>The FTP server address.</summary>
		private IPEndPoint	m_serverAddress		= null;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>ConnectFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="hostName">The FTP server name.</param>
		/// <param name="port">The FTP server TCP port number.</param>
		public ConnectFtpCommand(IPEndPoint localAddress, string hostName, int port) {

			// Validation
			if (hostName == null)
				throw new ArgumentNullException("hostName");
			if (hostName.Length == 0)
				throw new ArgumentException("The hostname cannot be empty.", "hostName");
			if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
				ThrowException.ThrowArgumentOutOfRangeException(
					"port", port, "The server port number must be between " +
					IPEndPoint.MinPort.ToString(CultureInfo.InvariantCulture) + " and " +
					IPEndPoint.MaxPort.ToString(CultureInfo.InvariantCulture) + " inclusively.");

			// Saving parameters
			m_localAddress	= localAddress;
			m_hostName		= hostName;
			m_port			= port;
		}

		/// <summary>Initializes a new instance of the <b>ConnectFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="hostName">The FTP server name.</param>
		public ConnectFtpCommand(IPEndPoint localAddress, string hostName) {

			// Validation
			if (hostName == null)
				throw new ArgumentNullException("hostName");
			if (hostName.Length == 0)
				throw new ArgumentException("The hostname cannot be empty.", "hostName");

			// Computing server port
			int port = 21;
			int sepPort = hostName.LastIndexOf(':');
			// The last colon is treated as the port separator; "host:2121" gives host "host" and
			// port 2121. Signs and spaces are rejected because of NumberStyles.None.
			if (sepPort > -1) {
				try {
					port = int.Parse(
						hostName.Substring(sepPort + 1),
						NumberStyles.None,
						CultureInfo.InvariantCulture
					);
					// The host name is shortened only after the port parses, so a failed parse
					// leaves the name as given.
					hostName = hostName.Substring(0, sepPort);
				} catch (Exception e) {
					ThrowException.ThrowArgumentException(
						"Invalid port value embedded in the host name.", "hostName", e
					);
				}
			}

			// Validating port
			if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
				ThrowException.ThrowArgumentOutOfRangeException(
					"port", port, "The server port number must be between " +
					IPEndPoint.MinPort.ToString(CultureInfo.InvariantCulture) + " and " +
					IPEndPoint.MaxPort.ToString(CultureInfo.InvariantCulture) + " inclusively.");

			// Saving parameters
			m_localAddress	= localAddress;
			m_hostName		= hostName;
			m_port			= port;
		}

		/// <summary>Initializes a new instance of the <b>ConnectFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="serverAddress">The FTP server address.</param>
		public ConnectFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress) {

			// Validation
			if (serverAddress == null)
				throw new ArgumentNullException("serverAddress");

			// Saving parameters
			m_localAddress		= localAddress;
			m_serverAddress		= serverAddress;
		}

		/// <summary>Initializes a new instance of the <b>ConnectFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected ConnectFtpCommand(ConnectFtpCommand template) : base(template) {

			// Copying template content
			m_localAddress		 = template.m_localAddress;
			m_hostName			 = template.m_hostName;
			m_port				 = template.m_port;
			m_serverAddress		 = template.m_serverAddress;
		}

		#endregion

		#region Properties

		/// <summary>Gets the FTP server name.</summary>
		public string HostName {
			get {
				// Once an address is set or resolved, the host name is reported as that IP in text
				// form.
				if (m_serverAddress == null || m_serverAddress.Address == null) {
					if (m_hostName == null) m_hostName = string.Empty;
					return m_hostName;
				} else
					return m_serverAddress.Address.ToString();
			}
		}

		/// <summary>Gets the local endpoint on which to bind.
		/// <b>null</b> indicates that any local available IP address/port can be used.</summary>
		public IPEndPoint LocalAddress {
			get {
				return m_localAddress;
			}
		}

		/// <summary>Gets the FTP server TCP port number.</summary>
		public int Port {
			get {
				if (m_serverAddress == null)
					return m_port;
				else
					return m_serverAddress.Port;
			}
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new ConnectFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>The command string that will be transmitted to
		/// the FTP server for this command.</returns>
		public override string ToString() {
			// This command has no wire text; the connection is made through BeginExecute, not by
			// sending a line.
			return string.Empty;
		}

		/// <summary>Starts the FTP command execution.</summary>
		/// <param name="commandChannel">The FTP command channel to use for the command execution.</param>
		/// <param name="callback">The method to call when the command is completed.</param>
		/// <param name="state">A user defined object containing state information.</param>
		/// <returns>An IAsyncResult that represents the FTP command being executed.</returns>
		/// <exception cref="ArgumentNullException">The <b>commandChannel</b> parameter is null.</exception>
		/// <exception cref="InvalidOperationException">An operation is already in progress on the provided command channel.</exception>
		public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state) {

			// Validation
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			// Attaching command to channel
			Attach(commandChannel, callback, state);

			try {
				// Resolving name
				IPEndPoint remoteAddress = GetRemoteAddress();

				// Connecting to remote host
				IAsyncResult result = AsyncResult;
				// The async result is captured before the connect starts, because ConnectCompleted
				// may run and change state before this method returns.
				commandChannel.BeginConnect(
					m_localAddress,
					remoteAddress,
					new AsyncCallback(ConnectCompleted), null
				);

				return result;
			} catch {
				// If resolving or starting the connect throws, the command is detached so the
				// channel is left free.
				Detach();
				throw;
			}
		}

		/// <summary>Waits for the FTP command execution to complete,
		/// and returns the FTP command reply to the command.</summary>
		/// <param name="asyncResult">The <see cref="IAsyncResult"/> returned by <see cref="BeginExecute"/> method call, representing the FTP command being executed.</param>
		/// <returns>An object representing the FTP reply to the command.</returns>
		/// <exception cref="ArgumentNullException">The <b>asyncResult</b> parameter is null.</exception>
		/// <exception cref="ArgumentException">An invalid IAsyncResult object was provided.</exception>
		public override FtpReply EndExecute(IAsyncResult asyncResult) {

			// Validation
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			FtpCommandAsyncResult ar = asyncResult as FtpCommandAsyncResult;
			if (ar == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.", "asyncResult");
			// Only the result that this command issued, and that still belongs to this command, is
			// accepted.
			if (ar != this.AsyncResult || ar.Command != this)
				throw new ArgumentException("An invalid IAsyncResult object was provided.", "asyncResult");

			// Waiting handle
			try {

				// Waiting transfer to complete
				if (!WaitOne(ar.AsyncWaitHandle, base.Timeout))
					ar.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);

				// Check if aborted
				if (this.Aborted)
					throw new FtpAbortException(ar.Error);

				// Check for errors
				if (ar.Error != null) throw ar.Error;

				// Replying
				return ar.ReturnValue as FtpReply;
			} catch {
				// Any failure, timeout or abort drops the connection, so no half-open session is
				// left behind.
				CommandChannel.Disconnect();
				throw;
			} finally {
				// Detach command to channel
				base.Detach();
			}
		}

		/// <summary>Attempts to convert the current remote host address/name to a valid IP address.</summary>
		/// <returns>A valid IP address corresponding to the current remote host address/name.</returns>
		/// <exception cref="ArgumentException">Name resolution failed, or an invalid IP address was provided.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to resolve the host name.</exception>
		/// <exception cref="InternalException">An unexpected error occurred.</exception>
		protected virtual IPEndPoint GetRemoteAddress() {

			// If there is no existing address present
			if (m_serverAddress == null) {

				// Resolving remote address if required
				try {
					// If the string is an IP address, converting
					IPAddress ip = IPAddress.Parse(m_hostName);
					// A literal IP skips DNS; if parsing fails, the catch below resolves the name
					// instead.
					m_serverAddress	= new IPEndPoint(ip, m_port);
				} catch {
					// Resolving host name
					IPHostEntry entry = null;
					try {
						entry = System.Net.Dns.GetHostEntry(m_hostName);
					} catch (SocketException e) {
						throw new FtpIOException(
							"An error occurred while resolving the server hostname to a valid IP address.",
							e
						);
					} catch (Exception e) {
						throw new FtpInternalException("An unexpected error occurred while resolving the server hostname.", e);
					}

					// Checking if some addresses
					// have been resolved
					if (entry.AddressList.Length == 0)
						throw new ArgumentException("Cannot find IP address for the provided host name.");

					// Caching the first IPv4 address
					foreach (IPAddress ip in entry.AddressList) {
						// Only IPv4 is used; a host that resolves only to IPv6 addresses fails
						// with an ArgumentException.
						if (ip.AddressFamily == AddressFamily.InterNetwork) {
							m_serverAddress	= new IPEndPoint(ip, m_port);
							break;
						}
					}
					if (m_serverAddress == null)
						throw new ArgumentException("Cannot find an IPv4 address for the specified host name.");
				}
			}

			// Completing
			return m_serverAddress;
		}

		/// <summary>Sends the FTP command, without waiting for the reply.</summary>
		/// <param name="commandChannel">The FTP command channel to use for sending the command.</param>
		protected override void SendCommand(FtpCommandChannel commandChannel) {
			throw new FtpInternalException("This method should not get called for a ConnectFtpCommand.");
		}

		/// <summary>Start the dialogue with remote host, after being connected.</summary>
		/// <param name="remainingBuffer">Remaining bytes to process.</param>
		protected virtual void StartConversation(byte[] remainingBuffer) {

			// Asynchronously reading replies from server
			IAsyncResult result = CommandChannel.BeginReceiveReply(
				new AsyncCallback(ReplyReceived),
				CommandChannel.Socket
			);
			// This is stored before the timeout is registered, so the timeout callback can find
			// the pending reply.
			this.CommandReplyAsyncResult = result as FtpAsyncResult;

			// Registering timeout
			this.RegisterCommandTimeout(result.AsyncWaitHandle, result);

			try {

				// Starting reading replies
				CommandChannel.StartReadingReplies(remainingBuffer);

			} catch {
				// If reading cannot start, the pending reply receive is cancelled so it does not
				// stay registered.
				CommandChannel.CancelReceiveReply(result);
				throw;
			}
		}

		/// <summary>Handles timeout when waiting for the FTP command to complete.</summary>
		/// <param name="state">The state attached to the registration of this wait operation.</param>
		/// <param name="timedOut"><b>true</b> if the <see cref="RegisteredWaitHandle"/> timed out; otherwise, <b>false</b>.</param>
		protected override void OnCommandTimeout(object state, bool timedOut) {

			// If the operation timed-out
			if (timedOut) {

				// Verifying argument
				FtpAsyncResult ar = state as FtpAsyncResult;
				if (ar == null) throw new FtpInternalException("Invalid IAsyncResult.");
				SecureSocket socket = ar.AsyncState as SecureSocket;
				if (socket == null) throw new FtpInternalException("Invalid AsyncState object.");

				// Completing command with timeout
				ar.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);

				// Shutdown socket to force pending reading to complete
				socket.Shutdown(SocketShutdown.Both);
				// Shutting down the socket makes the blocked read finish, so the reading side sees
				// the end of the connection.
				socket.Close();
			}
		}

		/// <summary>Handles connection completion.</summary>
		/// <param name="asyncResult">An IAsyncResult that represents the operation.</param>
		private void ConnectCompleted(IAsyncResult asyncResult) {

			// Saving reference to local objects
			FtpCommandAsyncResult currentAsyncResult = this.AsyncResult;
			try {

				// Terminating operation
				CommandChannel.EndConnect(asyncResult);

				// Starting conversation
				StartConversation(null);

			} catch (FtpException e) {
				// Each failure path reports through the result captured at entry, because the
				// callback has no caller to throw to.
				OnCompleting(false);
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(e, null);
			} catch (SocketException e) {
				OnCompleting(false);
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(new FtpIOException("An I/O error occurred while connecting to remote FTP server.", e), null);
			} catch (Exception e) {
				OnCompleting(false);
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", e), null);
			}
		}

		#endregion

	}
}
