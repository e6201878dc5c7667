using System;
using System.Net;
using System.Net.Sockets;

using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the special "CONNECT" command.</summary>
	internal class ConnectProxyFtpCommand : ConnectFtpCommand {

		#region Class Variables

		/// <summary>The proxy client to use.</summary>
		private ProxyClient		m_proxy		= null;

		# endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>ConnectProxyFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="hostName">The FTP server name.</param>
		/// <param name="port">The FTP server TCP port number.</param>
		/// <param name="proxy">A <see cref="ProxyClient"/> instance representing
		/// the proxy to use to send the connect command.</param>
		public ConnectProxyFtpCommand(IPEndPoint localAddress, string hostName, int port, ProxyClient proxy) : base(localAddress, hostName, port) {

			// Validating
			if (proxy == null)
				throw new ArgumentNullException("proxy");

			// Saving parameters
			m_proxy = proxy;
		}

		/// <summary>Initializes a new instance of the <b>ConnectProxyFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="hostName">The FTP server name.</param>
		/// <param name="proxy">A <see cref="ProxyClient"/> instance representing
		/// the proxy to use to send the connect command.</param>
		public ConnectProxyFtpCommand(IPEndPoint localAddress, string hostName, ProxyClient proxy) : base(localAddress, hostName) {

			// Validation
			if (proxy == null)
				throw new ArgumentNullException("proxy");

			// Saving parameters
			m_proxy = proxy;
		}

		/// <summary>Initializes a new instance of the <b>ConnectProxyFtpCommand</b> class.</summary>
		/// <param name="localAddress">The local endpoint on which to bind.
		/// Specify a null reference to use any local available IP address/port.</param>
		/// <param name="serverAddress">The FTP server address.</param>
		/// <param name="proxy">A <see cref="ProxyClient"/> instance representing
		/// the proxy to use to send the connect command.</param>
		public ConnectProxyFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress, ProxyClient proxy) : base(localAddress, serverAddress) {

			// Validation
			if (proxy == null)
				throw new ArgumentNullException("proxy");

			// Saving parameters
			m_proxy = proxy;
		}

		#endregion

		#region Constructors

		/// <summary>Initializes a new instance of the <b>ConnectProxyFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected ConnectProxyFtpCommand(ConnectProxyFtpCommand template) : base(template) {

			// Copying template content
			m_proxy		= template.m_proxy;
		}

		#endregion

		#region Methods

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new ConnectProxyFtpCommand(this);
		}

		/// <summary>Attempts to convert the current remote host address/name to a valid IP address.</summary>
		/// <returns>A valid IP address corresponding to the current remote host address/name.</returns>
		/// <exception cref="ArgumentException">Name resolution failed, or an invalid IP address was provided.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to resolve the host name.</exception>
		/// <exception cref="InternalException">An unexpected error occurred.</exception>
		protected override IPEndPoint GetRemoteAddress() {
			// The socket connects to the proxy's address; the real server's name and port go to
			// the proxy during the handshake.
			m_proxy.UpdateProxyAddress();
			return m_proxy.Address;
		}

		/// <summary>Start the dialogue with remote host, after being connected.</summary>
		/// <param name="remainingBuffer">Remaining bytes to process.</param>
		protected override void StartConversation(byte[] remainingBuffer) {

			// Saving reference to local objects
			FtpCommandAsyncResult currentAsyncResult = this.AsyncResult;
			// This replaces the direct reply reading: the proxy handshake must finish before any
			// FTP reply is read.
			try {

				// Starting proxy handshake
				m_proxy.BeginHandshake(
					CommandChannel,
					CommandChannel.Socket,
					HostName,
					Port,
					new AsyncCallback(HandshakeCompleted),
					null
				);

			} catch (FtpException e) {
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

		/// <summary>Handles proxy handshake completion.</summary>
		/// <param name="asyncResult">An IAsyncResult that represents the operation.</param>
		private void HandshakeCompleted(IAsyncResult asyncResult) {

			// Saving reference to local objects
			FtpCommandAsyncResult currentAsyncResult = this.AsyncResult;
			try {

				// Gets remaining bytes if any is available
				byte[] remainingBuffer = m_proxy.EndHandshake(asyncResult);

				// Saving reference to proxy in command channel
				CommandChannel.Proxy = m_proxy;

				// Performing the basic FTP command
				base.StartConversation(remainingBuffer);

			} catch (FtpException e) {
				OnCompleting(false);
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(e, null);
			} catch (Exception e) {
				OnCompleting(false);
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", e), null);
			}
		}

		#endregion

	}
}
