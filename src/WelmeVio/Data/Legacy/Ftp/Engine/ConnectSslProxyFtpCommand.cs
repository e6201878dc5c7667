using System;
using System.Net;
using System.Security.Authentication;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// SSL proxy connection.
	/// </summary>
	internal class ConnectSslProxyFtpCommand : ConnectSslFtpCommand
	{
		/// <summary>
		/// The proxy is kept for the whole command: it supplies the address to dial and performs
		/// the handshake once the socket is connected.
		/// </summary>
		private ProxyClient m_proxy;


		/// <summary>
		/// Creates a new <see cref="ConnectSslProxyFtpCommand"/> object by specifying
		/// the local address of the command channel to be used to connect, the host name of
		/// the remote FTP server, the port of the remote FTP server, and the proxy
		/// indicating how to join the FTP server.
		/// </summary>
		/// <param name="localAddress">The local address to use. May be null.</param>
		/// <param name="hostName">The name or IP address of the remote FTP server.</param>
		/// <param name="port">The port to reach on the remote FTP server.</param>
		/// <param name="method">Authentication method to be performed during SSL negotiation.</param>
		/// <param name="flags">Verification flags to be set for authenticated connection.</param>
		/// <param name="certificate">Certificate used for client authentication.</param>
		/// <param name="proxy">A service proxy implementing the proxy to use.</param>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="method" /> is not a valid value.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="hostName" /> is a null reference + -or -
		/// <paramref name="hostName" /> is a zero-length string -or -
		/// <paramref name="port" /> is not a valid port number.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="proxy" /> is a null reference. </exception>
		public ConnectSslProxyFtpCommand(System.Net.IPEndPoint localAddress, string hostName, int port,
			AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy)
			: base(localAddress, hostName, port, method, flags, certificate)
		{
			// Checked after the base constructor has already validated host, port and
			// authentication method, so those exceptions take precedence.
			if (proxy == null)
			{
				throw new ArgumentNullException("proxy");
			}
			m_proxy = proxy;
		}
		
		/// <summary>
		/// Creates a new <see cref="ConnectSslProxyFtpCommand"/> object by specifying
		/// the local address of the command channel to be used to connect, the host name of
		/// the remote FTP server, and the proxy indicating how to join the FTP server.
		/// The default FTP port (21) is used to reach the remote server.
		/// </summary>
		/// <param name="localAddress">The local address to use. May be null.</param>
		/// <param name="hostName">The name or IP address of the remote FTP server.</param>
		/// <param name="method">Authentication method to be performed during SSL negotiation.</param>
		/// <param name="flags">Verification flags to be set for authenticated connection.</param>
		/// <param name="certificate">Certificate used for client authentication.</param>
		/// <param name="proxy">A service proxy implementing the proxy to use.</param>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="method" /> is not a valid value.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="hostName" /> is a null reference + -or -
		/// <paramref name="hostName" /> is a zero-length string.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="proxy" /> is a null reference. </exception>
		public ConnectSslProxyFtpCommand(System.Net.IPEndPoint localAddress, string hostName, 
			AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy)
			: base(localAddress, hostName, method, flags, certificate)
		{
			if (proxy == null)
			{
				throw new ArgumentNullException("proxy");
			}
			m_proxy = proxy;
		}

		/// <summary>
		/// Creates a new <see cref="ConnectSslProxyFtpCommand"/> object by specifying
		/// the local address of the command channel to be used to connect, the remote
		/// endpoint of the FTP server, and the proxy indicating how to join the FTP server.
		/// The default FTP port (21) is used to reach the remote server.
		/// </summary>
		/// <param name="localAddress">The local address to use. May be null.</param>
		/// <param name="serverAddress">The remote address to reach on the FTP server.</param>
		/// <param name="method">Authentication method to be performed during SSL negotiation.</param>
		/// <param name="flags">Verification flags to be set for authenticated connection.</param>
		/// <param name="certificate">Certificate used for client authentication.</param>
		/// <param name="proxy">A service proxy implementing the proxy to use.</param>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="method" /> is not a valid value.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="serverAddress" /> is a null reference + -or -
		/// <paramref name="proxy" /> is a null reference.</exception>
		public ConnectSslProxyFtpCommand(System.Net.IPEndPoint localAddress, System.Net.IPEndPoint serverAddress,
			AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy)
			: base(localAddress, serverAddress, method, flags, certificate)
		{
			if (proxy == null)
			{
										  throw new ArgumentNullException("proxy");
			}
			m_proxy = proxy;
		}

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected ConnectSslProxyFtpCommand(ConnectSslProxyFtpCommand template) : base(template)
		{
			m_proxy = template.m_proxy;
		}

		
		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new ConnectSslProxyFtpCommand(this);
		}


		/// <summary>
		/// Can be overriden to change the FTP command channel's security options before it is
		/// actually used.
		/// </summary>
		/// <param name="commandChannel">The command channel to process.</param>
		protected override void ChangeSecurityOptions(FtpCommandChannel commandChannel)
		{
			// No need to authenticate before connection to be established.
			// HTTP authentication is user by HTTP requests performed once the
			// connection is established.
		}


		/// <summary>
		/// The socket connects to the proxy, not to the FTP server; the server's host name and port
		/// are passed to the proxy during the handshake instead.
		/// </summary>
		protected override System.Net.IPEndPoint GetRemoteAddress()
		{
			// The proxy address is refreshed here, immediately before connecting, so the endpoint
			// read on the next line is current.
			m_proxy.UpdateProxyAddress();
			return m_proxy.Address;
		}


		/// <summary>
		/// Starts FTP command channel connection process.
		/// </summary>
		/// <param name="remainingBuffer">Reply bytes acquired while acquiring
		/// the connection greeting (SSL-specific).</param>
		protected override void StartConversation(byte[] remainingBuffer)
		{
			// Captured before the handshake starts, so the error paths below complete the same
			// result even if the property changes meanwhile.
			FtpCommandAsyncResult asyncResult = AsyncResult;
			try
			{
				// Begin proxy handshake
				m_proxy.BeginHandshake(CommandChannel, CommandChannel.Socket, HostName, Port, new AsyncCallback(HandshakeCompleted), null);
			}
			catch (FtpException ex)
			{
				// Every failure path calls OnCompleting(false) before completing the result, so
				// derived cleanup runs ahead of any waiter being released.
				OnCompleting(false);
				if (asyncResult != null)
				{
					asyncResult.Complete(ex, null);
				}
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				OnCompleting(false);
				if (asyncResult != null)
				{
					asyncResult.Complete(new FtpIOException("An I/O error occurred while connecting to remote FTP server.", ex), null);
				}
			}
			catch (Exception ex)
			{
				OnCompleting(false);
				if (asyncResult != null)
				{
					asyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", ex), null);
				}
			}
		}


		/// <summary>
		/// Called when proxy handshake is completed.
		/// </summary>
		/// <param name="asyncResult">Async result, ain't it?</param>
		private void HandshakeCompleted(IAsyncResult asyncResult)
		{
			// Runs on the handshake callback thread; the result is captured first so errors can
			// still be reported.
			FtpCommandAsyncResult result = AsyncResult;
			try
			{
				// Complete handshake
				byte[] remainingBuffer = m_proxy.EndHandshake(asyncResult);

				// Change command channel proxy
				CommandChannel.Proxy = m_proxy;
				
				// Authenticate and start the FTP conversation
				base.ChangeSecurityOptions(CommandChannel);
				// This order is required: the channel's proxy is set, then the base security
				// options are applied, and only then does the FTP greeting begin, using the bytes
				// left over from the proxy handshake.
				base.StartConversation(remainingBuffer);
			}
			catch (FtpException ex)
			{
				OnCompleting(false);
				if (result != null)
				{
					result.Complete(ex, null);
				}
			}
			catch (Exception ex)
			{
				OnCompleting(false);
				if (result != null)
				{
					result.Complete(new FtpInternalException("An unexpected error occurred while connecting to HTTP proxy.", ex), null);
				}
			}
		}

	}
}
