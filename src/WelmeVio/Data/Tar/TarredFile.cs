/*
 * Presents one file entry inside a tar archive as an AbstractFile. The public constructors
 * validate and normalise the entry path, then get a TarStorageHandler for the archive file; the
 * internal constructor takes a handler that is already in use. Most members take a
 * TarStorageItemHandlerToken for m_fullName in a using block, read or write the item handler
 * through it, and dispose it at once. Navigation builds TarArchive and TarredFolder objects over
 * the same handler, so entries of one archive share its state. Most failures pass through
 * PrepareException, which turns them into file-system exceptions tied to this entry or to the
 * archive file.
 */
using System;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Storage;
using WelmeVio.Data.Utils.Strings;



namespace WelmeVio.Data.Tar
{
	public class TarredFile : AbstractFile {
        /// <summary>
        /// Convenience overload that uses FileSystemEvents.Empty and passes null user data to the
        /// full constructor.
        /// </summary>
        public TarredFile(AbstractFile tarFile, string fileName) : this(FileSystemEvents.Empty, null, tarFile, fileName) {
        }

        /// <summary>
        /// The checks run in this order: null, empty, trim, whitespace-only, invalid characters,
        /// separator conversion, trailing separator, then a leading separator is added. For
        /// example, "docs/a.txt " on Windows becomes "docs\a.txt" and then "\docs\a.txt". Only
        /// trailing whitespace is trimmed; leading spaces stay part of the name.
        /// </summary>
        public TarredFile(FileSystemEvents events, object userData,
                          AbstractFile tarFile, string fileName) {
            if (tarFile == null) {
                throw new ArgumentNullException("tarFile");
            }
            if (fileName == null) {
                throw new ArgumentNullException("fileName");
            }
            if (fileName.Length == 0) {
                throw new ArgumentException("The fileName cannot be empty.", "fileName");
            }

            // remove trailing whitespaces
            fileName = fileName.TrimEnd();

            if (fileName.Length == 0) {
                throw new ArgumentException("The file name is empty or contains only whitespace.", "fileName");
            }
            // InvalidChars is checked before '/' is converted, so the forward slash has to be
            // allowed there for "docs/a.txt" to reach the conversion.
            if (fileName.IndexOfAny(InvalidChars) != -1) {
                throw new ArgumentException("The file name contains invalid characters.", "fileName");
            }

            // Convert any alternate separators into normal separators.
            fileName = fileName.Replace('/', Path.DirectorySeparatorChar);

            // validation...
            if (fileName.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                // A name such as "docs/" ends with a separator after conversion and is rejected,
                // because this class only models files and never folders.
                throw new ArgumentException("The file name represents a folder.", "fileName");
            }

            // fully qualify the file name...
            if (!fileName.StartsWith(Path.DirectorySeparatorChar.ToString())) {
                // A relative name such as "a.txt" becomes "\a.txt" on Windows. Every name built by
                // these public constructors therefore starts with a separator, which the parent
                // lookup and IsSameAs comparisons depend on.
                fileName = Path.DirectorySeparatorChar + fileName;
            }

            // create the session
            FileSystemEventsSession session = events.CreateSession(this, userData);
            // The session is created before the handler lookup because GetStorageHandler needs it.
            // m_fullName is assigned only after the handler is found, so a failure never leaves a
            // name without a handler.
            try {
                // create the handler
                m_handler = TarStorageHandler.GetStorageHandler(session, tarFile);

                // setup the file name
                m_fullName = fileName;
            } catch (Exception except) {
                // The archive file, not this entry, is attached to the exception, because the
                // entry has no handler yet and cannot describe itself.
                throw PrepareException(except, tarFile);
            }
        }

        /// <summary>
        /// Used when a handler already exists. Unlike the public constructors, it does not trim,
        /// check or add a separator to fileName, so the caller must pass a full name that is
        /// already normalised.
        /// </summary>
        internal TarredFile(TarStorageHandler handler, string fileName) {
            if (handler == null) {
                throw new ArgumentNullException("handler");
            }
            if (fileName == null) {
                throw new ArgumentNullException("fileName");
            }

            try {
                // Make sure we've got a valid handler (perform the initial refresh).
                handler.Refresh(null);
            } catch (Exception except) {
                // Refresh runs before either field is assigned, so a handler that fails its first
                // refresh is reported against the archive's main file.
                throw PrepareException(except, handler.MainFile);
            }

            m_handler = handler;
            m_fullName = fileName;
        }


