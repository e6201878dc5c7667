using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents an <b>ACCT</b> FTP command
  /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
  /// </summary>
  internal class AccountFtpCommand : FtpCommand
  {
    #region Private Data Members

    //  Account name
    private string m_accountName = String.Empty;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountFtpCommand"/> class using its 
    /// argument value.
    /// </summary>
    /// <param name="accountName">A string value containing the name of the account.</param>
    public AccountFtpCommand(string accountName)
    {
      if (accountName == null)
      {
        throw new ArgumentNullException("accountName");
      }

      if (accountName.Length == 0)
      {
        throw new ArgumentException("The account name cannot be empty.", "accountName");
      }

      this.m_accountName = accountName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountFtpCommand"/> class.
    /// </summary>
    public AccountFtpCommand()
      : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountFtpCommand"/> class 
    /// containing the same values as the specified <see cref="AccountFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="AccountFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected AccountFtpCommand(AccountFtpCommand template)
      : base(template)
    {
      this.m_accountName = template.m_accountName;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the name of an account (used after login).
    /// </summary>
    public string AccountName
    {
      get { return this.m_accountName; }
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new AccountFtpCommand(this);
    }

    public override string ToString()
    {
      return "ACCT " + this.m_accountName;
    }

    #endregion
  }
}
