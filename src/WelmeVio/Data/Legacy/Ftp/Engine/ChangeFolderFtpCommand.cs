/*
 * Builds the CWD command text for a target folder and carries an extra Link flag alongside it.
 * Both values are fixed at construction, and GetCopy copies them through the protected copy
 * constructor. The flag never appears in the command text.
 */
using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a <b>CWD</b> FTP command
  /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
  /// </summary>
  internal class ChangeFolderFtpCommand : FtpCommand
  {
    #region Private Data Members

    //  Folder to change to.
    private string m_folder = String.Empty;
    /// <summary>
    /// Stored, copied and exposed through Link, but ToString ignores it.
    /// </summary>
    private bool m_link;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeFolderFtpCommand"/> class using 
    /// the given values.
    /// </summary>
    /// <param name="folder">A string value containing the folder to change to.</param>
    public ChangeFolderFtpCommand(string folder)
    {
      // Only null is rejected. An empty folder is accepted and yields "CWD" followed by a single
      // space.
      if (folder == null)
      {
        throw new ArgumentNullException("folder");
      }

      this.m_folder = folder;
    }

    public ChangeFolderFtpCommand(string folder, bool link)
      : this(folder)
    {
      m_link = link;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeFolderFtpCommand"/> class 
    /// containing the same values as the specified 
    /// <see cref="ChangeFolderFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="ChangeFolderFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected ChangeFolderFtpCommand(ChangeFolderFtpCommand template)
      : base(template)
    {
      this.m_folder = template.m_folder;
      this.m_link = template.m_link;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the folder we are changing to.
    /// </summary>
    public string Folder
    {
      get { return this.m_folder; }
    }

    public bool Link
    {
      get { return this.m_link; }
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new ChangeFolderFtpCommand(this);
    }

    public override string ToString()
    {
      // The folder is sent exactly as given, with no quoting or path conversion.
      return "CWD " + this.m_folder;
    }

    #endregion
  }
}
