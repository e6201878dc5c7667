/*
 * Holds the local source of an upload and, once the data channel is open, copies that source to
 * the server. Subclasses pick the constructor that matches how the caller named the source: an
 * existing file object, a disk path wrapped in DiskFile, a readable stream wrapped in StreamFile,
 * or none. ProcessData opens the source and hands both streams to the inherited asynchronous copy.
 * CopyStreamCompleted ends that copy, reports failures through the command's async result and
 * always calls TransferEnd. Failures are translated so that callers see FtpIOException for file
 * and I/O problems and FtpInternalException for anything unexpected.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a base class for FTP commands that upload a file to the server 
  /// (e.g. STOR, APPE)
  /// </summary>
  /// <remarks>
  /// Defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt.
  /// See also "Extensions to FTP (RFC 3659)" http://www.ietf.org/rfc/rfc3659.txt
  /// </remarks>
  internal abstract class BaseStoreFileFtpCommand : FtpDataConsumerCommand
  {
    #region Public Fields

    /// <summary>
    /// Passed as the name of the StreamFile that wraps a stream source.
    /// </summary>
    public const string StreamLocalFilename = "_stream_file_";

    #endregion

    #region Private Data Members

    //  The local file we want to send.
    private AbstractFile m_localFile = null;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseStoreFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="localFile">The local file to send.</param>
    /// <exception cref="ArgumentNullException">
    /// If the given local file is null.
    /// </exception>
    /// <exception cref="FtpIOException">
    /// If the local file does not exist.
    /// </exception>
    protected BaseStoreFileFtpCommand(AbstractFile localFile)
    {
      if (localFile == null)
      {
        throw new ArgumentNullException("localFile");
      }

      // Existence is checked only at construction, so a file deleted afterwards is noticed only
      // when ProcessData opens it.
      if (!localFile.Exists)
      {
        throw new FtpIOException("The source file does not exist.");
      }

      this.m_localFile = localFile;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseStoreFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="localFilename">
    /// The name of a local file which content to send to the server.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// If the given local filename is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// If the local filename is empty.
    /// </exception>
    /// <exception cref="FtpIOException">
    /// If the local filename is not a valid disk filename or if the file does not exist.
    /// </exception>
    protected BaseStoreFileFtpCommand(string localFilename)
    {
      if (localFilename == null)
      {
        throw new ArgumentNullException("localFilename");
      }

      if (localFilename.Length == 0)
      {
        throw new ArgumentException("The localFilename cannot be empty.", "localFilename");
      }

      AbstractFile localFile = null;

      // Path problems raised by DiskFile become FtpIOException, and any other failure becomes
      // FtpInternalException.
      try
      {
        localFile = new DiskFile(localFilename);
      }
      catch (FileSystemException exception)
      {
        throw new FtpIOException("The source filename is invalid.", exception);
      }
      catch (Exception exception)
      {
        throw new FtpInternalException("An unexpected error occurred while processing the source filename.", exception);
      }

      if (!localFile.Exists)
      {
        throw new FtpIOException("The source file does not exist.");
      }

      this.m_localFile = localFile;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseStoreFileFtpCommand"/> class
    /// using the values provided.
    /// </summary>
    /// <param name="source">
    /// The Stream we want to upload to the server.
    /// This stream must be readable. Note that there is no opportunity to close the stream at the 
    /// end of the upload, the client program should do so after the command completes.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// If the given source stream is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// If the stream is not readable.
    /// </exception>
    /// <exception cref="FtpIOException">
    /// If the source is not a valid stream.
    /// </exception>
    protected BaseStoreFileFtpCommand(Stream source)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      // Only readability is checked here. Unlike the file-based constructors, a stream source gets
      // no existence test.
      if (!source.CanRead)
      {
        throw new ArgumentException("The source stream must be readable.", "source");
      }

      try
      {
        AbstractFile localFile = new StreamFile(source, StreamLocalFilename);
        this.m_localFile = localFile;
      }
      catch (FileSystemException exception)
      {
        throw new FtpIOException("The source stream is invalid.", exception);
      }
      catch (Exception exception)
      {
        throw new FtpInternalException("Unexpected error while processing source stream.", exception);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseStoreFileFtpCommand"/> class.
    /// </summary>
    /// <remarks>
    /// Since a source was not specified, the client will have to specify it later using the 
    /// methods provided before calling <see cref="FtpConnection.ExecuteFtpCommand"/> or 
    /// <see cref="FtpConnection.BeginExecuteFtpCommand"/>
    /// </remarks>
    protected BaseStoreFileFtpCommand()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseStoreFileFtpCommand"/> class 
    /// containing the same values as the specified <see cref="BaseStoreFileFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="BaseStoreFileFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected BaseStoreFileFtpCommand(BaseStoreFileFtpCommand template)
      : base(template)
    {
      // Shares the template's source object rather than opening a new one.
      this.m_localFile = template.m_localFile;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the size of the local file to upload. If it could not be determined,
    /// 0 is returned.
    /// </summary>
    /// <remarks>
    /// In the case of initializing this class with a stream as its source, the size will always
    /// be 0.
    /// </remarks>
    public virtual long LocalFileSize
    {
      get
      {
        // Returns 0 when no source was set; otherwise it returns whatever size the source object
        // reports.
        if (this.m_localFile == null)
          return 0;

        return this.m_localFile.Size;
      }
    }

    /// <summary>
    /// Gets the name of the local file being uploaded.
    /// </summary>
    /// <remarks>
    /// In the case of this client being told to upload a stream, the value of this property will be
    /// defined in LocalFilename constant defined in this class.
    /// </remarks>
    public virtual string LocalFilename
    {
      get
      {
        if (this.m_localFile == null)
          return String.Empty;

        return this.m_localFile.FullName;
      }
    }

    /// <summary>
    /// Gets the remote name of the file being uploaded if it was specified by the caller in 
    /// its request to upload a file; otherwise, an empty string.
    /// </summary>
    public virtual string RemoteFilename
    {
      // Empty by default. Subclasses that know a target name, such as the APPE command, override
      // it.
      get { return String.Empty; }
    }

    #endregion

    #region Overriding Methods

    /// <summary>
    /// Returns false without touching the data stream when no source is set. Otherwise it starts an
    /// asynchronous copy and returns true before the copy finishes, leaving the outcome to
    /// CopyStreamCompleted.
    /// </summary>
    protected override bool ProcessData(Stream dataStream)
    {
      if (this.m_localFile == null)
        return false;

      try
      {
        Stream localStream = null;

        try
        {
          long localFileSize = this.m_localFile.Size;

          // A size of -1 becomes 0, so the progress arguments never start with a negative total.
          if (localFileSize == -1)
          {
            localFileSize = 0;
          }

          ProgressionEventArgs progressionEventArgs = new ProgressionEventArgs(localFileSize);

          System.Security.Permissions.FileIOPermission permission = null;

          bool revert = false;

          //  If we are executing on a worker thread (which is assumed if thread is a thread pool one)
          //  and the local file is a DiskFile, we need to supply additional security privileges
          //  that would normally be granted if executed on the managing thread.
          if (System.Threading.Thread.CurrentThread.IsThreadPoolThread &&
            this.m_localFile is DiskFile)
          {
            // The assert covers read access to this one file path only. It is made only on
            // thread-pool threads, and only when reading a DiskFile.
            permission = new System.Security.Permissions.FileIOPermission(
              System.Security.Permissions.FileIOPermissionAccess.Read,
              this.m_localFile.FullName);

            permission.Assert();

            revert = true;
          }

          try
          {
            localStream = this.m_localFile.OpenRead();
          }
          finally
          {
            // The revert sits in finally, so the asserted permission ends as soon as OpenRead
            // returns or fails and never covers the copy itself.
            if (revert)
            {
              System.Security.CodeAccessPermission.RevertAssert();
            }
          }

          // From here on, errors in the transfer surface in CopyStreamCompleted rather than in
          // this method.
          this.BeginCopyStream(localStream, dataStream, progressionEventArgs,
            new AsyncCallback(CopyStreamCompleted), null);

          return true;
        }
        catch
        {
          // On a failed start, both streams are closed and TransferEnd is called before
          // rethrowing. The outer handlers then translate the exception.
          if (localStream != null)
            localStream.Close();

          dataStream.Close();

          this.TransferEnd();

          throw;
        }
      }
      catch (FtpException)
      {
        // FtpException is rethrown untouched so the generic handler below does not wrap it a
        // second time.
        throw;
      }
      catch (IOException exception)
      {
        throw new FtpIOException("An error occurred while sending the file to the data channel.", exception);
      }
      catch (FileSystemException exception)
      {
        throw new FtpIOException("An error occurred while opening or reading the source file.", exception);
      }
      catch (Exception exception)
      {
        throw new FtpInternalException("An unexpected error occurred while processing the data.", exception);
      }
    }

    #endregion

    #region Helper Methods

    private void CopyStreamCompleted(IAsyncResult result)
    {
      // Read once at entry, so the same result object is used throughout even if the command's
      // AsyncResult is cleared while this runs.
      FtpCommandAsyncResult asyncResult = AsyncResult;

      try
      {
        // EndCopyStream surfaces any failure of the copy. On success this method does not complete
        // the async result itself.
        this.EndCopyStream(result);
      }
      catch (FtpException exception)
      {
        if (asyncResult != null)
          asyncResult.Complete(exception, null);
      }
      catch (Exception exception)
      {
        if (asyncResult != null)
          asyncResult.Complete(new FtpInternalException("An unexpected error occurred while processing the data.", exception), null);
      }
      finally
      {
        // TransferEnd runs on both success and failure paths of the copy.
        this.TransferEnd();
      }
    }

    #endregion
  }
}
