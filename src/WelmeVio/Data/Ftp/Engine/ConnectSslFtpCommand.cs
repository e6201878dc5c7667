using System;
using System.Net;

using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "connect using SSL/TLS".
	/// </summary>
	internal class ConnectSslFtpCommand : ConnectFtpCommand
	{
		#region Fields
		/// <summary>
		/// The SSL/TLS protocol to use.
		/// </summary>
		private SecureProtocol m_protocol;
		/// <summary>
		/// Flags to use when validating the remote server's certificate.
		/// </summary>
		private VerificationFlags m_flags;
		/// <summary>
		/// The certificate to use on session negociation.
		/// </summary>
		private Certificate m_certificate;
		#endregion

		/// <summary>
		/// Gets the SSL/TLS protocol to use from the specified authentication method.
		/// </summary>
		/// <param name="method">The authentication method to use.</param>
		/// <returns>The SSL/TLS protocol to use.</returns>
		internal static SecureProtocol ProtocolFromMethod(AuthenticationMethod method)
		{
			switch (method)
			{
				case AuthenticationMethod.None:
					return SecureProtocol.None;
				case AuthenticationMethod.Ssl:
					return SecureProtocol.Ssl3;
				case AuthenticationMethod.Tls:
					return SecureProtocol.Tls1;
				default:
					throw new FtpInternalException("Unsupported authentication method.");
			}
		}

		#region Constructors
		/// <summary>
		/// Creates a new ConnectSslFtpCommand object.
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP data connection to.</param>
		/// <param name="hostName">Host name of the remote (server) endpoint.</param>
		/// <param name="port">Port number of the remote (server) endpoint.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		public ConnectSslFtpCommand(IPEndPoint localAddress, string hostName, int port, AuthenticationMethod method, VerificationFlags flags, Certificate certificate) : base(localAddress, hostName, port)
		{
			if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls) throw new ArgumentException("Invalid authentication method.", "method");
			m_protocol = ProtocolFromMethod(method);
			m_flags = flags;
			m_certificate = certificate;
		}

		/// <summary>
		/// Creates a new ConnectSslFtpCommand object, using the default FTP port number (#21).
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP data connection to.</param>
		/// <param name="hostName">Host name of the remote (server) endpoint.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		public ConnectSslFtpCommand(IPEndPoint localAddress, string hostName, AuthenticationMethod method, VerificationFlags flags, Certificate certificate) : base(localAddress, hostName)
		{
			if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls) throw new ArgumentException("Invalid authentication method.", "method");
			m_protocol = ProtocolFromMethod(method);
			m_flags = flags;
			m_certificate = certificate;
		}

		/// <summary>
		/// Creates a new ConnectSslFtpCommand object.
		/// </summary>
		/// <param name="localAddress">The local IP endpoint to bind the FTP data connection to.</param>
		/// <param name="serverAddress">The remote server IP endpoint to which to connect.</param>
		/// <param name="method">The authentication method to use.</param>
		/// <param name="flags">Flags to use when validating the remote server's certificate.</param>
		/// <param name="certificate">The certificate to use on session negociation.</param>
		public ConnectSslFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress, AuthenticationMethod method, VerificationFlags flags, Certificate certificate) : base(localAddress, serverAddress)
		{
			if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls) throw new ArgumentException("Invalid authentication method.", "method");
			m_protocol = ProtocolFromMethod(method);
			m_flags = flags;
			m_certificate = certificate;
		}

		/// <summary>
		/// Initializes a copy of an existing ConnectSslFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected ConnectSslFtpCommand(ConnectSslFtpCommand template) : base(template)
		{
			m_certificate = template.m_certificate;
			m_flags = template.m_flags;
			m_protocol = template.m_protocol;
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new ConnectSslFtpCommand(this);
		}

		/// <summary>
		/// Starts executing the command in asynchronous mode.
		/// </summary>
		/// <param name="commandChannel">The command channel over which to execute the command.</param>
		/// <param name="callback">The user callback to call when the command has finished executing.</param>
		/// <param name="state">The user state object that should be passed on to the callback.</param>
		/// <returns>The asynchronous result object representing the command operation.</returns>
		/// <remarks>Socket-level authentication is always handled by the FTP engine.</remarks>
		public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
		{
			if (commandChannel == null) throw new ArgumentNullException("commandChannel");

			// change socket security options before connecting
			try
			{
				ChangeSecurityOptions(commandChannel);
			}
			catch (Exception e)
			{
				throw new FtpSslException("Could not prepare socket for SSL connection.", e);
			}

			// start the connection process
			return base.BeginExecute(commandChannel, callback, state);
		}

		/// <summary>
		/// Changes the security options of the specified command channel for this command.
		/// </summary>
		/// <param name="commandChannel">The command channel whose options to change.</param>
		protected virtual void ChangeSecurityOptions(FtpCommandChannel commandChannel)
		{
			commandChannel.ChangeSecurityOptions(m_protocol, this.HostName, m_flags, m_certificate);
			commandChannel.EnableDataChannelSecurity(true);
		}
	}
}
