/*
 * Represents CDUP, a command with no arguments and no state of its own. Its constructors only pass
 * through to the base, and ToString returns the fixed keyword. GetCopy still builds a new instance
 * through the copy constructor so that the base class can copy whatever it holds.
 */
namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a <b>CDUP</b> FTP command
  /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
  /// </summary>
  internal class ChangeToParentFolderFtpCommand : FtpCommand
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeToParentFolderFtpCommand"/> class.
    /// </summary>
    public ChangeToParentFolderFtpCommand()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeToParentFolderFtpCommand"/> class 
    /// containing the same values as the specified 
    /// <see cref="ChangeToParentFolderFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="ChangeToParentFolderFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected ChangeToParentFolderFtpCommand(ChangeToParentFolderFtpCommand template)
      : base(template)
    {
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new ChangeToParentFolderFtpCommand(this);
    }

    public override string ToString()
    {
      // No trailing space is added because the command takes no argument.
      return "CDUP";
    }

    #endregion
  }
}
