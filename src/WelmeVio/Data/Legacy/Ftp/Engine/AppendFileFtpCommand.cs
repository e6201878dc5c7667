/*
 * Represents an append upload whose command text is APPE followed by the remote name. The local
 * source can be a file object, a disk path, a stream, or nothing yet, and the base upload class
 * validates and holds it. Every constructor requires a non-empty remote name, so RemoteFilename
 * always yields a usable name; it overrides the base's empty default. GetCopy goes through the
 * copy constructors up the hierarchy, so a copy keeps the same remote name and the same local
 * source object.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents an <b>APPE</b> FTP command
  /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
  /// </summary>
  internal class AppendFileFtpCommand : BaseStoreFileFtpCommand
  {
    #region Private Data Members

    //  The name of the remote file.
    private string m_remoteFilename = String.Empty;
    
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AppendFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="localFile">The local file to send.</param>
    /// <param name="remoteFilename">A name of the file on the server.</param>
    public AppendFileFtpCommand(AbstractFile localFile, string remoteFilename)
      : base(localFile)
    {
      // This check runs after the base constructor has already checked the local source, so a bad
      // source is reported before a bad remote name.
      if (remoteFilename == null)
      {
        throw new ArgumentNullException("remoteFilename");
      }

      if (remoteFilename.Length == 0)
      {
        throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
      }

      this.m_remoteFilename = remoteFilename;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppendFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="localFilename">
    /// The name of a local file which content to send to the server.
    /// </param>
    /// <param name="remoteFilename">A name of the file on the server.</param>
    public AppendFileFtpCommand(string localFilename, string remoteFilename)
      : base(localFilename)
    {
      if (remoteFilename == null)
      {
        throw new ArgumentNullException("remoteFilename");
      }

      if (remoteFilename.Length == 0)
      {
        throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
      }

      this.m_remoteFilename = remoteFilename;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppendFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="source">The stream to send.</param>
    /// <param name="remoteFilename">A name of the file on the server.</param>
    public AppendFileFtpCommand(Stream source, string remoteFilename)
      : base(source)
    {
      if (remoteFilename == null)
      {
        throw new ArgumentNullException("remoteFilename");
      }

      if (remoteFilename.Length == 0)
      {
        throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
      }

      this.m_remoteFilename = remoteFilename;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppendFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <remarks>
    /// Since a source was not specified, the client will have to specify it later using the 
    /// methods provided by <see cref="BaseStoreFileFtpCommand"/> before
    /// calling <see cref="FtpConnection.ExecuteFtpCommand"/> or 
    /// <see cref="FtpConnection.BeginExecuteFtpCommand"/>
    /// </remarks>
    /// <param name="remoteFilename">A name of the file on the server.</param>
    public AppendFileFtpCommand(string remoteFilename)
    {
      // Leaves the base without a source. Until one is provided, ProcessData in the base class
      // returns false.
      if (remoteFilename == null)
      {
        throw new ArgumentNullException("remoteFilename");
      }

      if (remoteFilename.Length == 0)
      {
        throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
      }

      this.m_remoteFilename = remoteFilename;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppendFileFtpCommand"/> class 
    /// containing the same values as the specified <see cref="AppendFileFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="AppendFileFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected AppendFileFtpCommand(AppendFileFtpCommand template)
      : base(template)
    {
      // The base copy constructor has already copied the local source reference, so both commands
      // read from the same source object.
      this.m_remoteFilename = template.m_remoteFilename;
    }

    #endregion

    #region Overriding Base Methods

    /// <summary>
    /// Replaces the base's empty value, so callers that read RemoteFilename through the base type
    /// get the APPE target.
    /// </summary>
    public override string RemoteFilename
    {
      get { return this.m_remoteFilename; }
    }
    public override BaseFtpCommand GetCopy()
    {
      return new AppendFileFtpCommand(this);
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns><b>APPE</b> followed by the remote filename.</returns>
    public override string ToString()
    {
      // The name is appended exactly as given, with no quoting; a name containing spaces goes out
      // unchanged.
      return "APPE " + this.m_remoteFilename;
    }

    #endregion
  }
}
