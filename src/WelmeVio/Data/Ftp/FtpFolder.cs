using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Ftp
{
  /// <summary>
  /// An <see cref="AbstractFolder"/> that corresponds to a folder
  /// accessible on an FTP server.
  /// </summary>
  public class FtpFolder : AbstractFolder
  {
    private FtpConnection m_connection;
    private string m_workingFolder;
    private string m_parentFolder;
    private string m_fullName;
    private string m_name;

    /// <summary>
    /// Constructor for building an <see cref="FtpFolder"/> object
    /// referring to the '\' item on the host.
    /// </summary>
    /// <param name="connection">
    /// The <see cref="FtpConnection"/> object used to access the files and
    /// folders of the FTP server.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/> is a null reference (Nothing in VB).
    /// </exception>
    public FtpFolder(FtpConnection connection)
    {
      if (connection == null)
      {
        throw new ArgumentNullException("connection");
      }

      m_connection = connection;
      // GetStartingFolder uses m_connection, so the connection must be assigned before this call.
      // The starting folder is the current folder reported by an acquired client, which need not
      // be the root.
      m_workingFolder = this.GetStartingFolder();
      // m_fullName always ends with exactly one backslash: working folder "\a\b" gives "\a\b\",
      // and the root "\" gives "\".
      m_fullName = m_workingFolder.TrimEnd('\\') + '\\';
      // For "\" GetFileName returns an empty string, and that empty name is how DoIsRoot,
      // DoParentFolder and DoRootFolder recognise the root.
      m_name = Path.GetFileName(m_workingFolder);
      try
      {
        // Example: "\a\b" gives "\a", and "\a" gives "\". For the root itself GetDirectoryName
        // returns null, so the root has no parent path.
        m_parentFolder = Path.GetDirectoryName(m_workingFolder);
      }
      catch (PathTooLongException ex)
      {
        throw new FileSystemIOException("The starting folder's full name is too long : " + m_workingFolder, null, ex);
      }
    }

    /// <summary>
    /// Constructor for building an <see cref="FtpFolder"/> object
    /// from a specified full name.
    /// </summary>
    /// <param name="connection">
    /// The <see cref="FtpConnection"/> object used to access the files and
    /// folders of the FTP server.
    /// </param>
    /// <param name="fullName">The full name of the folder.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="fullName"/> is a null reference (Nothing in VB).
    /// </exception>
    /// <remarks>
    /// It is not guaranteed that an item exists at <paramref name="fullName"/>
    /// on the server.
    /// </remarks>
    public FtpFolder(FtpConnection connection, string fullName)
    {
      if (connection == null)
      {
        throw new ArgumentNullException("connection");
      }

      if (fullName == null)
      {
        throw new ArgumentNullException("fullName");
      }

      m_connection = connection;
      // Example: "a\b\" becomes "\a\b"; an empty name or "\" becomes "\", the root.
      m_workingFolder = '\\' + fullName.TrimStart('\\').TrimEnd('\\');
      m_fullName = m_workingFolder.TrimEnd('\\') + '\\';
      m_name = Path.GetFileName(m_workingFolder);
      try
      {
        m_parentFolder = Path.GetDirectoryName(m_workingFolder);
      }
      catch (PathTooLongException ex)
      {
        throw new FileSystemIOException("The starting folder's full name is too long : " + m_workingFolder, null, ex);
      }
    }

    // This constructor should not be called outside this assembly.
    /// <summary>
    /// Constructor for building an <see cref="FtpFolder"/> object
    /// from a specified name and a parent folder.
    /// </summary>
    /// <param name="connection">
    /// The <see cref="FtpConnection"/> object used to access the folders and
    /// files of the FTP server.
    /// </param>
    /// <param name="parentFolder">The full name of the parent folder.</param>
    /// <param name="name">The name of the folder.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="connection"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="parentFolder"/> is a null reference (Nothing in VB) or <br/>
    /// <paramref name="name"/> is a null reference (Nothing in VB).
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="name"/> is not a valid filename.
    /// </exception>
    /// <remarks>
    /// It is not guaranteed that an item exists at
    /// '<paramref name="parentFolder"/>\<paramref name="name"/>' on the server.
    /// </remarks>
    internal FtpFolder(FtpConnection connection, string parentFolder, string name)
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

      if (name.Length == 0)
      {
        throw new ArgumentException("The folder name cannot be empty.", "name");
      }

      m_connection = connection;
      m_name = name;
      // Unlike the other constructors, this stores parentFolder as given. The trim below keeps the
      // root from doubling the separator: parent "\" and name "b" give "\b".
      m_parentFolder = parentFolder;
      m_workingFolder = m_parentFolder.TrimEnd('\\') + '\\' + m_name;
      m_fullName = m_workingFolder.TrimEnd('\\') + '\\';
    }

    /// <summary>
    /// Gets the full name of the hosting entity of the file system entry.
    /// </summary>
    /// <remarks>
    /// For an <see cref="FtpFolder"/> item that would correspond to the '\path'
    /// item on an Ftp server accessed with connection parameters (host=myftp,
    /// port=5521), the returned value would be <b>ftp://myftp:5521/path</b> - note
    /// that the part of the path set to the default value (x:21 in the example) is
    /// not displayed.
    /// </remarks>
    public override string HostedFullName
    {
      get
      {
        StringBuilder sb = new StringBuilder("ftp://");
        if (m_connection.HostName == null)
        {
          sb.Append(m_connection.ServerAddress.Address.ToString());
        }
        else
        {
          sb.Append(m_connection.HostName);
        }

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
        try
        {
          FtpItemInfo info = m_connection.GetItemInfo(m_parentFolder, m_name);
          if (info == null)
          {
            return DateTime.MinValue;
          }
          else if (info.IsEmpty)
          {
            throw new ItemIsRootFolderException("The root FtpFolder does not expose information.", this);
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
        // Existence is checked against the folder's own path rather than a parent listing.
        // FtpIOException propagates wrapped; any other failure reads as not existing.
        try
        {
          return m_connection.FolderExists(m_workingFolder);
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
          if (this.DoExists == true)
          {
            // The client starts in the parent folder, so the old and new names are resolved
            // relative to it. A folder that is not on the server is renamed only locally.
            ftpClient = m_connection.AcquireConnection(m_parentFolder);
          }
          try
          {
            if (ftpClient == null)
            {
              m_workingFolder = m_parentFolder.TrimEnd('\\') + '\\' + value;
            }
            else
            {
              ftpClient.RenameFile(m_name, value);
              // After the rename the client enters the renamed folder, and the working folder is
              // taken from the server's answer, so it matches the server's own form of the path.
              ftpClient.ChangeCurrentFolder(value);
              m_workingFolder = ftpClient.GetCurrentFolder();
            }

            m_name = value;
            m_fullName = m_workingFolder.TrimEnd('\\') + '\\';
          }
          finally
          {
            m_connection.ReleaseConnection(ftpClient);
            // The parent listing is discarded whether or not the rename succeeded.
            m_connection.DiscardFolderInfo(m_parentFolder);
          }
        }
        catch (FtpIOException ex)
        {
          throw new FileSystemIOException("An error occurred while renaming a folder.", this, ex);
        }
        catch (Exception ex)
        {
          throw new FileSystemException("An error occurred while renaming a folder.", this, ex);
        }
      }
    }

    protected override AbstractFolder DoParentFolder
    {
      get
      {
        // An empty name marks the root, which has no parent.
        if (m_name.Length == 0)
        {
          return null;
        }

        return new FtpFolder(m_connection, m_parentFolder);
      }
    }

    protected override AbstractFolder DoRootFolder
    {
      get
      {
        if (m_name.Length == 0)
        {
          return this;
        }

        return new FtpFolder(m_connection, "\\");
      }
    }

    protected override bool DoIsRoot
    {
      get
      {
        return m_name.Length == 0;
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


    #region Internal methods

    /// <summary>
    /// Every property queries the connection when it is read, so no local state is held to reload.
    /// </summary>
    protected override void DoRefresh(FileSystemEventsSession session)
    {
    }

    /// <summary>
    /// The client is acquired at the parent folder so that m_name is resolved relative to it. The
    /// client is released and the parent's cached listing discarded on every path.
    /// </summary>
    protected internal override void DoCreate(FileSystemEventsSession session)
    {
      try
      {
        AsyncFtpClient ftpClient = m_connection.AcquireConnection(m_parentFolder);
        try
        {
          ftpClient.CreateFolder(m_name);
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
          m_connection.DiscardFolderInfo(m_parentFolder);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while creating a folder.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while creating a folder.", this, ex);
      }
    }

    protected internal override void DoDelete(FileSystemEventsSession session)
    {
      try
      {
        AsyncFtpClient ftpClient = m_connection.AcquireConnection(m_parentFolder);
        try
        {
          ftpClient.DeleteFolder(m_name);
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
          m_connection.DiscardFolderInfo(m_parentFolder);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while deleting a folder.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while deleting a folder.", this, ex);
      }
    }

    protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
    {
      ArrayList children = new ArrayList();

      try
      {
        // The client is acquired at the working folder, so the listing and the link probes below
        // are relative to this folder.
        AsyncFtpClient ftpClient = m_connection.AcquireConnection(m_workingFolder);
        try
        {
          FtpItemInfoList items = ftpClient.GetFolderContents();
          // The fresh listing is stored in the connection's folder cache, so later lookups of
          // these children by parent folder and name can use it.
          m_connection.UpdateFolderInfo(m_workingFolder, items);

          foreach (FtpItemInfo item in items)
          {
            FtpItemType itemType = item.Type;
            // A link is probed by trying to enter it. Success means it leads to a folder; a
            // failure means it is treated as a file.
            if (itemType == FtpItemType.Link)
            {
              // little hack to make links work...
              try
              {
                ftpClient.ChangeCurrentFolder(item.Name);
                itemType = FtpItemType.Folder;
              }
              catch
              {
                itemType = FtpItemType.File;
              }

              if (itemType == FtpItemType.Folder)
              {
                // The client is moved back only after a successful change, so the remaining links
                // are probed from this folder.
                ftpClient.ChangeCurrentFolder(m_workingFolder);
              }
            }
            else if (itemType == FtpItemType.Unknown)
            {
              // Items of unknown type are left out of the result.
              continue;
            }

            if (itemType == FtpItemType.File)
            {
              children.Add(new FtpFile(m_connection, m_workingFolder, item.Name));
            }
            else if((item.Name != ".") && (item.Name != ".."))
            {
              children.Add(new FtpFolder(m_connection, m_workingFolder, item.Name));
            }
          }

          return (FileSystemItem[])children.ToArray(typeof(FileSystemItem));
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while creating a folder.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while creating a folder.", this, ex);
      }
    }

    protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
    {
      // m_fullName ends with a backslash, so "\a\" plus "b.txt" gives "\a\b.txt"; the public
      // constructor then normalises the result.
      return new FtpFile(m_connection, m_fullName + fileName);
    }

    protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
    {
      return new FtpFolder(m_connection, m_fullName + folderName);
    }

    public override bool IsSameAs(FileSystemItem target)
    {
      FtpFolder folder = target as FtpFolder;
      if (folder == null)
      {
        return false;
      }

      // Equality requires the same connection instance and an ordinal match on the full name.
      return (folder.m_connection == m_connection) && (folder.FullName == m_fullName);
    }

    protected override bool IsPathRooted(string path)
    {
      return path.StartsWith("\\");
    }

    private string GetStartingFolder()
    {
      try
      {
        AsyncFtpClient ftpClient = m_connection.AcquireConnection();
        try
        {
          return ftpClient.GetCurrentFolder();
        }
        finally
        {
          m_connection.ReleaseConnection(ftpClient);
        }
      }
      catch (FtpIOException ex)
      {
        throw new FileSystemIOException("An error occurred while getting the starting folder.", this, ex);
      }
      catch (Exception ex)
      {
        throw new FileSystemException("An error occurred while getting the starting folder.", this, ex);
      }
    }

    #endregion
  }
}
