using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Ftp
{
  /// <summary>
  /// An <see cref="AbstractFile"/> that corresponds to a file resource
  /// accessible on an FTP server.
  /// </summary>
  public class FtpFile : AbstractFile
  {
    private FtpConnection m_connection;
    private string m_parentFolder;
    private string m_fullName;
    private string m_name;
    /// <summary>
    /// Sentinel -1 means no representation was requested, so opening falls back to the connection's
    /// default. The typed OpenRead and OpenWrite overloads set it only for the length of the base
    /// call and reset it in finally. It is therefore consumed while that call runs, by DoOpenRead
    /// or OpenWriteAlways.
    /// </summary>
    private RepresentationType m_activeRepresentationType = (RepresentationType)(-1);

    /// <summary>
    /// Constructor for building an <see cref="FtpFile"/> object
    /// from a specified full name.
    /// </summary>
    /// <param name="connection">
    /// The <see cref="FtpConnection"/> object used to access the folders and
    /// files of the FTP server.
    /// </param>
    /// <param name="fullName">The full name of the file.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="fullName"/> is a null reference (Nothing in VB).
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="fullName"/> is not a valid filename.
    /// </exception>
    public FtpFile(FtpConnection connection, string fullName)
    {
      if (connection == null)
      {
        throw new ArgumentNullException("connection");
      }

      if (fullName == null)
      {
        throw new ArgumentNullException("fullName");
      }

      if (fullName.Length == 0)
      {
        throw new ArgumentException("Invalid filename.", "fullName");
      }

      m_connection = connection;
      m_name = Path.GetFileName(fullName);
      // GetFileName returns an empty string when the path ends with a separator, so a folder-like
      // name such as "a\" is rejected here.
      if (m_name.Length == 0)
      {
        throw new ArgumentException("Invalid filename.", "fullName");
      }

      // Example: "a\b.txt" and "\\a\b.txt" both become "\a\b.txt"; the full name always starts
      // with exactly one backslash.
      m_fullName = '\\' + fullName.TrimStart('\\');
      try
      {
        // Example: "\a\b.txt" gives the parent "\a". "\b.txt" gives "\", because trimming the
        // directory name and re-adding one backslash leaves a single separator.
        m_parentFolder = '\\' + Path.GetDirectoryName(m_fullName).TrimStart('\\').TrimEnd('\\');
      }
      catch (PathTooLongException ex)
      {
        ThrowException.ThrowArgumentException("The file name is invalid.", "fullName", ex);
      }
    }

    // This constructor should not be called outside this assembly.
    /// <summary>
    /// Constructor for building an <see cref="FtpFile"/> object
    /// from a specified name and a parent folder.
    /// </summary>
    /// <param name="connection">
    /// The <see cref="FtpConnection"/> object used to access the folders and
    /// files of the FTP server.
    /// </param>
    /// <param name="parentFolder">The full name of the parent folder.</param>
    /// <param name="name">The name of the file.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="parentFolder"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="name"/> is a null reference (Nothing in VB).
    /// </exception>
    internal FtpFile(FtpConnection connection, string parentFolder, string name)
    {
      if (connection == null)
      {
        throw new ArgumentNullException("connection");
      }

      if (parentFolder == null)
      {
        throw new ArgumentNullException("parentFolder");
      }

      if (name == null)
      {
        throw new ArgumentNullException("name");
      }

      m_connection = connection;
      // Example: parent "a\" and "\a" both become "\a"; an empty parent or "\" becomes "\".
      m_parentFolder = '\\' + parentFolder.TrimStart('\\').TrimEnd('\\');
      m_name = name;
      // The trim keeps the root from doubling the separator: parent "\" and name "x" give "\x".
      m_fullName = m_parentFolder.TrimEnd('\\') + '\\' + m_name;
    }

    /// <summary>
    /// Gets the full name of the hosting entity of the file system entry.
    /// </summary>
    /// <remarks>
    /// For an <see cref="FtpFile"/> item that would correspond to the '\path\name' item
    /// on an FTP server accessed with connection parameters (host=myftp, port=5521),
    /// the returned value would be <b>ftp://myftp:5521/path/name</b> - note that the
    /// part of the path set to the default value (x:21 in the example) is not displayed.
    /// </remarks>
    public override string HostedFullName
    {
      get
      {
        StringBuilder sb = new StringBuilder("ftp://");
        // Without a host name the server's numeric address is used instead.
        if (m_connection.HostName == null)
        {
          sb.Append(m_connection.ServerAddress.Address.ToString());
        }
        else
        {
          sb.Append(m_connection.HostName);
        }

        // The default FTP port 21 is left out of the URL; any other port is appended after a
        // colon.
        if (m_connection.Port != 21)
        {
          sb.Append(":");
          sb.Append(m_connection.Port.ToString());
        }

        sb.Append(this.FullName);

        return sb.ToString();
      }
    }

    /// <summary>
    /// Gets the <see cref="FtpConnection"/> used by the file to access its data.
    /// </summary>
    public FtpConnection Connection
    {
      get
      {
        return m_connection;
      }
    }

    #region InternalBaseClass Overridables

    /// <summary>
    /// This type exposes no attributes, creation date or last-access date. The Has properties
    /// report false, and the matching accessors throw FileSystemInternalException if they are
    /// reached anyway.
    /// </summary>
    protected override bool DoHasAttributes
    {
      get
      {
        return false;
      }
    }

    protected override FileAttributes DoAttributes
    {
      get
      {
        throw new FileSystemInternalException();
      }

      set
      {
        throw new FileSystemInternalException();
      }
    }

    protected override bool DoHasCreationDateTime
    {
      get
      {
        return false;
      }
    }

    protected override DateTime DoCreationDateTime
    {
      get
      {
        throw new FileSystemInternalException();
      }

      set
      {
        throw new FileSystemInternalException();
      }
    }

    protected override bool DoHasLastAccessDateTime
    {
      get
      {
        return false;
      }
    }

    protected override DateTime DoLastAccessDateTime
    {
      get
      {
        throw new FileSystemInternalException();
      }

      set
      {
        throw new FileSystemInternalException();
      }
    }

    protected override DateTime DoLastWriteDateTime
    {
      get
      {
        // A null lookup means the item is absent and reads as DateTime.MinValue. Only
        // FtpIOException propagates, wrapped; any other failure also reads as DateTime.MinValue.
        try
        {
          FtpItemInfo info = m_connection.GetItemInfo(m_parentFolder, m_name);
          if(info == null)
          {
            return DateTime.MinValue;
          }
          
          return info.DateTime;
        }
        catch (FtpIOException ex)
        {
          throw new FileSystemIOException(this, ex);
        }
#pragma warning disable ERP022
        catch
        {
          return DateTime.MinValue;
        }
#pragma warning restore ERP022
      }

      set
      {
      }
    }

    protected override bool DoExists
    {
      get
      {
        // A null lookup means the file does not exist. FtpIOException propagates wrapped as
        // FileSystemIOException; any other failure reads as not existing.
        try
        {
          return m_connection.GetItemInfo(m_parentFolder, m_name) != null;
        }
        catch (FtpIOException ex)
        {
          throw new FileSystemIOException(this, ex);
        }
#pragma warning disable ERP022
        catch
        {
          return false;
        }
#pragma warning restore ERP022
      }
    }

    protected override string DoFullName
    {
      get
      {
        return m_fullName;
      }
    }

    protected override string DoName
    {
      get
      {
        return m_name;
      }

      set
      {
        try
        {
          AsyncFtpClient ftpClient = null;
          // A file that does not exist on the server is renamed only locally; the server is
          // contacted only when the item exists.
          if (this.DoExists == true)
          {
            ftpClient = m_connection.AcquireConnection(m_parentFolder);
          }

          try
          {
            if (ftpClient != null)
            {
              ftpClient.RenameFile(m_name, value);
            }

            m_name = value;
            // Example: parent "\a" and new name "y.txt" give "\a\y.txt". For parent "\" the trim
            // yields "\y.txt" rather than a doubled separator.
            m_fullName = m_parentFolder.TrimEnd('\\') + '\\' + m_name;
          }
          finally
          {
            if (ftpClient != null)
            {
              m_connection.ReleaseConnection(ftpClient);
            }

            // This sits in finally so the parent listing is discarded even when the rename fails,
            // and a later existence or size query reads it afresh.
            m_connection.DiscardFolderInfo(m_parentFolder);
          }
        }
        catch (FtpIOException ex)
        {
          throw new FileSystemIOException("An error occurred while renaming a file.", this, ex);
        }
        catch (Exception ex)
        {
          throw new FileSystemException("An error occurred while renaming a file.", this, ex);
        }
      }
    }

    protected override long DoSize
    {
      get
      {
        try
        {
          FtpItemInfo info = m_connection.GetItemInfo(m_parentFolder, m_name);
          if (info == null)
          {
            throw new ItemDoesNotExistException("This FtpFile does not exist.", this);
          }

          return info.Size;
        }
        catch (ItemDoesNotExistException)
        {
          throw;
        }
        catch (FtpIOException ex)
        {
          throw new FileSystemIOException(this, ex);
        }
#pragma warning disable ERP022
        catch
        {
          return -1;
        }
#pragma warning restore ERP022
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        return new FtpFolder(m_connection, m_parentFolder);
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get
      {
        // A file has no root of its own; the root is taken from its parent folder.
        FtpFolder folder = new FtpFolder(m_connection, m_parentFolder);
        return folder.RootFolder;
      }
    }

    protected override IBatchUpdateable BatchUpdateable
    {
      get
      {
        return null;
      }
    }

    #endregion


    #region Public methods

    /// <summary>
    /// Opens a <see cref="Stream"/> to read the contents of the file
    /// using the specified representation type.
    /// </summary>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to read from the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    public Stream OpenRead(RepresentationType representationType)
    {
      // Only defined enum members get past this check, so the field holds either one of them or
      // the sentinel.
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      // The field must be set before the base call so the open it triggers sees the requested
      // type.
      this.m_activeRepresentationType = representationType;
      try
      {
        return this.OpenRead();
      }
      finally
      {
        // Cleared even when opening throws, so a later open without a type uses the connection
        // default again.
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to read the contents of the file
    /// using the specified representation type and allowing
    /// concurrent access to the file.
    /// </summary>
    /// <param name="share">The way the file should be shared.</param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to read from the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum or <br/>
    /// <paramref name="share"/> is not one of the values of the
    /// <see cref="FileShare"/> enumeration.
    /// </exception>
    /// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    public Stream OpenRead(FileShare share, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return base.OpenRead(share);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to read the contents of the file,
    /// triggers custom events in the process and uses the specified
    /// representation type.
    /// </summary>
    /// <param name="events">
    /// An <see cref="FileSystemEvents"/> delegate instance to
    /// which is linked the code to run before, after, or
    /// when an error occurs while opening the file.
    /// </param>
    /// <param name="userData">
    /// User data that will be passed along with the custom events.
    /// <see langword="null"/> if no user data is necessary.
    /// </param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to read from the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    [SuppressMessage("Microsoft.Design", "CA1030", Justification = "This is not a method used for calling events.")]
    public Stream OpenRead(FileSystemEvents events, object userData, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return this.OpenRead(events, userData);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to read the contents of the file,
    /// triggers custom events in the process, allows concurrent access
    /// to the file and uses the specified representation type.
    /// </summary>
    /// <param name="events">
    /// An <see cref="FileSystemEvents"/> delegate instance to
    /// which is linked the code to run before, after, or
    /// when an error occurs while opening the file.
    /// </param>
    /// <param name="userData">
    /// User data that will be passed along with the custom events.
    /// <see langword="null"/> if no user data is necessary.
    /// </param>
    /// <param name="share">
    /// The type of access rights other processes have while this
    /// item is opened.
    /// </param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to read from the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    [SuppressMessage("Microsoft.Design", "CA1030", Justification = "This is not a method used for calling events.")]
    public Stream OpenRead(FileSystemEvents events, object userData, FileShare share, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return base.OpenRead(events, userData, share);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to write the contents of the file
    /// using the specified representation type.
    /// </summary>
    /// <param name="overwrite">
    /// <see langword="true"/> to overwrite a file that already exists
    /// with the same name ; <see langword="false"/> to return an error
    /// if a file with the same name already exists.
    /// </param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to overwrite the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    public Stream OpenWrite(bool overwrite, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return this.OpenWrite(overwrite);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to write the contents of the file,
    /// while specifying how the file should be shared, using the specified
    /// representation type.
    /// </summary>
    /// <param name="overwrite">
    /// <see langword="true"/> to overwrite a file that already exists
    /// with the same name ; <see langword="false"/> to return an error
    /// if a file with the same name already exists.
    /// </param>
    /// <param name="share">The way the same file should be shared.</param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to overwrite the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    public Stream OpenWrite(bool overwrite, FileShare share, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return base.OpenWrite(overwrite, share);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to write the contents of the file
    /// and triggers custom events in the process ; uses the specified
    /// representation type.
    /// </summary>
    /// <param name="events">
    /// An <see cref="FileSystemEvents"/> delegate instance to
    /// which is linked the code to run before, after, or
    /// when an error occurs while opening the file.
    /// </param>
    /// <param name="userData">
    /// User data that will be passed along with the custom events.
    /// <see langword="null"/> if no user data is necessary.
    /// </param>
    /// <param name="overwrite">
    /// <see langword="true"/> to overwrite a file that already exists
    /// with the same name ; <see langword="false"/> to return an error
    /// if a file with the same name already exists.
    /// </param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to overwrite the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    [SuppressMessage("Microsoft.Design", "CA1030", Justification = "This is not a method used for calling events.")]
    public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return this.OpenWrite(events, userData, overwrite);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    /// <summary>
    /// Opens a <see cref="Stream"/> to write the contents of the file,
    /// triggers custom events in the process and specifies how the file
    /// should be shared ; uses the specified representation type.
    /// </summary>
    /// <param name="events">
    /// An <see cref="FileSystemEvents"/> delegate instance to
    /// which is linked the code to run before, after, or
    /// when an error occurs while opening the file.
    /// </param>
    /// <param name="userData">
    /// User data that will be passed along with the custom events.
    /// <see langword="null"/> if no user data is necessary.
    /// </param>
    /// <param name="overwrite">
    /// <see langword="true"/> to overwrite a file that already exists
    /// with the same name ; <see langword="false"/> to return an error
    /// if a file with the same name already exists.
    /// </param>
    /// <param name="share">The way the same file should be shared.</param>
    /// <param name="representationType">The type of representation to use.</param>
    /// <returns>A stream that can be used to overwrite the file.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="representationType"/> is not one of the values of the enum.
    /// </exception>
    /// <exception cref="FileSystemException">
    /// An error occurred while opening the file.
    /// </exception>
    /// <exception cref="FileSystemIOException">
    /// An I/O error occurred while opening the file.
    /// </exception>
    [SuppressMessage("Microsoft.Design", "CA1030", Justification = "This is not a method used for calling events.")]
    public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share, RepresentationType representationType)
    {
      if (Enum.IsDefined(typeof(RepresentationType), representationType) == false)
      {
        throw new ArgumentException("Unknown representation type.", "representationType");
      }

      this.m_activeRepresentationType = representationType;
      try
      {
        return base.OpenWrite(events, userData, overwrite, share);
      }
      finally
      {
        this.m_activeRepresentationType = (RepresentationType)(-1);
      }
    }

    #endregion


    #region Private/internal methods

    /// <summary>
    /// Every property queries the connection when it is read, so no local state is held to reload.
    /// </summary>
    protected override void DoRefresh(FileSystemEventsSession session)
    {
    }

    /// <summary>
    /// The client is acquired at the parent folder so that m_name is resolved relative to it. On
    /// every path the client is released and the parent's cached listing is discarded.
    /// FtpIOException maps to FileSystemIOException; any other failure maps to FileSystemException.
    /// </summary>
    protected internal override void DoCreate(FileSystemEventsSession session)
    {
      try
      {
        AsyncFtpClient ftpClient = m_connection.AcquireConnection(m_parentFolder);
        try
        {
          // An empty memory stream is sent so the file is created with zero bytes.
          using (MemoryStream stream = new MemoryStream())
          {
            ftpClient.SendFile(stream, m_name);
          }
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
          m_connection.DiscardFolderInfo(m_parentFolder);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while creating a file.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while creating a file.", this, ex);
      }
    }

    protected internal override void DoDelete(FileSystemEventsSession session)
    {
      try
      {
        AsyncFtpClient ftpClient = m_connection.AcquireConnection(m_parentFolder);
        try
        {
          ftpClient.DeleteFile(m_name);
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
          m_connection.DiscardFolderInfo(m_parentFolder);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while deleting a file.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while deleting a file.", this, ex);
      }
    }

    protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
    {
      RepresentationType representationType = m_connection.DefaultRepresentationType;
      if (m_activeRepresentationType != (RepresentationType)(-1))
      {
        representationType = m_activeRepresentationType;
      }
      // The representation is fixed here, when the stream is built, which is why the overloads may
      // clear the field as soon as the base call returns.
      return new FtpStream(m_connection, representationType, m_parentFolder, m_name, this);
    }

    protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
    {
      // Only an existing file is opened here; a missing one raises ItemDoesNotExistException.
      // DoCreateWrite below skips this check and always passes overwrite as true.
      if (this.Exists == false)
      {
        throw new ItemDoesNotExistException(this);
      }

      return this.OpenWriteAlways(overwrite, share);
    }

    protected override Stream DoCreateWrite(FileSystemEventsSession session, FileShare share)
    {
      return this.OpenWriteAlways(true, share);
    }

    private void OnWriteStreamClosed(object sender, NotifyStreamArgs e)
    {
      NotifyStream stream = sender as NotifyStream;
      // Unsubscribing first keeps this handler from running twice for the same stream, so the
      // client is released at most once.
      stream.ClosingStream -= this.OnWriteStreamClosed;

      AsyncFtpClient ftpClient = e.UserData as AsyncFtpClient;
      this.m_connection.DiscardFolderInfo(this.m_parentFolder);

      this.m_activeRepresentationType = (RepresentationType)(-1);

      if (ftpClient != null)
      {
        try
        {
          this.m_connection.ReleaseConnection(ftpClient);
        }
        catch
        {
          // Cannot throw exceptions here, they would be reported for another I/O
          // operation and would damage the remote integrity.
        }
      }
    }

    public override bool IsSameAs(FileSystemItem target)
    {
      FtpFile file = target as FtpFile;
      if (file == null)
      {
        return false;
      }

      // Equality requires the same connection instance and an ordinal match on the full name, so
      // "\A\x" and "\a\x" count as different items.
      return (file.m_connection == m_connection) && (file.FullName == m_fullName);
    }

    protected override bool IsPathRooted(string path)
    {
      // Only paths starting with a backslash count as rooted; "/a" is treated as relative.
      return path.StartsWith("\\");
    }

    /// <summary>
    /// Ownership of the acquired client passes to the returned NotifyStream, which carries it as
    /// user data so that OnWriteStreamClosed can release it. The client is released here only if
    /// opening fails. The representation type is applied to the client before the upload stream is
    /// requested.
    /// </summary>
    private Stream OpenWriteAlways(bool overwrite, FileShare share)
    {
      AsyncFtpClient ftpClient = null;

      try
      {
        ftpClient = m_connection.AcquireConnection(m_parentFolder);

        if (m_activeRepresentationType == (RepresentationType)(-1))
        {
          ftpClient.RepresentationType = m_connection.DefaultRepresentationType;
        }
        else
        {
          ftpClient.RepresentationType = m_activeRepresentationType;
        }
        System.IO.Stream stream = ftpClient.GetUploadStream(m_name, !overwrite);

        NotifyStream ns = new NotifyStream(stream, ftpClient);
        ns.ClosingStream += this.OnWriteStreamClosed;

        return ns;
      }
      catch (FtpIOException ex)
      {
        if (ftpClient != null)
        {
          try
          {
            m_connection.ReleaseConnection(ftpClient);
          }
          catch
          {
            // Cannot throw exceptions here, they would be reported for another I/O
            // operation and would damage the remote integrity.
          }
        }
        throw new FileSystemIOException("An error occurred while opening a file for writing.", this, ex);
      }
      catch (Exception ex)
      {
        if (ftpClient != null)
        {
          try
          {
            m_connection.ReleaseConnection(ftpClient);
          }
          catch
          {
            // Cannot throw exceptions here, they would be reported for another I/O
            // operation and would damage the remote integrity.
          }
        }
        throw new FileSystemException("An error occurred while opening a file for writing.", this, ex);
      }
      finally
      {
        // The parent's cached listing is discarded on success and on failure alike.
        // OnWriteStreamClosed discards it again when the stream is closed.
        m_connection.DiscardFolderInfo(m_parentFolder);
      }
    }

    #endregion
  }
}