        /// <summary>
        /// Shared with every TarArchive, TarredFolder and TarredFile built for the same archive;
        /// IsSameAs compares it by reference.
        /// </summary>
        private TarStorageHandler m_handler;
        /// <summary>
        /// Full path of the entry inside the archive, using the platform separator. The DoName
        /// setter changes it after a successful rename.
        /// </summary>
        private string m_fullName = String.Empty;


        // ******************************************
        // Public Properties

		public int DeviceMajorNumber {
			// Each accessor below takes a new token for the current m_fullName. The using block
			// disposes the token before the value reaches the caller, even when the handler
			// throws.
			get {
				try {
					// The token is looked up by name on each access, so after a rename the next
					// call finds the entry under its new name.
					using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.DeviceMajorNumber;
					}
				} catch (Exception except) {
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Read-only, like DeviceMajorNumber; no setter is passed through to the item handler.
		/// </summary>
		public int DeviceMinorNumber {
			get {
				try {
					using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.DeviceMinorNumber;
					}
				} catch (Exception except) {
					throw PrepareException(except);
				}
			}
		}

        /// <summary>
        /// Setters use the same token pattern, so each assignment writes straight to the entry's
        /// header data in the handler.
        /// </summary>
        public int GroupID {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.GroupID;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.GroupID = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        public string GroupName {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.GroupName;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.GroupName = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

		/// <summary>
		/// Read-only; the entry type cannot be changed through this wrapper.
		/// </summary>
		public HeaderType HeaderType {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.HeaderType;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        /// <summary>
        /// Returns the archive file that contains this entry, not a file inside the archive.
        /// </summary>
        public override AbstractFile HostFile {
            get {
                try {
                    return m_handler.MainFile;
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        /// <summary>
        /// Read-only link target taken from the entry's header.
        /// </summary>
        public string LinkName {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.LinkName;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        public Permission Permissions {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.Permissions;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.Permissions = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        public int UserID {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.UserID;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.UserID = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        public string UserName {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.UserName;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.UserName = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }


        // ******************************************
        // Protected Properties

        protected override bool DoHasAttributes {
            get {
                return false;
            }
        }

        /// <summary>
        /// The getter returns Normal while DoHasAttributes reports false; only assignment throws
        /// FileSystemNotSupportedException.
        /// </summary>
        protected override FileAttributes DoAttributes {
            get {
                return FileAttributes.Normal;
            }
            set {
                throw new FileSystemNotSupportedException("A TarredFile does not support attributes.", this);
            }
        }

        protected override bool DoHasCreationDateTime {
            get {
                return false;
            }
        }

        /// <summary>
        /// DateTime.MinValue is the placeholder read value; setting it throws, like the other
        /// unsupported timestamps.
        /// </summary>
        protected override DateTime DoCreationDateTime {
            get {
                return DateTime.MinValue;
            }
            set {
                throw new FileSystemNotSupportedException("A TarredFile does not support a CreationDateTime.", this);
            }
        }

        /// <summary>
        /// Existence is decided by the item handler, so an entry can be created or deleted
        /// elsewhere through the shared handler and this value follows it.
        /// </summary>
        protected override bool DoExists {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.Exists;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override string DoFullName {
            get {
                try {
                    return m_fullName;
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override bool DoHasLastAccessDateTime {
            get {
                return false;
            }
        }

        /// <summary>
        /// Same contract as the creation time: MinValue on read, and an exception on write.
        /// </summary>
        protected override DateTime DoLastAccessDateTime {
            get {
                return DateTime.MinValue;
            }
            set {
                throw new FileSystemNotSupportedException("A TarredFile does not support a LastAccessDateTime.", this);
            }
        }

        /// <summary>
        /// Maps onto the entry's LastModifiedDateTime, the only timestamp this class can read and
        /// write.
        /// </summary>
        protected override DateTime DoLastWriteDateTime {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        return token.TarItemHandler.LastModifiedDateTime;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        token.TarItemHandler.LastModifiedDateTime = value;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override string DoName {
            get {
                try {
                    // For "\docs\a.txt", Path.GetFileName gives "a.txt"; ReplaceNull handles a
                    // null result from GetFileName.
                    return StringCheck.ReplaceNull(Path.GetFileName(m_fullName));
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
            set {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        // No separator is inserted, so the new path is correct only if
                        // ParentFullName ends with one, as in "\docs\" + "b.txt". The new name
                        // itself is not checked here the way the constructor checks names.
                        string destination = token.ItemHandler.ParentFullName + value;
                        // RenameTo goes through ItemHandler rather than TarItemHandler, which is
                        // the generic item interface on the same token.
                        token.ItemHandler.RenameTo(destination);

                        // The field changes only after RenameTo returns, so a failed rename leaves
                        // this object pointing at the old name.
                        m_fullName = destination;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override AbstractFolder DoParentFolder {
            get {
                try {
                    // Find out the parent folder's full name.
                    string parentFullName = StorageItemHandler.GetParentFullName(m_fullName);
                    // A parent name of length 1 is taken to be the bare root separator, so the
                    // archive itself is the parent. Any longer name becomes a TarredFolder over
                    // the same handler. A new object is built on each call.
                    if (parentFullName.Length == 1) {
                        return new TarArchive(m_handler);
                    } else {
                        return new TarredFolder(m_handler, parentFullName);
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override AbstractFolder DoRootFolder {
            get {
                try {
                    // The root is always the archive object for this handler, whatever the depth
                    // of the entry.
                    return new TarArchive(m_handler);
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }

        protected override long DoSize {
            get {
                try {
                    using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                        // Existence is checked first so that a missing entry reports
                        // ItemDoesNotExistException for this file instead of whatever Size would
                        // return.
                        if (!token.ItemHandler.Exists) {
                            throw new ItemDoesNotExistException(this);
                        }
                        return token.TarItemHandler.Size;
                    }
                } catch (Exception except) {
                    throw PrepareException(except);
                }
            }
        }


        // ******************************************
        // Internal Properties

        internal long StorageOffset {
            // Unlike the public members, this one has no PrepareException wrapper, so handler
            // exceptions reach internal callers unchanged.
            get {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    return token.TarItemHandler.StorageOffset;
                }
            }
        }


        // ******************************************
        // Protected Methods

        protected internal override void BuildList(FileSystemEventsSession session, FileSystemItem destination,
                                                   bool forward, bool recursive, bool includeFolders,
                                                   Filter[] filters) {
            // If we're here, we're in the source folder...

            // ...prepare the list comparer...
            if (forward) {
                // The tar-specific comparer is assigned only for forward building; otherwise the
                // base class keeps the session's current comparer.
                session.AssignComparer(TarredItemComparer.DefaultComparer);
            }

            // ...and invoke the base-class version of the method.
            base.BuildList(session, destination, forward, recursive, includeFolders, filters);
        }

        /// <summary>
        /// sourceItem is cast to AbstractFile to read its size. A source that is not an
        /// AbstractFile causes an InvalidCastException, which goes through PrepareException.
        /// </summary>
        protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem) {
            // Apply the time.
            if (sourceItem.HasLastWriteDateTime && sourceItem.LastWriteDateTime != DateTime.MinValue) {
                // The time is copied only when the source has one and it is not MinValue. A
                // not-supported failure is swallowed so that the size below is still applied.
                try {
                    LastWriteDateTime = sourceItem.LastWriteDateTime;
                } catch (FileSystemNotSupportedException) {
                    // ignore...
                }
            }
            // Apply the size.
            // We do this last because applying other properties alters the size and we
            // want to make sure to keep this correct. This is not much of an issue when
            // creating files on the file system because if the size is wrong we'd overwrite
            // the data with the next Write function. With tar files we cannot set the size
            // with a write function so it's important to set it correctly as soon as possible.
            try {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    // ExpectedSize is set on the tar item itself, ahead of any write, because a
                    // later write cannot fix the size.
                    token.TarItemHandler.TarItem.ExpectedSize = ((AbstractFile)sourceItem).Size;
                }
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        /// <summary>
        /// Properties are deliberately not copied out of a tar entry to a target item.
        /// </summary>
        protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem) {
            // Ignore the properties...
        }

        /// <summary>
        /// Three checks in order: the entry must not exist already, the parent must exist, and then
        /// the item is created. A missing parent is reported as an internal error, because callers
        /// are expected to create folders first.
        /// </summary>
        protected internal override void DoCreate(FileSystemEventsSession session) {
            try {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    if (token.ItemHandler.Exists) {
                        throw new ItemAlreadyExistsException(this);
                    }

                    // ParentFolder builds a new TarArchive or TarredFolder over the same handler
                    // to check existence while the token is still held.
                    if (!ParentFolder.Exists) {
                        throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
                    }

                    token.TarItemHandler.Create();
                }
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        /// <summary>
        /// Reports a missing entry explicitly with ItemDoesNotExistException before asking the
        /// handler to delete it.
        /// </summary>
        protected internal override void DoDelete(FileSystemEventsSession session) {
            try {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    if (!token.ItemHandler.Exists) {
                        throw new ItemDoesNotExistException(this);
                    }

                    token.TarItemHandler.Delete();
                }
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share) {
            try {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    // The stream is returned after the token is disposed, so the stream does not
                    // depend on the token staying open.
                    return token.TarItemHandler.OpenRead(session, share);
                }
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite,
                                              FileShare share) {
            // Only full replacement with no sharing is accepted. These checks run outside the try
            // block, so their exceptions already carry this item and skip PrepareException.
            if (!overwrite) {
                throw new FileSystemNotSupportedException("Cannot open a TarredFile for appending.", this);
            }
            if (share != FileShare.None) {
                throw new FileSystemNotSupportedException("Cannot open a TarredFile for writing with sharing.", this);
            }

            try {
                using (TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
                    return token.TarItemHandler.OpenWrite(session);
                }
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        protected override void DoRefresh(FileSystemEventsSession session) {
            try {
                // Refresh acts on the shared archive handler, so it refreshes the state seen by
                // every wrapper built over the same archive, not just this entry.
                m_handler.Refresh(session);
            } catch (Exception except) {
                throw PrepareException(except);
            }
        }

        protected override bool IsPathRooted(string path) {
            // Returns false for any path, so the base class never treats a path given to this item
            // as rooted.
            return false;
        }

        public override bool IsSameAs(FileSystemItem target) {
            if (target == null) {
                return false;
            }

            TarredFile other = target as TarredFile;
            // Two wrappers match only when they share the same handler instance and have exactly
            // equal names; the string comparison is ordinal and case-sensitive.
            return other != null && m_handler == other.m_handler && m_fullName == other.m_fullName;
        }


        // ******************************************
        // Private Helper Methods

        private Exception PrepareException(Exception except, AbstractFile tarFile) {
            // Maps exceptions for the archive file before the entry exists. A FileSystemException
            // is returned as it is and gets the archive file only if it has no item yet. A
            // NotSupportedException is wrapped as not-supported. Anything ExceptionFilter accepts
            // as public passes through. Everything else becomes an internal exception.
            FileSystemException fsException = except as FileSystemException;
            if (fsException != null) {
                // set the item only if none is set yet
                if (fsException.Item == null) {
                    fsException.Item = tarFile;
                }

                return fsException;
            } else if (except is NotSupportedException) {
                return new FileSystemNotSupportedException(tarFile, except);
            } else if (ExceptionFilter.IsPublicException(except)) {
                return except;
            } else {
                return new FileSystemInternalException(tarFile, except);
            }
        }

        private Exception PrepareException(Exception except) {
            // Same four-way mapping as the overload above, except that the item attached or
            // wrapped is this entry rather than the archive file.
            FileSystemException fsException = except as FileSystemException;
            if (fsException != null) {
                // set the item only if none is set yet
                if (fsException.Item == null) {
                    fsException.Item = this;
                }

            	return fsException;
            } else if (except is NotSupportedException) {
                return new FileSystemNotSupportedException(this, except);
            } else if (ExceptionFilter.IsPublicException(except)) {
                return except;
            } else {
                return new FileSystemInternalException(this, except);
            }
        }
    }
}
