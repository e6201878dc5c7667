/*
 * Carries the local and remote names of a file transfer to event handlers. The constructor is
 * internal, so only this assembly creates instances, and both names are fixed once set.
 */
using System;

namespace WelmeVio.Data.Legacy.Ftp
{
  /// <summary>
  /// Contains the local and remote filenames of a file being transferred.
  /// </summary>
  public class TransferringFileEventArgs : EventArgs
  {
    #region Private Data Member

    //  The local filename
    private string m_localFilename = String.Empty;
    //  The remote filename
    private string m_remoteFilename = String.Empty;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferringFileEventArgs"/> class.
    /// </summary>
    /// <param name="localFilename">The name of the local file.</param>
    /// <param name="remoteFilename">The name of the remote file.</param>
    internal TransferringFileEventArgs(string localFilename, string remoteFilename)
    {
      // Both names must be non-null, but empty strings are accepted, for example the empty
      // RemoteFilename an upload reports when it has no explicit target.
      if (localFilename == null)
      {
        throw new ArgumentNullException("localFilename");
      }

      if (remoteFilename == null)
      {
        throw new ArgumentNullException("remoteFilename");
      }

      this.m_localFilename = localFilename;
      this.m_remoteFilename = remoteFilename;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the name of the local file being transferred.
    /// </summary>
    public string LocalFilename
    {
      get { return this.m_localFilename; }
    }

    /// <summary>
    /// Gets the name of the remote file being transferred.
    /// </summary>
    public string RemoteFilename
    {
      get { return this.m_remoteFilename; }
    }

    #endregion
  }
}
