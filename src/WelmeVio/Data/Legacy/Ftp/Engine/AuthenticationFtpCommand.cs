using System;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents an <b>AUTH</b> FTP command
  /// (defined in "FTP Security Extensions (RFC 2228)" http://www.ietf.org/rfc/rfc2228.txt).
  /// </summary>
  internal class AuthenticationFtpCommand : FtpCommand
  {
    #region Private Data Members

    //  Security Mechanism
    private SecureProtocol m_protocol;
    private VerificationFlags m_flags;
    private string m_hostName = String.Empty;
    private string m_authentication = String.Empty;
    private Certificate m_certificate;

    #endregion
    #region Constructors

    public AuthenticationFtpCommand(string hostName, AuthenticationMethod method, VerificationFlags flags, Certificate certificate)
    {
      if (hostName == null)
      {
        throw new ArgumentNullException("hostName");
      }

      //  Check for the supported security mechanism
      switch (method)
      {
        case AuthenticationMethod.Ssl:
          this.m_authentication = "SSL";
          break;
        
        case AuthenticationMethod.Tls:
          this.m_authentication = "TLS";
          break;

        default:
          throw new ArgumentException("Invalid authentication method.", "method");
      }

      SecureProtocol protocol = ConnectSslFtpCommand.ProtocolFromMethod(method);
      
      this.m_protocol = protocol;
      this.m_hostName = hostName;
      this.m_flags = flags;
      this.m_certificate = certificate;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthenticationFtpCommand"/> class 
    /// containing the same values as the specified <see cref="AuthenticationFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="AuthenticationFtpCommand"/> from which values will 
    /// populate the new command.
    /// </param>
    protected AuthenticationFtpCommand(AuthenticationFtpCommand template)
      : base(template)
    {
      this.m_authentication = template.m_authentication;
      this.m_certificate = template.m_certificate;
      this.m_flags = template.m_flags;
      this.m_hostName = template.m_hostName;
      this.m_protocol = template.m_protocol;
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new AuthenticationFtpCommand(this);
    }

    public override string ToString()
    {
      return "AUTH " + this.m_authentication;
    }

    #endregion

    #region Overriding Methods

    protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
    {
      base.ProcessSuccessReply(commandChannel, reply);

      // Since the server told us that we can start the SSL negotiation 
      // we change the socket security options now.
      try
      {
        commandChannel.ChangeSecurityOptions(this.m_protocol, this.m_hostName, this.m_flags, this.m_certificate);
      }
      catch (Exception exception)
      {
        // Any error during this operation is the result of the SSL negotiation failing 
        // (directly causing the socket to be closed during handshake or causing the
        // certificate handler to avoid this.
        throw new FtpSslException("Could not prepare socket for SSL connection.", exception);
      }
    }

    #endregion
  }
}
