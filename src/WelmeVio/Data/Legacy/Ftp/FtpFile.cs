using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;



namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
    /// Exposes information about a file over a FTP connection.
    /// </summary>
    public class FtpFile : AbstractFile
	{
		/// <summary>
        /// The 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// that has the file.
        /// </summary>
        private FtpConnection m_connection;
        /// <summary>
        /// The parent folder.
        /// </summary>
        private string m_parentFolder;
        /// <summary>
        /// The fullname.
        /// </summary>
        private string m_fullName;
        /// <summary>
        /// The filename.
        /// </summary>
        private string m_name;
        /// <summary>
        /// The active representation type.
        /// </summary>
        private RepresentationType m_activeRepresentationType = (RepresentationType)(-1);



        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FtpFile">FtpFile</see>
        /// class.
        /// </summary>
        /// <param name="connection">
        /// An instance of the 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// class.
        /// </param>
        /// <param name="fullName">
        /// The full name of the file, relative to the 
        /// <paramref name="connection">connection</paramref>'s Ftp 
        /// <see cref="FtpConnection.ServerAddress">server address</see>
        /// .
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="connection">connection</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="fullName">fullName</paramref> is a null reference.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="fullName">fullName</paramref> denotes an empty or invalid filename.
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
            // An empty name is rejected here, before it reaches Path, so the only error raised for
            // it is the ArgumentException.
            if (fullName.Length == 0)
            {
                throw new ArgumentException("Invalid filename.", "fullName");
            }
            m_connection = connection;
            // The name is checked before the full name is built, so a path ending in a separator
            // such as "dir\" is rejected because its file name comes out empty.
            m_name = Path.GetFileName(fullName);
            if (m_name.Length == 0)
            {
                throw new ArgumentException("Invalid filename.", "fullName");                
            }
            // Prefixing a single backslash after trimming leading ones always gives a rooted path,
            // so "a\b.txt" and "\\a\b.txt" both become "\a\b.txt".
            m_fullName = "\\" + fullName.TrimStart('\\');
            // The parent is rebuilt from the normalized full name, so "\a\b.txt" gives "\a" and a
            // file at the root gives "\"; the trims keep exactly one leading backslash and no
            // trailing one.
            m_parentFolder = "\\" + Path.GetDirectoryName(m_fullName).TrimStart('\\').TrimEnd('\\');
        }
		/// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FtpFile">FtpFile</see>
        /// class.
        /// </summary>
        /// <param name="connection">
        /// An instance of the 
        /// <see cref="FtpConnection">FtpConnection</see>
        /// class.
        /// </param>
        /// <param name="parentFolder">
        /// The full name of the 
        /// <paramref name="connection">connection</paramref>'s parent folder for this file.
        /// </param>
        /// <param name="name">
        /// The filename.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="connection">connection</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="parentFolder">parentFolder</paramref> is a null reference.</para>
        /// <para>-or-</para>
        /// <para><paramref name="name">name</paramref> is a null reference.</para>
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
            // Unlike the public constructor, an empty name is not rejected here, so callers must
            // pass a real item name.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_connection = connection;
            // The parent is normalized the same way as in the public constructor, so both
            // constructors produce equal FullName strings and IsSameAs can compare them.
            m_parentFolder = "\\" + parentFolder.TrimStart('\\').TrimEnd('\\');
            m_name = name;
            // TrimEnd keeps the root parent "\" from producing a doubled separator: parent "\" and
            // name "x" give "\x", not "\\x".
            m_fullName = m_parentFolder.TrimEnd('\\') + "\\" + m_name;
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
                // A connection without a host name falls back to the numeric server address, so
                // the URI is still well formed.
                if (m_connection.HostName == null)
                {
                    sb.Append(m_connection.ServerAddress.Address.ToString());
                }
                else
                {
                    sb.Append(m_connection.HostName);
                }
                // Port 21 is the FTP default and is left out of the URI; any other port is written
                // as ":port".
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
        /// Gets this instance's FtpConnection.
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
        
        /// <summary>
        /// The modification time comes from the connection's cached folder listing; a missing item
        /// returns DateTime.MinValue instead of throwing.
        /// </summary>
        protected override DateTime DoLastWriteDateTime
        {
        	get
        	{
        	    try
                {
                    FtpItemInfo itemInfo = m_connection.GetItemInfo(m_parentFolder, m_name);
                    if (itemInfo == null)
                    {
                        return DateTime.MinValue;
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
        	// The setter is empty, so setting the modification time has no effect on the server.
        	set
        	{
        	}
        }
        
        /// <summary>
        /// Existence means the item appears in the parent folder's listing; non-transport failures
        /// count as not existing.
        /// </summary>
        protected override bool DoExists
        {
        	get
        	{
        	    try
                {
                    return (m_connection.GetItemInfo(m_parentFolder, m_name) != null);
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
        	// Renaming runs on the server only when the file exists; otherwise only the local name
        	// and full name change, so a later create uses the new name.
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
                        if (ftpClient != null)
                        {
                            // The server rename runs before the fields are updated, so a failed
                            // rename leaves this instance pointing at the old name.
                            ftpClient.RenameFile(m_name, value);
                        }
                        m_name = value;
                        m_fullName = m_parentFolder.TrimEnd('\\') + "\\" + m_name;
                    }
                    finally
                    {
                        // The client is released and the parent listing is discarded even when the
                        // rename throws, so the pool does not leak and the cache never shows the
                        // old name.
                        if (ftpClient != null)
                        {
                            m_connection.ReleaseConnection(ftpClient);
                        }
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
        
        /// <summary>
        /// A missing file raises ItemDoesNotExistException and an FTP I/O failure
        /// FileSystemIOException; other failures read as -1.
        /// </summary>
        protected override long DoSize
        {
        	get
        	{
        	    try
                {
                    FtpItemInfo itemInfo = m_connection.GetItemInfo(m_parentFolder, m_name);
                    if (itemInfo == null)
                    {
                        throw new ItemDoesNotExistException("This FtpFile does not exist.", this);
                    }
                    else
                    {
                        return itemInfo.Size;
                    }
                }
                catch (ItemDoesNotExistException)
                {
                    throw;
                }
                catch (FtpIOException ex)
                {
                    throw new FileSystemIOException(this, ex);
                }
                catch
                {
                    return -1;
                }
        	}
        }
        
        protected override AbstractFolder DoParentFolder
        {
        	get
        	{
        	    // A new folder object is built on every access, so two reads return different
        	    // instances that compare equal only through IsSameAs.
        	    return new FtpFolder(m_connection, m_parentFolder);
        	}
        }
        
        protected override AbstractFolder DoRootFolder
        {
        	get
        	{
        	    FtpFolder parentFolder = new FtpFolder(m_connection, m_parentFolder);
                return parentFolder.RootFolder;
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

        /// <summary>
        /// Opens this instance for reading.
        /// </summary>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="ItemAlreadyExistsException">
        /// This instance's parentfolder already contains a FTP item with the same name.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenRead(RepresentationType representationType)
        {
            // Enum.IsDefined rejects the -1 sentinel and any other undefined value, so the "no
            // override" marker can never be passed in as a real choice.
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            // The chosen type is stored in a field, not passed down, because the base OpenRead
            // calls DoOpenRead without this argument; the finally clears it so later opens fall
            // back to the connection default.
            m_activeRepresentationType = representationType;
            // This field is shared state, so concurrent opens with different representation types
            // on one instance can see each other's value.
            try
            {
                return OpenRead();
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for reading.
        /// </summary>
        /// <param name="share">
        /// An instance of the 
        /// <see cref="FileShare">FileShare</see>
        /// class.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <para>One of the following conditions has occurred:</para>
        /// <para>- this instance represents a previously deleted item.</para>
        /// </exception>
        /// <exception cref="ItemAlreadyExistsException">
        /// This instance's parentfolder already contains a FTP item with the same name.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenRead(FileShare share, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return base.OpenRead(share);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for reading.
        /// </summary>
        /// <param name="events">
        /// An instance of the 
        /// <see cref="FileSystemEvents">FileSystemEvents</see>
        /// class.
        /// </param>
        /// <param name="userData">
        /// An System.Object that represents user defined data.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <para>One of the following conditions has occurred:</para>
        /// <para>- this instance represents a previously deleted item.</para>
        /// </exception>
        /// <exception cref="ItemAlreadyExistsException">
        /// This instance's parentfolder already contains a FTP item with the same name.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenRead(FileSystemEvents events, object userData, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return OpenRead(events, userData);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for reading.
        /// </summary>
        /// <param name="events">
        /// An instance of the 
        /// <see cref="FileSystemEvents">FileSystemEvents</see>
        /// class.
        /// </param>
        /// <param name="userData">
        /// An System.Object that represents user defined data.
        /// </param>
        /// <param name="share">
        /// An instance of the 
        /// <see cref="FileShare">FileShare</see>
        /// class.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <para>One of the following conditions has occurred:</para>
        /// <para>- this instance represents a previously deleted item.</para>
        /// </exception>
        /// <exception cref="ItemAlreadyExistsException">
        /// This instance's parentfolder already contains a FTP item with the same name.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenRead(FileSystemEvents events, object userData, FileShare share, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return base.OpenRead(events, userData, share);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }

        /// <summary>
        /// Opens this instance for writing.
        /// </summary>
        /// <param name="overwrite">
        /// true to overwrite this instance, if it exists; otherwise, false.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="ItemDoesNotExistException">
        /// <paramref name="overwrite">overwrite</paramref> is false and this 
        /// instance does not exist.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenWrite(bool overwrite, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return OpenWrite(overwrite);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for writing.
        /// </summary>
        /// <param name="overwrite">
        /// true to overwrite this instance, if it exists; otherwise, false.
        /// </param>
        /// <param name="share">
        /// An instance of the 
        /// <see cref="FileShare">FileShare</see>
        /// class.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="ItemDoesNotExistException">
        /// <paramref name="overwrite">overwrite</paramref> is false and this 
        /// instance does not exist.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenWrite(bool overwrite, FileShare share, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return base.OpenWrite(overwrite, share);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for writing.
        /// </summary>
        /// <param name="events">
        /// An instance of the 
        /// <see cref="FileSystemEvents">FileSystemEvents</see>
        /// class.
        /// </param>
        /// <param name="userData">
        /// An System.Object that represents user defined data.
        /// </param>
        /// <param name="overwrite">
        /// true to overwrite this instance, if it exists; otherwise, false.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="ItemDoesNotExistException">
        /// <paramref name="overwrite">overwrite</paramref> is false and this 
        /// instance does not exist.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return OpenWrite(events, userData, overwrite);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }
        /// <summary>
        /// Opens this instance for writing.
        /// </summary>
        /// <param name="events">
        /// An instance of the 
        /// <see cref="FileSystemEvents">FileSystemEvents</see>
        /// class.
        /// </param>
        /// <param name="userData">
        /// An System.Object that represents user defined data.
        /// </param>
        /// <param name="overwrite">
        /// true to overwrite this instance, if it exists; otherwise, false.
        /// </param>
        /// <param name="share">
        /// An instance of the 
        /// <see cref="FileShare">FileShare</see>
        /// class.
        /// </param>
        /// <param name="representationType">
        /// An instance of the 
        /// <see cref="RepresentationType">RepresentationType</see>
        /// class.
        /// </param>
        /// <returns>
        /// A Stream object.
        /// </returns>
        /// <exception cref="ItemDoesNotExistException">
        /// <paramref name="overwrite">overwrite</paramref> is false and this 
        /// instance does not exist.
        /// </exception>
        /// <exception cref="FileSystemIOException">
        /// An I/O error occurred.
        /// </exception>
        /// <exception cref="FileSystemException">
        /// A file system error occurred.
        /// </exception>
        public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share, RepresentationType representationType)
        {
            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Unknown representation type.", "representationType");
            }
            m_activeRepresentationType = representationType;
            try
            {
                return base.OpenWrite(events, userData, overwrite, share);
            }
            finally
            {
                m_activeRepresentationType = (RepresentationType)(-1);
            }
        }



        protected override void DoRefresh(FileSystemEventsSession session)
        {
        }

        /// <summary>
        /// An empty file is created by uploading an empty memory stream under this name.
        /// </summary>
        protected internal override void DoCreate(FileSystemEventsSession session)
        {
            try
            {
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection(m_parentFolder);
                try
                {
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        asyncFtpClient.SendFile(outputStream, m_name);
                    }
                }
                finally
                {
                    // Release and cache discard run even on failure, because a partial upload may
                    // still have changed the folder.
                    m_connection.ReleaseConnection(asyncFtpClient);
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

        /// <summary>
        /// The client is acquired in the parent folder, so the delete uses the bare file name
        /// rather than the full path.
        /// </summary>
        protected internal override void DoDelete(FileSystemEventsSession session)
        {
            try
            {
                AsyncFtpClient asyncFtpClient = m_connection.AcquireConnection(m_parentFolder);
                try
                {
                    asyncFtpClient.DeleteFile(m_name);
                }
                finally
                {
                    m_connection.ReleaseConnection(asyncFtpClient);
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

        /// <summary>
        /// The read stream takes its representation type now, while the override field is still set
        /// by the calling overload.
        /// </summary>
        protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
        {
            RepresentationType representationType = m_connection.DefaultRepresentationType;
            // -1 marks "no override", so the connection's default type is used.
            if (m_activeRepresentationType != (RepresentationType)(-1))
            {
                representationType = m_activeRepresentationType;
            }
            return new FtpStream(m_connection, representationType, m_parentFolder, m_name, this);
        }

        /// <summary>
        /// Write without create needs an existing file; this check asks the server through Exists
        /// before a connection is acquired.
        /// </summary>
        protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
        {
            if (!Exists)
            {
                throw new ItemDoesNotExistException(this);
            }
            return OpenWriteAlways(overwrite, share);
        }

        /// <summary>
        /// Creating a file always opens with overwrite set, so an existing file is replaced.
        /// </summary>
        protected override Stream DoCreateWrite(FileSystemEventsSession session, FileShare share)
        {
            return OpenWriteAlways(true, share);
        }

        /// <summary>
        /// Runs when a write stream closes: it unhooks itself, refreshes the cached listing so the
        /// new size and time are seen, and returns the pooled client.
        /// </summary>
        private void OnWriteStreamClosed(object sender, NotifyStreamArgs e)
        {
            NotifyStream ns = sender as NotifyStream;
            // Unhooking first makes sure a second close notification cannot release the same
            // client twice.
            ns.ClosingStream -= new ClosingStreamEventHandler(OnWriteStreamClosed);
            AsyncFtpClient ftpClient = e.UserData as AsyncFtpClient;
            m_connection.DiscardFolderInfo(m_parentFolder);
            // The override is also cleared here, though the opening overload has already cleared
            // it in its finally.
            m_activeRepresentationType = (RepresentationType)(-1);
            if (ftpClient != null)
            {
                try
                {
                    m_connection.ReleaseConnection(ftpClient);
                }
                catch
                {
                    // this will throw if m_connection has been closed and released
                }
            }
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
            FtpFile ftpFile = target as FtpFile;
            if (ftpFile == null)
            {
                return false;
            }
            // Two files are the same only on the same connection object with equal normalized full
            // names; the comparison is case-sensitive.
            return (ftpFile.m_connection == m_connection && ftpFile.FullName == m_fullName);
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
            // Paths in this namespace are rooted by a leading backslash, not by a drive or an FTP
            // "/".
            return path.StartsWith("\\");
        }
        /// <summary>
        /// Opens this instance for writing.
        /// </summary>
        /// <param name="overwrite">
        /// true to overwrite this instance, if it exists; otherwise, false.
        /// </param>
        /// <param name="share">
        /// A bitwise combination of the enumeration values that specifies how the current stream is 
        /// to be shared with other streams.
        /// </param>
        /// <returns>
        /// An instance of the 
        /// <see cref="Stream">Stream</see>.
        /// </returns>
        private Stream OpenWriteAlways(bool overwrite, FileShare share)
        {
            // The connection is owned by the returned stream on success and released by
            // OnWriteStreamClosed; on failure it is released here.
            AsyncFtpClient ftpClient = null;
            try
            {
                ftpClient = m_connection.AcquireConnection(m_parentFolder);
                // The representation type is set on the pooled client before the upload, because
                // the client keeps whatever type was last set on it.
                if (m_activeRepresentationType == (RepresentationType)(-1))
                {
                    ftpClient.RepresentationType = m_connection.DefaultRepresentationType;
                }
                else
                {
                    ftpClient.RepresentationType = m_activeRepresentationType;
                }
                // The second argument is the negation of overwrite, so passing false asks the
                // client not to replace an existing file.
                Stream outputStream = ftpClient.GetUploadStream(m_name, !overwrite);
                // The client rides along as user data so the close handler can release the same
                // client it was opened with.
                NotifyStream notifyStream = new NotifyStream(outputStream, ftpClient);
                notifyStream.ClosingStream += new ClosingStreamEventHandler(OnWriteStreamClosed);
                return notifyStream;
            }
            catch (FtpIOException ex)
            {
                if (ftpClient != null)
                {
                    // Release can fail once the connection has been closed; that failure is
                    // swallowed so the original error is what gets thrown.
                    try
                    {
                        m_connection.ReleaseConnection(ftpClient);
                    }
                    catch
                    {
                        // this will throw if m_connection has been closed and released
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
                        // this will throw if m_connection has been closed and released
                    }
                }
                throw new FileSystemException("An error occurred while opening a file for writing.", this, ex);
            }
            finally
            {
                // The parent listing is discarded on both success and failure, since opening an
                // upload may already have created the file.
                m_connection.DiscardFolderInfo(m_parentFolder);
            }
        }
	}
}
