using System;
using System.IO;

using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.FileSystem
{
    /// <summary>
    /// This class encapsulates a folder on the physical computer disk
    /// It can also manage childrens.
    /// </summary>
    public class DiskFolder : AbstractFolder
    {
        /// <summary>
        /// Privately stores the physical disk folder's name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Privately stores the physical disk folder's full name
        /// </summary>
        private string m_fullName;

        /// <summary>
        /// Privately stores the physical disk folder's full name as used by the IO subsystem
        /// </summary>
        private string m_fullNameForIO;

        /// <summary>
        /// Privately stores the folder's attributes in "raw" format
        /// </summary>
        private FileAttributes m_attributes = FileAttributes.Directory | FileAttributes.Normal;
        /// <summary>
        /// Indicates if we know the attributes of the folder in the filesystem
        /// </summary>
        private bool m_knowsAttributes;

        /// <summary>
        /// Privately stores the physical disk folder's creation time
        /// </summary>
        private DateTime m_creationTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the creation time of the folder in the filesystem
        /// </summary>
        private bool m_knowsCreationTime;

        /// <summary>
        /// Privately stores the physical disk folder's last write time
        /// </summary>
        private DateTime m_lastWriteTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the last write time of the folder in the filesystem
        /// </summary>
        private bool m_knowsLastWriteTime;

        /// <summary>
        /// Privately stores the physical disk folder's last access time
        /// </summary>
        private DateTime m_lastAccessTime = DateTime.MinValue;
        /// <summary>
        /// Indicates if we know the last access time of the folder in the filesystem
        /// </summary>
        private bool m_knowsLastAccessTime;

        /// <summary>
        /// Privately stores the System.IO.DirectoryInfo class that helps managing the underlying physical file
        /// </summary>
        private DirectoryInfo m_info;

        /// <summary>
        /// Initializes a new instance of the DiskFolder class.
        /// </summary>
        /// <param name="folderName">A string that contains the full path of the folder that the DiskFolder
        /// object will represent. Path can represent either a relative path (ex. "Folder1\Folder2\Folder3") or
        /// an absolute path (ex. "C:\Folder1\Folder2\Folder3").</param>
        public DiskFolder(string folderName)
        {
            // Prepare the folder name
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }

            // Trailing whitespace is removed first, so a name of only spaces is rejected as empty.
            folderName = folderName.TrimEnd(new char[0]);
            if (folderName.Length == 0)
            {
                throw new ArgumentException(
                    "The folder name is empty or contains only whitespace.",
                    "folderName");
            }

            if (folderName.IndexOfAny(DiskFolder.InvalidChars) != -1)
            {
                throw new ArgumentException(
                    "The folder name contains invalid characters.",
                    "folderName");
            }

            // Translate the possible alternate directory separator char in the entire path
            folderName = folderName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            //Make sure the full name ends with a directory separator
            try
            {
                // Relative names are resolved against the current directory of the process.
                m_fullName = Path.GetFullPath(folderName);
            }
            catch(Exception exception)
            {
                // This helper is expected to throw; m_fullName stays null if it ever returned.
                ThrowException.ThrowArgumentException("The folder name is invalid.", "folderName", exception);
            }

            // m_fullName always ends with a separator, while m_fullNameForIO has none except at a
            // root.
            if (!m_fullName.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                m_fullName = m_fullName + Path.DirectorySeparatorChar.ToString();
            }
            
            //Make sure the path root ends with the separator char.
            string pathRoot = string.Empty;
            try
            {
                pathRoot = Path.GetPathRoot(m_fullName);
            }
            catch(PathTooLongException pathTooLongEx)
            {
                throw new FileSystemIOException("The folder's full name is too long for folder : " + this.FullName, null, pathTooLongEx);
            }

            // A root such as "C:" is given its separator so its length can be compared with
            // m_fullName, which always has one.
            if (!pathRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                pathRoot = pathRoot + Path.DirectorySeparatorChar.ToString();
            }

            // Determine if the folder represents the root
            if (m_fullName.Length == pathRoot.Length)
            {
                // NOTE: We do not strip away the trailing separator character for
                // root paths
                m_fullNameForIO = m_fullName;
                m_name = string.Empty;
                m_isRoot = true;
            }
            else
            {
                // Strip away the trailing separator character of the Full
                // Name
                m_fullNameForIO = m_fullName.TrimEnd(Path.DirectorySeparatorChar);

                //Store the folder name
                m_name = StringCheck.ReplaceNull(Path.GetFileName(m_fullNameForIO));
            }

            // Fill the DirectoryInfo
            try
            {
                this.SetDirectoryInfo(new DirectoryInfo(m_fullNameForIO));
            }
            catch (PathTooLongException pathTooLongEx)
            {
                throw new FileSystemIOException("Unable to set DirectoryInfo for folder : " + this.FullName, null, pathTooLongEx);
            }
        }

        /// <summary>
        /// Initializes an instance of the DiskFolder class from a System.IO.DirectoryInfo object.
        /// </summary>
        /// <param name="info">System.IO.DirectoryInfo referring to the folder that this instance
        /// should represent.</param>
        internal DiskFolder(DirectoryInfo info)
        {
            // Check for null arguments
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Store the folder's full name
            m_fullNameForIO = info.FullName;
            // DirectoryInfo.FullName ends in a separator only for roots, so the two full names
            // differ except at a root.
            if (m_fullNameForIO.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                m_fullName = m_fullNameForIO;
            }
            else
            {
                m_fullName = m_fullNameForIO + Path.DirectorySeparatorChar.ToString();
            }

            // Determine whether or not the given directory info represents
            // the root folder of the file system.
            m_isRoot = (info.Parent == null);

            // Store the folder's name
            if (!m_isRoot)
                m_name = info.Name;

            // Fill the DirectoryInfo
            this.SetDirectoryInfo(info);
        }

        #region AbstractFolder Members

        /// <summary>
        /// Gets or sets the folder's name. Setting it renames the physical folder.
        /// </summary>
        protected override string DoName
        {
            get
            {
                return m_name;
            }
            set
            {
                // Renaming to the current name does nothing.
                if (value == this.Name)
                    return;

                string parentPath = string.Empty;
                try
                {
                    // m_fullNameForIO is used here because the trailing separator in m_fullName
                    // would make the folder itself be taken as the parent.
                    parentPath = StringCheck.ReplaceNull(Path.GetDirectoryName(m_fullNameForIO));
                }
                catch (PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("The parent folder full name is too long for folder : " + this.m_fullNameForIO, null, pathTooLongEx);
                }
                if (!parentPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    parentPath += Path.DirectorySeparatorChar.ToString();

                m_info.Refresh();
                // A folder that does not exist is renamed only in memory.
                if (m_info.Exists)
                {
                    try
                    {
                        //Perform the move
                        m_info.MoveTo(parentPath + value);
                    }
                    catch (FileNotFoundException)
                    {
                        // The folder probably existed when .Refresh() was called
                        // but was deleted/moved before .MoveTo() was called.
                    }
                    catch (IOException)
                    {
                        // Any IOException from the move is reported as the target already
                        // existing.
                        throw new ItemAlreadyExistsException(this);
                    }

                }
                //Update the item's info
                m_fullName = parentPath + value + Path.DirectorySeparatorChar.ToString();
                m_fullNameForIO = parentPath + value;

                //Change the name
                m_name = value;
                try
                {
                    this.SetDirectoryInfo(new DirectoryInfo(m_fullNameForIO));
                }
                catch (PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("Unable to set DirectoryInfo for folder : " + this.FullName, null, pathTooLongEx);
                }
            }
        }

        /// <summary>
        /// Gets the folder's full name on the disk
        /// </summary>
        protected override string DoFullName
        {
            get
            {
                return m_fullName;
            }
        }

        /// <summary>
        /// Gets/Sets the Folder's file attributes
        /// </summary>
        protected override FileAttributes DoAttributes
        {
            get
            {
                // Values are read once and kept until DoRefresh clears the flags.
                if (!m_knowsAttributes)
                {
                    // Refresh the folder's attributes
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the folder's attributes
                            m_attributes = m_info.Attributes;
                            m_knowsAttributes = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The folder probably existed when .Refresh() was called
                            // but was deleted/moved before .Attributes was called.
                        }
                    }
                }

                // Return the attributes that we know for sure
                return m_attributes;
            }
            set
            {
                // Refresh the folder's attributes
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the folder's attributes
                        m_info.Attributes = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The folder probably existed when .Refresh() was called
                        // but was deleted/moved before .Attributes was called.
                    }
                }

                // Store the attributes that we now know for sure
                m_attributes = value;
                m_knowsAttributes = true;
            }
        }

        /// <summary>
        /// Gets or sets a folder's creation date and time
        /// </summary>
        protected override DateTime DoCreationDateTime
        {
            get
            {
                if (!m_knowsCreationTime)
                {
                    // Refresh the folder's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the folder's creation time
                            m_creationTime = m_info.CreationTime;
                            m_knowsCreationTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The folder probably existed when .Refresh() was called
                            // but was deleted/moved before .CreationTime was called.
                        }
                    }
                }

                // Return the creation time that we know for sure
                return m_creationTime;
            }
            // Unlike DiskFile, folder time setters also turn other IO errors into
            // FileSystemIOException.
            set
            {
                // Refresh the folder's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the folder's creation time
                        m_info.CreationTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The folder probably existed when .Refresh() was called
                        // but was deleted/moved before .CreationTime was called.
                    }
                    catch (PathTooLongException pathTooLongEx)
                    {
                        throw new FileSystemIOException("The folder's full name is too long for folder : " + this.FullName, null, pathTooLongEx);
                    }
                    catch (IOException exception)
                    {
                        throw new FileSystemIOException("The folder's CreationDateTime could not be changed because it is currently in use.",
                            this, exception);
                    }
                }

                // Store the creation time that we now know for sure
                m_creationTime = value;
                m_knowsCreationTime = true;
            }
        }

        /// <summary>
        /// Gets or sets a folder's last modification date and time
        /// </summary>
        protected override DateTime DoLastWriteDateTime
        {
            get
            {
                if (!m_knowsLastWriteTime)
                {
                    // Refresh the folder's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the folder's last write time
                            m_lastWriteTime = m_info.LastWriteTime;
                            m_knowsLastWriteTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The folder probably existed when .Refresh() was called
                            // but was deleted/moved before .LastWriteTime was called.
                        }
                    }
                }

                // Return the last write time that we know for sure
                return m_lastWriteTime;
            }
            set
            {
                // Refresh the folder's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the folder's last write time
                        m_info.LastWriteTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The folder probably existed when .Refresh() was called
                        // but was deleted/moved before .LastWriteTime was called.
                    }
                    catch (PathTooLongException pathTooLongEx)
                    {
                        throw new FileSystemIOException("The folder's full name is too long for folder : " + this.FullName, null, pathTooLongEx);
                    }
                    catch (IOException exception)
                    {
                        throw new FileSystemIOException("The folder's LastWriteDateTime could not be changed because it is currently in use.",
                            this, exception);
                    }
                }

                // Store the last write time that we now know for sure
                m_lastWriteTime = value;
                m_knowsLastWriteTime = true;
            }
        }

        /// <summary>
        /// Gets or sets a folder's last access date and time
        /// </summary>
        protected override DateTime DoLastAccessDateTime
        {
            get
            {
                if (!m_knowsLastAccessTime)
                {
                    // Refresh the folder's status
                    m_info.Refresh();

                    if (m_info.Exists)
                    {
                        try
                        {
                            // Ask for the folder's last access time
                            m_lastAccessTime = m_info.LastAccessTime;
                            m_knowsLastAccessTime = true;
                        }
                        catch (FileNotFoundException)
                        {
                            // The folder probably existed when .Refresh() was called
                            // but was deleted/moved before .LastAccessTime was called.
                        }
                    }
                }

                // Return the last access time that we know for sure
                return m_lastAccessTime;

            }
            set
            {
                // Refresh the folder's status
                m_info.Refresh();

                if (m_info.Exists)
                {
                    try
                    {
                        // Set the folder's last access time
                        m_info.LastAccessTime = value;
                    }
                    catch (FileNotFoundException)
                    {
                        // The folder probably existed when .Refresh() was called
                        // but was deleted/moved before .LastAccessTime was called.
                    }
                    catch (PathTooLongException pathTooLongEx)
                    {
                        throw new FileSystemIOException("The folder's full name is too long for folder : " + this.FullName, null, pathTooLongEx);
                    }
                    catch (IOException exception)
                    {
                        throw new FileSystemIOException("The folder's LastAccessDateTime could not be changed because it is currently in use.",
                            this, exception);
                    }
                }

                // Store the last access time that we now know for sure
                m_lastAccessTime = value;
                m_knowsLastAccessTime = true;
            }
        }

        /// <summary>
        /// Gets the folder's parent
        /// </summary>
        protected override AbstractFolder DoParentFolder
        {
            get
            {
                // For a root, Parent is null and the internal constructor throws
                // ArgumentNullException.
                return new DiskFolder(m_info.Parent);
            }
        }

        /// <summary>
        /// Gets the file system's root folder. The root folder is
        /// an item that exposes if it is root through the IsRoot property.
        /// </summary>
        protected override AbstractFolder DoRootFolder
        {
            get
            {
                return new DiskFolder(m_info.Root);
            }
        }

        /// <summary>
        /// Gets a value indicating if the folder exists in the file system (virtual or physical)
        /// </summary>
        protected override bool DoExists
        {
            get
            {
                m_info.Refresh();
                // This always queries the disk.
                return m_info.Exists;
            }
        }

        /// <summary>
        /// Gets the batch updateable interface.
        /// </summary>
        protected override IBatchUpdateable BatchUpdateable
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a list of the folders and files directly contained
        /// physically in the folder item
        /// </summary>
        protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
        {
            // Refresh the folder item info
            m_info.Refresh();

            // Throw an exception if the folder doesn't exists
            if (!m_info.Exists)
            {
                throw new ItemDoesNotExistException(this);
            }

            // Folders and files are read in two separate calls, so changes on the disk between
            // them can make the list inconsistent.
            DirectoryInfo[] subDirectoriesInfo = m_info.GetDirectories();
            FileInfo[] subFilesInfo = m_info.GetFiles();

            int folderCount = subDirectoriesInfo.Length;
            // Folders take the first folderCount slots and files follow them in the array.
            FileSystemItem[] subItems = new FileSystemItem[folderCount + subFilesInfo.Length];

            // Add all sub-directories first
            for (int i = 0; i < folderCount; i++)
            {
                subItems[i] = new DiskFolder(subDirectoriesInfo[i]);
            }

            // And then, all sub-files
            for (int i = 0; i < subFilesInfo.Length; i++)
            {
                subItems[folderCount + i] = new DiskFile(subFilesInfo[i]);
            }

            return subItems;
        }

        /// <summary>
        /// Delete the physical folder represented by the instance, failures
        /// of deletion are reported by exceptions.
        /// This method is only called if the item is already attached to a folder.
        /// </summary>
        protected internal override void DoDelete(FileSystemEventsSession session)
        {
            // Refresh the folder's status
            m_info.Refresh();

            // Throw an exception if the folder doesn't exists
            if (!m_info.Exists)
            {
                throw new ItemDoesNotExistException(this);
            }

            // Throw an exception if the folder is read only
            if ((m_info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                throw new ItemIsReadOnlyException(this);
            }

            try
            {
                // Try to delete the folder
                m_info.Delete();
            }
            catch (Exception exception)
            {
                throw new FileSystemException(
                    "The file could not be deleted because it is currently in use.",
                    this,
                    exception
                    );
            }

            //Update the item's properties to blank (non-existing) values
            m_creationTime = DateTime.MinValue;
            m_knowsCreationTime = true;
            m_lastAccessTime = DateTime.MinValue;
            m_knowsLastAccessTime = true;
            m_lastWriteTime = DateTime.MinValue;
            m_knowsLastWriteTime = true;

            //Update the item's properties to blank values
            m_attributes = FileAttributes.Directory | FileAttributes.Normal;
            m_knowsAttributes = true;
        }

        /// <summary>
        /// Create the physical folder represented by the instance, failures
        /// of creation are reported by exceptions.
        /// This method is only called if the item is already attached to a folder.
        /// </summary>
        protected internal override void DoCreate(FileSystemEventsSession session)
        {
            // Refresh the DiskFolder object
            m_info.Refresh();

            if (m_info.Exists)
                throw new ItemAlreadyExistsException(this);

            bool folderCreated = false;

            try
            {
                // Create also makes any missing parent folders; only the final folder is removed
                // on rollback.
                m_info.Create();
                folderCreated = true;

                // We don't want the folder's creation/modification/access time to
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

                // We set the attributes after the folder has been created
                try
                {
                    // Any failure, not only ArgumentException, is ignored here and leaves the
                    // attributes unknown.
                    m_info.Attributes = m_attributes;
                    m_knowsAttributes = true;
                }
                catch
                {
                    // Do Nothing: the attribute was invalid but the folder
                    // has still been created.
                    m_knowsAttributes = false;
                }
            }
            catch (Exception exception)
            {
                // Try to destroy the folder
                try
                {
                    if (folderCreated)
                        m_info.Delete();
                }
                catch
                {
                    // Ignore any failures to do this rollback
                }

                throw new FileSystemException(
                    "The physical folder represented by the item could not be created.",
                    this, exception);
            }
        }

        /// <summary>
        /// Reinitializes any state that the underlying physical media knows.
        /// </summary>
        /// <param name="session">The Session from which the DoRefresh is called.</param>
        protected override void DoRefresh(FileSystemEventsSession session)
        {
            // Force the ToString to read the folder's attributes etc disk again
            // because it is even possible that a new file was moved over the exact full name
            // of this item.
            m_knowsAttributes = false;
            m_knowsCreationTime = false;
            m_knowsLastWriteTime = false;
            // Folders keep no size, so only four flags are cleared.
            m_knowsLastAccessTime = false;
        }

        /// <summary>
        /// From a known parent item (this), find a given file (only)
        /// BE CAREFUL: The item returned may not exist at all phisycally
        /// </summary>
        protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
        {
            // Attached item path to current folder path
            return new DiskFile(this.FullName + fileName);
        }

        /// <summary>
        /// From a known parent item (this), find a given folder (only)
        /// BE CAREFUL: The item returned may not exist at all phisycally
        /// </summary>
        protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
        {
            // Attached item path to current folder path
            return new DiskFolder(this.FullName + folderName);
        }

        /// <summary>
        /// Checks if the folder item is the same as another.
        /// It will not check if the item are referencing in the same tree, just
        /// if they are referencing the same element.
        /// </summary>
        /// <param name="target">The item to check against</param>
        /// <returns>Wether the both item are identical.</returns>
        protected override bool IsSameAs(FileSystemItem target)
        {
            if (target == null)
                return false;

            // Case-sensitive ordinal comparison of full names that all end with a separator.
            return (target is DiskFolder) && (this.FullName == target.FullName);
        }

        #endregion

        protected override bool IsPathRooted(string path)
        {
            // Translate the possible alternate directory separator char in the entire path
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // A path that starts with a separator is treated as not rooted.
            if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return false;
            }
            else
            {
                try
                {
                    string pathRoot = StringCheck.ReplaceNull(Path.GetPathRoot(path));

                    return pathRoot.Length != 0;
                }
                catch (PathTooLongException pathTooLongEx)
                {
                    throw new FileSystemIOException("The folder's full name is too long for folder : " + path, null, pathTooLongEx);
                }
            }
        }

        /// <summary>
        /// Sets and decorates the directory info member.
        /// </summary>
        /// <param name="info">The new directory info member.</param>
        private void SetDirectoryInfo(DirectoryInfo info)
        {
            // Each cached field is either replaced or marked unknown.
            m_info = info;

            // Check if the disk folder exists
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
            }
            else
            {
                // If it doesn't exists, we don't know any of its attribute
                m_knowsAttributes = false;
                m_knowsCreationTime = false;
                m_knowsLastAccessTime = false;
                m_knowsLastWriteTime = false;
            }
        }
    }
}
