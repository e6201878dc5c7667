using System;
using System.Net;
using WelmeVio.Data.Utils.Security.Ssl;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a connect command with Ssl support used to start an FTP session over Ssl 
  /// with a host.
  /// </summary>
  /// <remarks>
  /// Security negotiation is defined in 
  /// "FTP Security Extensions (RFC 2228)" http://www.ietf.org/rfc/rfc2228.txt.
  /// The security options are applied to the socket before connecting and the data 
  /// channel is secured as well.
  /// </remarks>
  internal class ConnectSslFtpCommand : ConnectFtpCommand
  {
    #region Private Data Members

    private SecureProtocol m_protocol;
    private VerificationFlags m_flags;
    private Certificate m_certificate;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectSslFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    /// <param name="port">A 32-bit number representing the remote port to connect to.</param>
    /// <param name="method">
    /// The authentication method to use during connection.
    /// The AuthenticationMethod has to be either <see cref="AuthenticationMethod.Ssl"/> or <see cref="AuthenticationMethod.Tls"/>.
    /// </param>
    public ConnectSslFtpCommand(IPEndPoint localAddress, string hostName, int port,
      AuthenticationMethod method, VerificationFlags flags, Certificate certificate)
      : base(localAddress, hostName, port)
    {
      if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls)
      {
        throw new ArgumentException("Invalid authentication method.", "method");
      }

      this.m_protocol = ConnectSslFtpCommand.ProtocolFromMethod(method);
      this.m_flags = flags;
      this.m_certificate = certificate;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectSslFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    /// <param name="method">
    /// The authentication method to use during connection.
    /// The AuthenticationMethod has to be either <see cref="AuthenticationMethod.Ssl"/> or <see cref="AuthenticationMethod.Tls"/>.
    /// </param>
    public ConnectSslFtpCommand(IPEndPoint localAddress, string hostName,
      AuthenticationMethod method, VerificationFlags flags, Certificate certificate)
      : base(localAddress, hostName)
    {
      if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls)
      {
        throw new ArgumentException("Invalid authentication method.", "method");
      }

      this.m_protocol = ConnectSslFtpCommand.ProtocolFromMethod(method);
      this.m_flags = flags;
      this.m_certificate = certificate;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectSslFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="serverAddress">
    /// An <see cref="IPEndPoint"/> object representing the remote server to connect to.
    /// </param>
    /// <param name="method">
    /// The authentication method to use during connection.
    /// The AuthenticationMethod has to be either <see cref="AuthenticationMethod.Ssl"/> or <see cref="AuthenticationMethod.Tls"/>.
    /// </param>
    public ConnectSslFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress,
      AuthenticationMethod method, VerificationFlags flags, Certificate certificate)
      : base(localAddress, serverAddress)
    {
      if (method != AuthenticationMethod.Ssl && method != AuthenticationMethod.Tls)
      {
        throw new ArgumentException("Invalid authentication method.", "method");
      }

      this.m_protocol = ConnectSslFtpCommand.ProtocolFromMethod(method);
      this.m_flags = flags;
      this.m_certificate = certificate;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectSslFtpCommand"/> class 
    /// containing the same values as the specified <see cref="ConnectSslFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="ConnectSslFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected ConnectSslFtpCommand(ConnectSslFtpCommand template)
      : base(template)
    {
      this.m_certificate = template.m_certificate;
      this.m_flags = template.m_flags;
      this.m_protocol = template.m_protocol;
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new ConnectSslFtpCommand(this);
    }

    public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
    {
      if (commandChannel == null)
        throw new ArgumentNullException("commandChannel");

      try
      {
        // Change the sockets security options before connecting to the remote host
        this.ChangeSecurityOptions(commandChannel);
      }
      catch (Exception exception)
      {
        //  Any error during this operation are related to .NET run-time attempt to evaluate the 
        //  provided certificate that was provided by application developer for authentication.
        throw new FtpSslException("Could not prepare socket for SSL connection.", exception);
      }

      // Resume the connecting process for the reset of the operation.
      return base.BeginExecute(commandChannel, callback, state);
    }

    protected virtual void ChangeSecurityOptions(FtpCommandChannel commandChannel)
    {
      // Change the socket's security options to match the ones passed to this method.
      commandChannel.ChangeSecurityOptions(this.m_protocol, this.HostName, this.m_flags, this.m_certificate);

      // Since we using explicit security we encrypt the data channel as well.
      commandChannel.EnableDataChannelSecurity(true);
    }

    #endregion

    #region Helper Methods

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

    #endregion
  }
}
