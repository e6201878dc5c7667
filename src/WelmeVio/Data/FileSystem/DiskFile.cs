using System;
using System.IO;

using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.FileSystem
{
    /// <summary>
    /// This class encapsulates a file on the physical computer disk.
    /// </summary>
    public class DiskFile : AbstractFile
    {
        /// <summary>
        /// Privately stores the physical disk file's name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Privately stores the physical disk file's full name
        /// </summary>
        private string m_fullName;

        /// <summary>
        /// Privately stores the file's attributes in "raw" format
        /// </summary>
        private FileAttributes m_attributes = FileAttributes.Normal;
        /// <summary>
        /// Indicates if we know the attributes of the file in the filesystem
        /// </summary>
        private bool m_knowsAttributes;

        /// <summary>
        /// Privately stores the physical disk file's creation time
        /// </summary>
        private DateTime m_creationTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the creation time of the file in the filesystem
        /// </summary>
        private bool m_knowsCreationTime;

        /// <summary>
        /// Privately stores the physical disk file's last write time
        /// </summary>
        private DateTime m_lastWriteTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the last write time of the file in the filesystem
        /// </summary>
        private bool m_knowsLastWriteTime;

        /// <summary>
        /// Privately stores the physical disk file's last access time
        /// </summary>
        private DateTime m_lastAccessTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the last access time of the file in the filesystem
        /// </summary>
        private bool m_knowsLastAccessTime;

        /// <summary>
        /// Privately stores the physical disk file's size
        /// </summary>
        private Int64 m_size;
        /// <summary>
        /// Indicates if we know the size of the file
        /// </summary>
        private bool m_knowsSize;

        /// <summary>
        /// Privately stores the System.IO.FileInfo class that helps managing the underlying physical file
        /// </summary>
        private FileInfo m_info;

        /// <summary>
        /// Creates a new instance of the DiskFile class
        /// </summary>
        /// <param name="fileName">The file name</param>
        public DiskFile(string fileName)
        {
            // Prepare the file name
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // TrimEnd with an empty array trims trailing whitespace, so a name of only spaces
            // becomes empty and is rejected by the next check.
            fileName = fileName.TrimEnd(new char[0]);
            if (fileName.Length == 0)
            {
                throw new ArgumentException(
                    "The file name is empty or contains only whitespace.",
                    "fileName");
            }

            // InvalidChars is inherited and not shown here; any match rejects the whole path
            // before it reaches Path.GetFullPath.
            if (fileName.IndexOfAny(DiskFile.InvalidChars) != -1)
            {
                throw new ArgumentException(
                    "The file name contains invalid characters.",
                    "fileName");
            }

            // Translate the possible alternate directory separator char in the entire path
            fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // Resolve the full path of the file
            try
            {
                // GetFullPath resolves relative names against the process's current directory, so
                // the same relative input can name different files over time.
                fileName = Path.GetFullPath(fileName);
            }
            catch(Exception exception)
            {
                // This helper is expected to throw; if it ever returned, m_fullName would be left
                // unset and the name check below would fail on a null.
                ThrowException.ThrowArgumentException("The filename is invalid.", "filename", exception);
            }

            // Store the file name
            m_fullName = fileName;

            // Store the file's name
            m_name = StringCheck.ReplaceNull(Path.GetFileName(fileName));
            // A path ending in a separator has no file part, so it is refused here instead of
            // creating a file item for a folder.
            if (m_name.Length == 0)
            {
                throw new ArgumentException("The file name represents a folder name.", "fileName");
            }

            // Fill the FileInfo
            try
            {
                // SetFileInfo reads the disk at once and fills the cache when the file exists, so
                // constructing an item costs a file system query.
                this.SetFileInfo(new FileInfo(m_fullName));
            }
            catch(PathTooLongException exception)
            {
                throw new FileSystemIOException("Unable to set FileInfo for file : " + this.FullName, null, exception);
            }
        }

        /// <summary>
        /// Initializes an instance of the DiskFile class from a System.IO.FileInfo object.
        /// </summary>
        /// <param name="info">System.IO.FileInfo referring to the file that this instance
        /// should represent.</param>
        internal DiskFile(FileInfo info)
        {
            // Check for null arguments
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Store the file's name and full name
            m_fullName = info.FullName;
            // The FileInfo is trusted as given: no invalid character or whitespace checks are
            // applied on this internal path.
            m_name = info.Name;

            // Set the FileInfo
            this.SetFileInfo(info);
        }

        #region AbstractFile Members

        /// <summary>
        /// Gets or sets the file's name. Setting it renames the physical file.
        /// </summary>
        protected override string DoName
        {
            get
            {
                return m_name;
            }
            set
            {
                // Renaming to the current name does nothing and does not touch the disk.
                if (value ==  this.Name)
                    return;

                string parentPath = string.Empty;
                try
                {
                    // A null parent, as for a root path, becomes an empty string, so the new name
                    // would then be used as a relative path.
                    parentPath = StringCheck.ReplaceNull(Path.GetDirectoryName(m_fullName));
                }
                catch(PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("The parent's full name is too long for file : " + m_fullName, null, pathTooLongEx);
                }

                // The separator is added once so that parentPath + value forms a valid path
                // whether or not the parent already ended with one.
                if (!parentPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    parentPath += Path.DirectorySeparatorChar.ToString();

                m_info.Refresh();
                // When the file does not exist, only the in-memory name changes, so an item that
                // is not yet created can be renamed before DoCreate.
                if (m_info.Exists)
                {
                    try
                    {
                        //Perform the move
                        m_info.MoveTo(parentPath + value);
                    }
                    catch (FileNotFoundException)
                    {
                        // The file probably existed when .Refresh() was called
                        // but was deleted/moved before .MoveTo() was called.
                    }
                    catch (IOException)
                    {
                        // Any other IOException from the move, not only a name clash, is reported
                        // as the target already existing.
                        throw new ItemAlreadyExistsException(this);
                    }
                }

                //Update the item's info
                m_fullName = parentPath + value;

                //Change the name
                m_name = value;
                try
                {
                    // This also re-reads the cache from the disk under the new name; if the move
                    // was skipped, it reads whatever now sits at that path.
                    this.SetFileInfo(new FileInfo(m_fullName));
                }
                catch (PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("Unable to set FileInfo for file : " + this.FullName, null, pathTooLongEx);
                }
            }
        }

        /// <summary>
        /// Gets the disk file's full path name
        /// </summary>
        protected override string DoFullName
        {
            get
            {
                return m_fullName;
            }
        }

        /// <summary>
        /// Gets/sets a file's attributes as a bitfield
        /// </summary>
        protected override FileAttributes DoAttributes
        {
            get
            {
                // Values are read once and kept until DoRefresh clears the flags; a missing file
                // leaves the flag false so the next read tries the disk again.
                if (!m_knowsAttributes)
                {
                    // Refresh the file's attributes
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the file's attributes
                            m_attributes = m_info.Attributes;
                            m_knowsAttributes = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The file probably existed when .Refresh() was called
                            // but was deleted/moved before .Attributes was called.
                        }
                    }
                }

                // Return the attributes that we know for sure
                return m_attributes;
            }
            // The value is cached even when the file does not exist, so DoCreate can apply it when
            // the file is made.
            set
            {
                // Refresh the file's attributes
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the file's attributes
                        m_info.Attributes = (System.IO.FileAttributes)value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The file probably existed when .Refresh() was called
                        // but was deleted/moved before .Attributes was called.
                    }
                }

                // Store the attributes that we now know for sure
                m_attributes = value;
                m_knowsAttributes = true;
            }
        }

        /// <summary>
        /// Gets a file's creation date and time
        /// </summary>
        protected override DateTime DoCreationDateTime
        {
            get
            {
                if (!m_knowsCreationTime)
                {
                    // Refresh the file's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the file's creation time
                            m_creationTime = m_info.CreationTime;
                            m_knowsCreationTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The file probably existed when .Refresh() was called
                            // but was deleted/moved before .CreationTime was called.
                        }
                    }
                }

                // Return the creation time that we know for sure
                return m_creationTime;
            }
            // When the file is missing, the time is only cached and written later by DoCreate; a
            // value of DateTime.MinValue there means "not set".
            set
            {
                // Refresh the file's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the file's creation time
                        m_info.CreationTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The file probably existed when .Refresh() was called
                        // but was deleted/moved before .CreationTime was called.
                    }
                }

                // Store the creation time that we now know for sure
                m_creationTime = value;
                m_knowsCreationTime = true;
            }
        }

        /// <summary>
        /// Gets or sets a file's last modification date and time
        /// </summary>
        protected override DateTime DoLastWriteDateTime
        {
            get
            {
                if (!m_knowsLastWriteTime)
                {
                    // Refresh the file's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the file's last write time
                            m_lastWriteTime = m_info.LastWriteTime;
                            m_knowsLastWriteTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The file probably existed when .Refresh() was called
                            // but was deleted/moved before .LastWriteTime was called.
                        }
                    }
                }

                // Return the last write time that we know for sure
                return m_lastWriteTime;
            }
            set
            {
                // Refresh the file's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the file's last write time
                        m_info.LastWriteTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The file probably existed when .Refresh() was called
                        // but was deleted/moved before .LastWriteTime was called.
                    }
                }

                // Store the last write time that we now know for sure
                m_lastWriteTime = value;
                m_knowsLastWriteTime = true;
            }
        }

        /// <summary>
        /// Gets or sets a file's last access date and time
        /// </summary>
        protected override DateTime DoLastAccessDateTime
        {
            get
            {
                if (!m_knowsLastAccessTime)
                {
                    // Refresh the file's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the file's last access time
                            m_lastAccessTime = m_info.LastAccessTime;
                            m_knowsLastAccessTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The file probably existed when .Refresh() was called
                            // but was deleted/moved before .LastAccessTime was called.
                        }
                    }
                }

                // Return the last access time that we know for sure
                return m_lastAccessTime;
            }
            set
            {
                // Refresh the file's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the file's last access time
                        m_info.LastAccessTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The file probably existed when .Refresh() was called
                        // but was deleted/moved before .LastAccessTime was called.
                    }
                }

                // Store the last access time that we now know for sure
                m_lastAccessTime = value;
                m_knowsLastAccessTime = true;
            }
        }

        /// <summary>
        /// Gets a file's parent folder
        /// </summary>
        protected override AbstractFolder DoParentFolder
        {
            get
            {
                // A new DiskFolder is built on every call, so two reads return distinct objects
                // for the same folder.
                return new DiskFolder(m_info.Directory);
            }
        }

        /// <summary>
        /// Gets a file's filesystem's root folder
        /// </summary>
        protected override AbstractFolder DoRootFolder
        {
            get
            {
                // The root is rebuilt from the disk path on every call, in the same way as the
                // parent folder.
                return new DiskFolder(m_info.Directory.Root);
            }
        }

        /// <summary>
        /// Gets whether the file exists physically in the file system
        /// </summary>
        protected override bool DoExists
        {
            get
            {
                // This always goes to the disk and never uses the cached flags.
                m_info.Refresh();
                return m_info.Exists;
            }
        }

        /// <summary>
        /// Gets a file's size in bytes
        /// </summary>
        protected override Int64 DoSize
        {
            get
            {
                if (!m_knowsSize)
                {
                    // Refresh the file's status
                    m_info.Refresh();

                    // Unlike the dates and attributes, size has no cached default for a missing
                    // file: reading it throws instead of returning 0.
                    if (!m_info.Exists)
                    {
                        throw new ItemDoesNotExistException(this);
                    }

                    try
                    {
                        // Ask for the file's size
                        m_size = m_info.Length;
                        m_knowsSize = true;
                    }
                    catch (FileNotFoundException exception)
                    {
                        throw new ItemDoesNotExistException(this, exception);
                    }
                }

                // Return the size that we know for sure
                return m_size;
            }
        }

        /// <summary>
        /// Gets the batch updateable interface.
        /// </summary>
        protected override IBatchUpdateable BatchUpdateable
        {
            get
            {
                // Null means this item offers no batch updates.
                return null;
            }
        }

        /// <summary>
        /// Reinitializes any state that the underlying physical media knows.
        /// </summary>
        /// <param name="session">The Session from which the DoRefresh is called.</param>
        protected override void DoRefresh(FileSystemEventsSession session)
        {
            // Force the ToString to read the file's attributes etc disk again
            // because it is even possible that a new file was moved over the exact full name
            // of this item.
            m_knowsAttributes = false;
            m_knowsCreationTime = false;
            m_knowsLastWriteTime = false;
            m_knowsLastAccessTime = false;
            // Clearing every flag makes the next read of each property go to the disk.
            m_knowsSize = false;
        }

        /// <summary>
        /// Deletes the disk file
        /// </summary>
        protected internal override void DoDelete(FileSystemEventsSession session)
        {
            // Refresh the file's status
            m_info.Refresh();

            // Throw an exception if the file doesn't exists
            if (!m_info.Exists)
            {
                throw new ItemDoesNotExistException(this);
            }

            // Throw an exception if the file is read only
            if ((m_info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                throw new ItemIsReadOnlyException(this);
            }

            try
            {
                // Try to delete the file
                m_info.Delete();
            }
            catch (Exception exception)
            {
                // Every failure is reported as "in use", though the inner exception may have
                // another cause.
                throw new FileSystemException(
                    "The file could not be deleted because it is currently in use.",
                    this,
                    exception
                    );
            }

            // Update the item's properties to blank values
            m_creationTime = DateTime.MinValue;
            // After deletion the blank values are marked known so reads return them without
            // touching the disk; size is left unknown so reading it checks the disk and throws.
            m_knowsCreationTime = true;
            m_lastAccessTime = DateTime.MinValue;
            m_knowsLastAccessTime = true;
            m_lastWriteTime = DateTime.MinValue;
            m_knowsLastWriteTime = true;

            // Update the item's properties to blank values
            m_attributes = FileAttributes.Normal;
            m_knowsAttributes = true;

            m_size = 0;
            m_knowsSize = false;
        }

        /// <summary>
        /// Opens a read-only stream to the file item
        /// </summary>
        protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
        {
            // Refresh the file item info
            m_info.Refresh();

            // Throw an exception if the file doesn't exists
            if (!m_info.Exists)
            {
                throw new ItemDoesNotExistException(this);
            }

            try
            {
                // Open the file with the requested sharing
                return m_info.Open(FileMode.Open, FileAccess.Read, share);
            }
            catch (IOException exception)
            {
                throw new FileSystemIOException("The file item could not be opened for reading.", this, exception);
            }
        }

        /// <summary>
        /// Opens a write-only stream to the file item
        /// </summary>
        protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
        {
            // Refresh the file item info
            m_info.Refresh();

            // Throw an exception if the file doesn't exists
            if (!m_info.Exists)
            {
                throw new ItemDoesNotExistException(this);
            }

            // Throw an exception if the file is read only
            if ((m_info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                throw new ItemIsReadOnlyException(this);
            }

            try
            {
                // The size is cleared before opening because any write stream can change the
                // file's length.
                m_knowsSize = false;

                // Open the file for writing
                if (overwrite)
                {
                    // FileMode.Create truncates an existing file to zero length.
                    return m_info.Open(FileMode.Create, FileAccess.Write, share);
                }
                else
                {
                    Stream writeStream = m_info.Open(FileMode.Open, FileAccess.Write, share);

                    try
                    {
                        // Appending is done by seeking to the end; for a stream that cannot seek,
                        // this falls back to opening the file again in Append mode.
                        writeStream.Seek(0, SeekOrigin.End);
                        return writeStream;
                    }
                    catch
                    {
                        writeStream.Close();
                        // Append mode on a write-only handle also places writes at the end, so
                        // both branches give the same behaviour.
                        return m_info.Open(FileMode.Append, FileAccess.Write, share);
                    }
                }
                
            }
            catch (IOException exception)
            {
                throw new FileSystemIOException("The file item could not be opened for writing.", this, exception);
            }
        }

        /// <summary>
        /// Programmatic creation of the file in the file system, using
        /// the values stored in internal fields of the file item, ex.
        /// using parameters from the user (public members).
        /// </summary>
        protected internal override void DoCreate(FileSystemEventsSession session)
        {
            // Refresh the interactive source info object
            m_info.Refresh();

            if (m_info.Exists)
                throw new ItemAlreadyExistsException(this);

            bool fileCreated = false;

            try
            {
                // Create disk file and close it immediately
                m_info.Create().Close();
                // Mono keeps the FileInfo's "missing" state until refreshed, and then refuses the setters below.
                m_info.Refresh();
                fileCreated = true;

                // We don't want the file's creation/modification/access time to
                // be changed to the current date and time as a result of changing
                // its attributes to read-only, so we first write these values.
                if (m_creationTime != DateTime.MinValue)
                {
                    m_info.CreationTime = m_creationTime;
                    m_knowsCreationTime = true;
                }
                else
                    m_knowsCreationTime = false;

                if (m_lastWriteTime != DateTime.MinValue)
                {
                    m_info.LastWriteTime = m_lastWriteTime;
                    m_knowsLastWriteTime = true;
                }
                else
                    m_knowsLastWriteTime = false;

                if (m_lastAccessTime != DateTime.MinValue)
                {
                    m_info.LastAccessTime = m_lastAccessTime;
                    m_knowsLastAccessTime = true;
                }
                else
                    m_knowsLastAccessTime = false;

                // We set the attributes after the file has been created
                try
                {
                    // The cached attributes come from the setter or the default Normal, so a file
                    // that was never given attributes is created as Normal.
                    m_info.Attributes = m_attributes;
                    m_knowsAttributes = true;
                }
                catch (System.ArgumentException)
                {
                    // Do Nothing: the attribute was invalid but the file
                    // has still been created.
                    m_knowsAttributes = false;
                }

                // A newly-created file has a zero size
                m_size = 0;
                m_knowsSize = true;

            }
            catch (Exception exception)
            {
                // Try to destroy the file
                try
                {
                    // The partly created file is removed only when this call made it, so a failure
                    // never deletes a file that existed before.
                    if (fileCreated)
                        m_info.Delete();
                }
                catch
                {
                    // Ignore any failures to do this rollback
                }

                throw new FileSystemException(
                    "The physical file represented by the item could not be created.",
                    this, exception);
            }
        }

        /// <summary>
        /// Checks if the file item is the same as another.
        /// It will not check if the item are referencing in the same tree, just
        /// if they are referencing the same element.
        /// </summary>
        /// <param name="target">The item to check against</param>
        /// <returns>Wether the both item are identical.</returns>
        public override bool IsSameAs(FileSystemItem target)
        {
            if (target == null)
                return false;

            // Paths are compared with ordinal, case-sensitive equality, so two different spellings
            // of the same file compare as different.
            return (target is DiskFile) && (this.m_fullName == target.FullName);
        }

        #endregion

        /// <summary>
        /// A path that starts with a separator counts as not rooted here, even though it is
        /// drive-relative on Windows.
        /// </summary>
        protected override bool IsPathRooted(string path)
        {
            // Translate the possible alternate directory separator char in the entire path
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return false;
            }
            else
            {
                try
                {
                    // A root such as "C:" or a UNC share gives a non-empty result and so counts as
                    // rooted.
                    string pathRoot = StringCheck.ReplaceNull(Path.GetPathRoot(path));

                    return pathRoot.Length != 0;
                }
                catch (PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("The root path is too long for path : " + path, null, pathTooLongEx);
                }
            }
        }

        /// <summary>
        /// Sets and decorates the file info member.
        /// </summary>
        /// <param name="info">The new file info member.</param>
        private void SetFileInfo(FileInfo info)
        {
            // Every cached field is replaced or marked unknown here, so values from a previous
            // path do not carry over after a rename.
            m_info = info;

            // Check if the disk file exists
            if (m_info.Exists)
            {
                // Update the container's status fields
                m_attributes = m_info.Attributes;
                m_knowsAttributes = true;
                m_creationTime = m_info.CreationTime;
                m_knowsCreationTime = true;
                m_lastAccessTime = m_info.LastAccessTime;
                m_knowsLastAccessTime = true;
                m_lastWriteTime = m_info.LastWriteTime;
                m_knowsLastWriteTime = true;
                // Size is cached here only for an existing file; the else branch leaves the old
                // m_size but marks it unknown.
                m_size = m_info.Length;
                m_knowsSize = true;
            }
            else
            {
                // If it doesn't exists, we don't know any of its attribute
                m_knowsAttributes = false;
                m_knowsCreationTime = false;
                m_knowsLastAccessTime = false;
                m_knowsLastWriteTime = false;
                m_knowsSize = false;
            }
        }

    }
}
