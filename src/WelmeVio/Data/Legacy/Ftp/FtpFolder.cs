using System;
using System.Collections;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;



namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
    /// Exposes information about a folder over a FTP connection.
    /// </summary>
    public class FtpFolder : AbstractFolder
	{
        /// <summary>
        /// The 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// that has the folder.
        /// </summary>
        private FtpConnection m_connection;
        /// <summary>
        /// The folder this instance refers to.
        /// </summary>
        private string m_workingFolder;
        /// <summary>
        /// The parent folder.
        /// </summary>
        private string m_parentFolder;
        /// <summary>
        /// The fullname.
        /// </summary>
        private string m_fullName;
        /// <summary>
        /// The foldername.
        /// </summary>
        private string m_name;



        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FtpFolder">FtpFolder</see>
        /// class.
        /// </summary>
        /// <param name="connection">
        /// An instance of the 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// class.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="connection">connection</paramref> is a null reference.
        /// </exception>
        public FtpFolder(FtpConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            m_connection = connection;
            // Without a path, the folder is whatever directory the server starts the session in.
            m_workingFolder = GetStartingFolder();
            // Folder full names always end with a separator, so a file or folder name can be
            // appended directly in DoGetFile and DoGetFolder.
            m_fullName = m_workingFolder.TrimEnd('\\') + "\\";
            m_name = Path.GetFileName(m_workingFolder);
            m_parentFolder = Path.GetDirectoryName(m_workingFolder);
        }
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FtpFolder">FtpFolder</see>
        /// class.
        /// </summary>
        /// <param name="connection">
        /// An instance of the 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// class.
        /// </param>
        /// <param name="fullName">
        /// The full name of the folder, relative to the 
        /// <paramref name="connection">connection</paramref>'s Ftp 
        /// <see cref="FtpConnection.ServerAddress">server address</see>
        /// .
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="connection">connection</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="fullName">fullName</paramref> is a null reference.</para>
        /// </exception>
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
            // Normalization gives "\a\b" as the working folder and "\a\b\" as the full name; "" or
            // "\" give "\", the root.
            m_workingFolder = "\\" + fullName.TrimStart('\\').TrimEnd('\\');
            m_fullName = m_workingFolder.TrimEnd('\\') + "\\";
            // For the root "\", GetFileName gives an empty name, which marks this instance as the
            // root folder.
            m_name = Path.GetFileName(m_workingFolder);
            // For the root, GetDirectoryName gives null, so the parent folder is never used for a
            // root instance.
            m_parentFolder = Path.GetDirectoryName(m_workingFolder);
        }
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FtpFolder">FtpFolder</see>
        /// class.
        /// </summary>
        /// <param name="connection">
        /// An instance of the 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// class.
        /// </param>
        /// <param name="parentFolder">
        /// The parent folder, relative to the 
        /// <paramref name="connection">connection</paramref>'s Ftp 
        /// <see cref="FtpConnection.ServerAddress">server address</see>
        /// .
        /// </param>
        /// <param name="name">
        /// The name of the folder.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="connection">connection</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="parentFolder">parentFolder</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="name">name</paramref> is a null reference.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name">name</paramref> denotes an empty string.
        /// </exception>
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
            // The parent is stored as given, without the leading-backslash normalization the other
            // constructors apply.
            m_parentFolder = parentFolder;
            m_workingFolder = m_parentFolder.TrimEnd('\\') + "\\" + m_name;
            m_fullName = m_workingFolder.TrimEnd(new char[] { '\\' }) + "\\";
        }



        /// <summary>
        /// Gets the full name of the item hosted on this instance, complying with the URI standard.
        /// This property provides information about the hosted item itself and about the folder it
        /// is stored in, not about the item we see through this instance (this instance is just a
        /// bridge between us and the hosted item, so they can be different things). In such a way,
        /// at runtime you can be almost sure to deal with a physical object referenced by
        /// the returned string. This property returns a string similar to FullName, except it also
        /// contains information about the host where the item is located on and the application
        /// protocol required to acquire information about it.
        /// </summary>
        /// <returns>The full name of the item hosted on this instance.</returns>
		public override string HostedFullName
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder("ftp://");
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
                sb.Append(FullName);
                return sb.ToString();
            }
        }
        /// <summary>
        /// Gets this instance's 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// </summary>
        public FtpConnection Connection
        {
            get
            {
                return m_connection;
            }
        }

        protected override bool DoHasAttributes
        {
            get
            {
                return false;
            }
        }
        
        protected override System.IO.FileAttributes DoAttributes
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
                    FtpItemInfo itemInfo = m_connection.GetItemInfo(m_parentFolder, m_name);
                    // A folder missing from its parent's listing reports DateTime.MinValue.
                    if (itemInfo == null)
                    {
                        return DateTime.MinValue;
                    }
                    else if (itemInfo.IsEmpty)
                    {
                        // the root folder
                        throw new ItemIsRootFolderException(
                            "The root FtpFolder does not expose information.",
                            this);
                    }
                    else
                    {
                        return itemInfo.DateTime;
                    }
                }
                catch (FtpIOException ex)
                {
                    throw new FileSystemIOException(this, ex);
                }
                catch
                {
                    return DateTime.MinValue;
                }
        	}
        	set
        	{
        	}
        }
        
        protected override bool DoExists
        {
        	get
        	{
        	    try
                {
                    // Existence is checked against the folder's own path rather than the parent's
                    // listing, so this also works for the root.
                    return (m_connection.FolderExists(m_workingFolder));
                }
                catch (FtpIOException ex)
                {
                    throw new FileSystemIOException(this, ex);
                }
                catch
                {
                    return false;
                }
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
                    if (DoExists)
                    {
                        ftpClient = m_connection.AcquireConnection(m_parentFolder);
                    }
                    try
                    {
                        // When the folder does not exist, only the local path changes, so a later
                        // create makes it under the new name.
                        if (ftpClient == null)
                        {
                            m_workingFolder = m_parentFolder.TrimEnd('\\') + "\\" + value;
                        }
                        else
                        {
                            ftpClient.RenameFile(m_name, value);
                            // After the rename, entering the new folder and reading the current
                            // folder back keeps the working path in the form the server reports.
                            ftpClient.ChangeCurrentFolder(value);
                            m_workingFolder = ftpClient.GetCurrentFolder();
                        }
                        m_name = value;
                        m_fullName = m_workingFolder.TrimEnd('\\') + "\\";
                    }
                    finally
                    {
                        // ReleaseConnection is called even when no client was acquired, so it must
                        // accept null.
                        m_connection.ReleaseConnection(ftpClient);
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
        	    // Only the root has an empty name, so this returns null for the root and a parent
        	    // folder for everything else.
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

        /// <summary>
        /// Gets this item's IBatchUpdateable capabilities.
        /// </summary>
        /// <returns>An instance of the IBatchUpdateable class.</returns>
        protected override IBatchUpdateable BatchUpdateable
        {
            get
            {
                return null;
            }
        }

        protected override void DoRefresh(FileSystemEventsSession session)
        {
        }

        protected internal override void DoCreate(FileSystemEventsSession session)
        {
            try
            {
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection(m_parentFolder);
                try
                {
                    asyncFtpClient.CreateFolder(m_name);
                }
                finally
                {
                    m_connection.ReleaseConnection(asyncFtpClient);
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
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection(m_parentFolder);
                try
                {
                    asyncFtpClient.DeleteFolder(m_name);
                }
                finally
                {
                    m_connection.ReleaseConnection(asyncFtpClient);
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

        /// <summary>
        /// The listing is also written into the connection cache, so existence and size checks that
        /// follow use it without another request.
        /// </summary>
        protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
        {
            ArrayList children = new ArrayList();
            try
            {
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection(m_workingFolder);
                try
                {
                    FtpItemInfoList fileList = asyncFtpClient.GetFolderContents();
                    m_connection.UpdateFolderInfo(m_workingFolder, fileList);
                    foreach (FtpItemInfo itemInfo in fileList)
                    {
                        FtpItemType itemType = itemInfo.Type;
                        // A link's type cannot be read from the listing, so the code tries to
                        // change into it: success means a folder, failure means a file.
                        if (itemType == FtpItemType.Link)
                        {
                            // apparently there is no way of detecting if a linked item is
                            // a folder or a file, we need to find a dirty way of doing it...

                            try
                            {
                                asyncFtpClient.ChangeCurrentFolder(itemInfo.Name);
                                itemType = FtpItemType.Folder;
                            }
                            catch
                            {
                                itemType = FtpItemType.File;
                            }

                            // Only a successful change moved the client, so only then does it go
                            // back to this folder before the next link is tried.
                            if (itemType == FtpItemType.Folder)
                            {
                                // we need to restore previous folder settings
                                asyncFtpClient.ChangeCurrentFolder(m_workingFolder);
                            }
                        }
                        else if (itemType == FtpItemType.None)
                        {
                            // unknown item
                            continue;
                        }

                        if (itemType == FtpItemType.File)
                        {
                            // file
                            children.Add(new FtpFile(m_connection, m_workingFolder, itemInfo.Name));
                        }
                        else
                        {
                            // folder: excluding . and .. folders
                            if (itemInfo.Name != "." && itemInfo.Name != "..")
                            {
                                children.Add(new FtpFolder(m_connection, m_workingFolder, itemInfo.Name));
                            }
                        }
                    }
                    // The client is released in the finally even after a successful return, so the
                    // array is built before release.
                    return (FileSystemItem[])children.ToArray(typeof(FileSystemItem));
                }
                finally
                {
                    m_connection.ReleaseConnection(asyncFtpClient);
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
            // This works because m_fullName always ends in "\"; the child constructor normalizes
            // the result again.
            return new FtpFile(m_connection, m_fullName + fileName);
        }

        protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
        {
            return new FtpFolder(m_connection, m_fullName + folderName);
        }

        /// <overloads>
        /// Determines whether another instance refers to the same item as this one.
        /// </overloads>
        /// <summary>
        /// Determines whether another instance refers to the same item as this one.
        /// </summary>
        /// <param name="target">
        /// The instance to compare for.
        /// </param>
        /// <returns>
        /// true if the specified instance refers to the same item as this one; otherwise, false.
        /// </returns>
        protected override bool IsSameAs(FileSystemItem target)
        {
            FtpFolder ftpFolder = target as FtpFolder;
            if (ftpFolder == null)
            {
                return false;
            }
            return (ftpFolder.m_connection == m_connection && ftpFolder.FullName == m_fullName);
        }
        /// <summary>
        /// Indicates whether the specified path is fully qualified.
        /// </summary>
        /// <param name="path">
        /// The path to test.
        /// </param>
        /// <returns>
        /// true if path contains the root; otherwise, false.
        /// </returns>
        protected override bool IsPathRooted(string path)
        {
            return path.StartsWith("\\");
        }



        private string GetStartingFolder()
        {
            try
            {
                // The client is taken without a folder argument, so its current folder is the
                // server's starting directory.
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection();
                try
                {
                    return asyncFtpClient.GetCurrentFolder();
                }
                finally
                {
                    m_connection.ReleaseConnection(asyncFtpClient);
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
	}
}
