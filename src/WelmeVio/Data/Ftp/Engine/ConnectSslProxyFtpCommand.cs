/*
 * Opens an FTP control connection over SSL/TLS that runs through a proxy. GetRemoteAddress makes
 * the socket connect to the proxy's endpoint, not to the FTP server. StartConversation then starts
 * an asynchronous proxy handshake aimed at HostName and Port instead of reading the FTP greeting.
 * HandshakeCompleted attaches the proxy to the command channel, calls the base class's
 * ChangeSecurityOptions, and only then hands the handshake's leftover bytes to the base
 * StartConversation. The overridden ChangeSecurityOptions does nothing, so security options are
 * applied only from HandshakeCompleted. A failure at either stage calls OnCompleting(false) and
 * completes the pending async result with an FTP exception.
 */
using System;
using System.Net;

using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "connect using SSL/TLS" to an FTP server using proxy addresses.
	/// </summary>
	internal class ConnectSslProxyFtpCommand : ConnectSslFtpCommand
	{
		#region Fields
		/// <summary>
		/// The proxy client to use for the connection.
		/// </summary>
		private ProxyClient m_proxy;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new ConnectSslProxyFtpCommand object.
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP control connection to.</param>
		/// <param name="hostName">Host name of the remote (server) endpoint.</param>
		/// <param name="port">Port number of the remote (server) endpoint.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		/// <param name="proxy">The proxy client to use for the connection.</param>
		public ConnectSslProxyFtpCommand(IPEndPoint localAddress, string hostName, int port, AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy) : base(localAddress, hostName, port, method, flags, certificate)
		{
			// A null proxy is rejected here because GetRemoteAddress and StartConversation use
			// m_proxy without checking it.
			if (proxy == null) throw new ArgumentNullException("proxy");
			m_proxy = proxy;
		}

		/// <summary>
		/// Creates a new ConnectSslProxyFtpCommand object, using the default FTP port number (#21).
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP control connection to.</param>
		/// <param name="hostName">Host name of the remote (server) endpoint.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		/// <param name="proxy">The proxy client to use for the connection.</param>
		public ConnectSslProxyFtpCommand(IPEndPoint localAddress, string hostName, AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy) : base(localAddress, hostName, method, flags, certificate)
		{
			// Same proxy check as the constructor with an explicit port; the base constructor
			// supplies the default port.
			if (proxy == null) throw new ArgumentNullException("proxy");
			m_proxy = proxy;
		}

		/// <summary>
		/// Creates a new ConnectSslProxyFtpCommand object.
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP control connection to.</param>
		/// <param name="serverAddress">The remote server IP endpoint to which to connect.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		/// <param name="proxy">The proxy client to use for the connection.</param>
		public ConnectSslProxyFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress, AuthenticationMethod method, VerificationFlags flags, Certificate certificate, ProxyClient proxy) : base(localAddress, serverAddress, method, flags, certificate)
		{
			// Same proxy check; the server endpoint passed to the base constructor is not the
			// address the socket connects to, because GetRemoteAddress returns the proxy's
			// address.
			if (proxy == null) throw new ArgumentNullException("proxy");
			m_proxy = proxy;
		}

		/// <summary>
		/// Initializes a copy of an existing ConnectSslProxyFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected ConnectSslProxyFtpCommand(ConnectSslProxyFtpCommand template) : base(template)
		{
			// Only the reference is copied, so the copy and the template drive the same
			// ProxyClient instance.
			m_proxy = template.m_proxy;
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new ConnectSslProxyFtpCommand(this);
		}

		/// <summary>
		/// Changes the security options of the specified command channel for this command.
		/// </summary>
		/// <param name="commandChannel">The command channel whose options to change.</param>
		protected override void ChangeSecurityOptions(FtpCommandChannel commandChannel)
		{
			// this should be a no-op since the proxy handshake will do (and replace!) everything
		}

		/// <summary>
		/// Retreives an IP eproint to which to connect to.
		/// </summary>
		/// <returns>The remote IP endpoint to which to connect to.</returns>
		protected override IPEndPoint GetRemoteAddress()
		{
			// UpdateProxyAddress is called before Address is read on every connect, so each
			// attempt uses whatever address the proxy client then reports.
			m_proxy.UpdateProxyAddress();
			return m_proxy.Address;
		}

		/// <summary>
		/// Starts the FTP conversation after the connection has been acquired.
		/// </summary>
		/// <param name="remainingBuffer">Any extra FTP reply lines remaining in the server receive buffer.</param>
		protected override void StartConversation(byte[] remainingBuffer)
		{
			// The async result is read once, before the handshake starts. If it is null, a failure
			// only ends the command through OnCompleting(false) and is reported nowhere else.
			FtpCommandAsyncResult asyncResult = this.AsyncResult;

			// The handshake runs asynchronously and this method returns as soon as it starts. The
			// remainingBuffer argument is not forwarded; the bytes left after the proxy handshake
			// feed the FTP conversation in HandshakeCompleted instead.
			try
			{
				// begin proxy handshake
				m_proxy.BeginHandshake(this.CommandChannel, this.CommandChannel.Socket, this.HostName, this.Port,
					new AsyncCallback(HandshakeCompleted), null);
			}
			catch (FtpException e)
			{
				// An FtpException thrown while starting the handshake is passed to the result
				// unchanged.
				this.OnCompleting(false);
				if (asyncResult != null) asyncResult.Complete(e);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				this.OnCompleting(false);
				// A socket error is wrapped in FtpIOException, so callers see only FTP exception
				// types.
				if (asyncResult != null) asyncResult.Complete(new FtpIOException("An I/O error occurred while connecting to remote FTP server.", e));
			}
			catch (Exception e)
			{
				this.OnCompleting(false);
				// Any other failure is wrapped in FtpInternalException.
				if (asyncResult != null) asyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", e));
			}
		}

		/// <summary>
		/// Called when the HTTP handshake has completed.
		/// </summary>
		/// <param name="asyncResult">The result of the HTTP handshake.</param>
		private void HandshakeCompleted(IAsyncResult asyncResult)
		{
			// Runs as the handshake callback, so the result is read again here and not carried
			// over from StartConversation.
			FtpCommandAsyncResult result = this.AsyncResult;

			// The order matters. EndHandshake yields the bytes received after the proxy's reply.
			// The proxy is set on the channel and security options are applied before
			// base.StartConversation, so the FTP conversation runs on the configured channel with
			// those bytes.
			try
			{
				// complete HTTP handshake
				byte[] remainingBuffer = m_proxy.EndHandshake(asyncResult);

				// set proxy on command channel
				this.CommandChannel.Proxy = m_proxy;

				// change socket security options
				base.ChangeSecurityOptions(this.CommandChannel);

				// now start the real conversation
				base.StartConversation(remainingBuffer);
			}
			catch (FtpException e)
			{
				// FtpExceptions from the handshake or the conversation start are reported as they
				// are.
				this.OnCompleting(false);
				if (result != null) result.Complete(e);
			}
			catch (Exception e)
			{
				// Every other exception is wrapped and reported as a proxy-connection failure.
				this.OnCompleting(false);
				if (result != null) result.Complete(new FtpInternalException("An unexpected error occurred while connecting to HTTP proxy.", e));
			}
		}
	}
}
