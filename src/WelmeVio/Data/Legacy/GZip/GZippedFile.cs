using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.GZip
{
	//#########################################################################
	//###  Class: GZippedFile  ################################################
	//#########################################################################

	/// <summary>
	/// Represents a file that is compressed by the GZIP algorithm. This kind
	/// of file can only contain one compressed file, which is represented by
	/// this class.
	/// </summary>
	public sealed class GZippedFile : AbstractFile
	{
		//=====================================================================
		//===  Fields  ========================================================
		//=====================================================================

		GZipStorageHandler m_handler;

		string	m_fullName = String.Empty;

		//=====================================================================
		//===  Constructors  ==================================================
		//=====================================================================

		/// <summary>
		/// Initializes a new instance of the GZippedFile class.
		/// </summary>
		/// <param name="gzipFile">
		/// The underlying file this file will be using in the filesystem.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the gzipFile parameter is null.
		/// </exception>
		public GZippedFile(AbstractFile gzipFile)
		{
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");

			// Failures while opening the archive are reported against the host gzip file, because
			// this item has no usable full name yet.
			try
			{
				// A null session means no event handlers are raised while the storage handler is
				// obtained or created.
				m_handler = GZipStorageHandler.GetStorageHandler(null, gzipFile);
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}

			// We also check that we can access the first item in the
			// archive. For one item we are only interested in the first
			// GZIP-stream, it may (or may not) be followed by another stream.
			// But as far as .NET is concerned we are unable to seek to the
			// other items.
			using (GZipStorageItemHandlerToken token = m_handler.GetFirstItemToken(true))
				if (token == null)
					throw new FileSystemInternalException("Could not create nor access first item in the archive.", gzipFile);
				else
					m_fullName = token.ItemHandler.FullName;
		}

		/// <summary>
		/// Initializes a new instance of the GZippedFile class.
		/// </summary>
		/// <param name="events">
		/// The events that should be called from this file.
		/// </param>
		/// <param name="userData">
		/// User defined data for the event handlers. Pass null if not needed.
		/// </param>
		/// <param name="gzipFile">
		/// The underlying file this file will be using in the filesystem.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the events or gzipFile parameters are null.
		/// </exception>
		public GZippedFile(FileSystemEvents events, object userData, AbstractFile gzipFile)
		{
			if (events == null)
				throw new ArgumentNullException("events");
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");

			// The session is created before the handler exists, so event handlers see this file as
			// the sender even if opening the archive then fails.
			FileSystemEventsSession session = events.CreateSession(this, userData);

			try
			{
				m_handler = GZipStorageHandler.GetStorageHandler(session, gzipFile);
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}

			// We also check that we can access the first item in the
			// archive. For one item we are only interested in the first
			// GZIP-stream, it may (or may not) be followed by another stream.
			// But as far as .NET is concerned we are unable to seek to the
			// other items.
			using (GZipStorageItemHandlerToken token = m_handler.GetFirstItemToken(true))
				if (token == null)
					throw new FileSystemInternalException("Could not create nor access first item in the archive.", gzipFile);
				else
					m_fullName = token.ItemHandler.FullName;
		}

		/// <summary>
		/// Initializes a new instance of the GZippedFile class.
		/// </summary>
		/// <param name="gzipFile">
		/// The underlying file this file will be using in the filesystem.
		/// </param>
		/// <param name="fullName">
		/// The name of this gzipped file.
		/// </param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the fullName parameter is empty.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the gzipFile or fullName parameter is null.
		/// </exception>
		public GZippedFile(AbstractFile gzipFile, string fullName)
		{
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");
			if (fullName == null)
				throw new ArgumentNullException("fullName");

			if (fullName.Length == 0)
				throw new ArgumentException("The fullName cannot be empty.", "fullName");

			// Backslashes and forward slashes are normalized, and leading separators are removed.
			// For example "/data.txt" becomes "data.txt", and "//" becomes empty, which the next
			// check rejects.
			fullName = fullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			if (fullName.Length == 0)
				throw new ArgumentException("The fullName must contain a filename.", "fullName");
			// A separator left after trimming means there is a folder part, such as "a/b.txt". A
			// GZIP archive has only the root folder, so this is refused.
			if (fullName.IndexOf(Path.DirectorySeparatorChar) != -1)
				throw new ArgumentException("A GZIP archive does not support subfolders. The fullName cannot contain a path.", "fullName");

			try
			{
				// Unlike the other constructors, this one does not look up the first item. The
				// name given is used as it is, so the item may not exist yet and can be created
				// later through DoCreate.
				m_handler = GZipStorageHandler.GetStorageHandler(null, gzipFile);
				// The full name is always kept in the form separator plus name. DoName and
				// IsPathRooted depend on that leading separator.
				m_fullName = Path.DirectorySeparatorChar + fullName;
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}
		}

		/// <summary>
		/// Initializes a new instance of the GZippedFile class.
		/// </summary>
		/// <param name="events">
		/// The events that should be called from this file.
		/// </param>
		/// <param name="userData">
		/// User defined data for the event handlers. Pass null if not needed.
		/// </param>
		/// <param name="gzipFile">
		/// The underlying file this file will be using in the filesystem.
		/// </param>
		/// <param name="fullName">
		/// The name of this gzipped file.
		/// </param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the fullName parameter is empty.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the events, gzipFile or fullName parameters are null.
		/// </exception>
		public GZippedFile(FileSystemEvents events, object userData, AbstractFile gzipFile, string fullName)
		{
			if (events == null)
				throw new ArgumentNullException("events");
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");
			if (fullName == null)
				throw new ArgumentNullException("fullName");

			if (fullName.Length == 0)
				throw new ArgumentException("The fullName cannot be empty.", "fullName");

			// The same normalization and checks as the constructor without events. Both must
			// reject the same names.
			fullName = fullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			if (fullName.Length == 0)
				throw new ArgumentException("The fullName must contain a filename.", "fullName");
			if (fullName.IndexOf(Path.DirectorySeparatorChar) != -1)
				throw new ArgumentException("A GZIP archive does not support subfolders. The fullName cannot contain a path.", "fullName");

			// The session is created only after the arguments are checked, so an invalid name
			// never produces a session for this file.
			FileSystemEventsSession session = events.CreateSession(this, userData);

			try
			{
				m_handler = GZipStorageHandler.GetStorageHandler(session, gzipFile);

				m_fullName = Path.DirectorySeparatorChar + fullName;
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}
		}

		/// <summary>
		/// This constructor is used by the folder and the archive, which already hold a handler.
		/// Here fullName must already start with the separator, because it is not normalized.
		/// </summary>
		internal GZippedFile(GZipStorageHandler handler, string fullName)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			if (fullName == null)
				throw new ArgumentNullException("fullName");
			if (fullName.Length == 0)
				throw new ArgumentException("The fullName cannot be empty.", "fullName");

			try
			{
				// The shared handler is refreshed first, so that this file sees the archive's
				// current state on disk.
				handler.Refresh(null);
			}
			catch (Exception except)
			{
				// The error is reported against the handler's main file, because this item is not
				// fully initialized yet.
				throw PrepareException(except, handler.MainFile);
			}

			// The fields are assigned only after a successful refresh, so a failed refresh never
			// leaves an object that seems usable.
			m_handler = handler;
			m_fullName = fullName;
		}

		//=====================================================================
		//===  Properties  ====================================================
		//=====================================================================

		/// <summary>
		/// Gets or sets the optional comment of the GZIP archived file.
		/// </summary>
		public string Comment
		{
			get
			{
				try
				{
					// A fresh item token is taken on every access and disposed straight away. No
					// item state is cached here, so a rename or delete made through another object
					// is seen.
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						return token.GZipItemHandler.Comment;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
			set
			{
				try
				{
					// Null is stored as an empty comment, so readers never have to tell "no
					// comment" apart from null.
					if (value == null)
						value = String.Empty;

					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						token.GZipItemHandler.Comment = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the extra header for the GZIP item. This is the application
		/// specified header.
		/// </summary>
		public byte[] ExtraHeader
		{
			get
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						// Absent extra data comes back as an empty array rather than null.
						byte[] header = token.GZipItemHandler.ExtraHeader;
						if (header == null)
							return new byte[0];
						// A clone is returned, so a caller who changes the array cannot change the
						// header the handler holds.
						return (byte[])header.Clone();
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the custom Host File for this archive.
		/// </summary>
		public override AbstractFile HostFile
		{
			get { return m_handler.MainFile; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the compressed file is
		/// expected to be in text mode. This is stored in the archive, but
		/// carries no meaning for the archive itself.
		/// </summary>
		public bool IsTextFile
		{
			get
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						return token.GZipItemHandler.IsTextFile;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
			set
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						token.GZipItemHandler.IsTextFile = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		//=====================================================================
		//===  FileSystemItem - Properties  ===================================
		//=====================================================================

		/// <summary>
		/// Gets a value indicating whether this file supports attributes.
		/// </summary>
		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the attributes for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP archives does not support attributes.
		/// </exception>
		protected override FileAttributes DoAttributes
		{
			// The getter returns Normal, while the setter throws. Code that only reads attributes
			// still works with DoHasAttributes false.
			get { return FileAttributes.Normal; }
			set { throw new FileSystemNotSupportedException("A GZippedFile does not support attributes.", this); }
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// LastWriteDateTime.
		/// </summary>
		protected override bool DoHasLastWriteDateTime
		{
			get { return true; }
		}

		/// <summary>
		/// Gets or sets the LastWriteDateTime for this file.
		/// </summary>
		protected override DateTime DoLastWriteDateTime
		{
			// This maps to the modification time held in the gzip item header. It is the only
			// timestamp this file supports.
			get
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						return token.GZipItemHandler.LastWriteDateTime;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
			set
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						token.GZipItemHandler.LastWriteDateTime = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// LastAccessDateTime.
		/// </summary>
		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the LastAccessDateTime for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP archives does not support a LastAccessDateTime.
		/// </exception>
		protected override DateTime DoLastAccessDateTime
		{
			// MinValue marks an unsupported timestamp. DoApplyPropertiesFrom skips a source whose
			// time equals MinValue.
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A GZippedFile does not support a LastAccessDateTime.", this); }
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// CreationDateTime.
		/// </summary>
		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the CreationDateTime for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP archives does not support a CreationDateTime.
		/// </exception>
		protected override DateTime DoCreationDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A GZippedFile does not support a CreationDateTime.", this); }
		}

		/// <summary>
		/// Checks wether the item exists or not in the filesystem.
		/// </summary>
		protected override bool DoExists
		{
			get
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						return token.ItemHandler.Exists;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the full name of the file.
		/// </summary>
		protected override string DoFullName
		{
			get { return m_fullName; }
		}

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		protected override string DoName
		{
			// The leading separator is removed, so "/data.txt" gives "data.txt".
			get { return m_fullName.Substring(1); }
			set
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						// The parent full name is joined straight onto the new name, with no
						// separator added.
						string newFullName = token.ItemHandler.ParentFullName + value;
						// m_fullName is updated only after RenameTo succeeds. If the rename fails,
						// this object still refers to the old name.
						token.ItemHandler.RenameTo(newFullName);
						m_fullName = newFullName;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the size of the file.
		/// </summary>
		protected override long DoSize
		{
			get
			{
				try
				{
					using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
						return token.GZipItemHandler.Size;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the parent folder of the file.
		/// </summary>
		protected override AbstractFolder DoParentFolder
		{
			get { return RootFolder; }
		}

		/// <summary>
		/// Gets the root folder of the file.
		/// </summary>
		protected override AbstractFolder DoRootFolder
		{
			// A new archive object is returned on every call. IsSameAs on folders compares the
			// handler reference and not the instance.
			get { return new GZipArchive(m_handler); }
		}

		//=====================================================================
		//===  FileSystemItem - Methods  ======================================
		//=====================================================================

		/// <summary>
		/// Opens the file for reading.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="share">
		/// The file shares allowed.
		/// </param>
		/// <returns>
		/// A Stream object used for reading from the file.
		/// </returns>
		protected override Stream DoOpenRead(FileSystemEventsSession session, System.IO.FileShare share)
		{
			try
			{
				// Disposing the token when the using block ends does not close the stream that is
				// returned, so the caller owns the stream.
				using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					return token.GZipItemHandler.OpenRead(session, share);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Opens the file for writing.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="overwrite">
		/// A value indicating wether the contents of the file should be
		/// emptied when the file is opened (if it exsts), or if it should be
		/// left untouched.
		/// </param>
		/// <param name="share">
		/// The file shares allowed.
		/// </param>
		/// <returns>
		/// A Stream object used for writing to the file.
		/// </returns>
		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			// Appending cannot be done, because the compressed stream is rewritten as a whole on
			// write.
			if (!overwrite)
				throw new FileSystemNotSupportedException("Cannot open a GZippedFile for appending.", this);
			// Only exclusive write access is allowed. Any share mode other than None is refused
			// before the archive is touched.
			if (share != FileShare.None)
				throw new FileSystemNotSupportedException("Cannot open a GZippedFile for writing with sharing.", this);

			try
			{
				using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					return token.ItemHandler.OpenWrite(session);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Refreshes the file status in the filesystem.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			try
			{
				m_handler.Refresh(session);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Creates the file as an empty file in the filesystem. If the file
		/// already exists, an ItemAlreadyExistsException is thrown.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			try
			{
				using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					// Existence is checked inside the same token that then creates the item, so
					// both steps work on the same item handler.
					if (token.ItemHandler.Exists)
						throw new ItemAlreadyExistsException("The file already exists.", this);

					token.ItemHandler.Create();
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Deletes the file from the filesystem.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			try
			{
				using (GZipStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					if (!token.ItemHandler.Exists)
						throw new ItemDoesNotExistException("The file does not exist.", this);

					token.ItemHandler.Delete();
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Copies the supported properties from the source item to this item.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="sourceItem">
		/// The item to copy the properties from.
		/// </param>
		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			// Only the last write time is copied. A source that does not support it, or reports
			// MinValue, leaves the gzip timestamp unchanged.
			if (sourceItem.HasLastWriteDateTime && sourceItem.LastWriteDateTime != DateTime.MinValue)
			{
				// A NotSupported error from the setter is ignored, so copying properties never
				// fails because of this one value.
				try { this.LastWriteDateTime = sourceItem.LastWriteDateTime; }
				catch (FileSystemNotSupportedException) {}
			}
		}

		/// <summary>
		/// Copies all the data available from this item to the target.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="targetItem">
		/// The item to sync data to.
		/// </param>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
		}

		/// <summary>
		/// Checks whether the target is the same as this item.
		/// </summary>
		/// <param name="target">The item to compare to this one.</param>
		protected override bool IsSameAs(FileSystemItem target)
		{
			GZippedFile file = target as GZippedFile;
			// Two files are the same only if they share the same handler instance and the same
			// full name. Two handlers on the same host file therefore count as different items.
			return file != null && object.ReferenceEquals(file.m_handler, m_handler) && file.FullName == this.FullName;
		}

		/// <summary>
		/// Detects if the specified path is a rooted path or not.
		/// </summary>
		/// <param name="path">The path to examine.</param>
		/// <returns>True if the path was rooted, otherwise false.</returns>
		protected override bool IsPathRooted(string path)
		{
			// Paths count as rooted only when they begin with the platform separator, which
			// matches how m_fullName is stored.
			return path.StartsWith("" + Path.DirectorySeparatorChar);
		}

		//=====================================================================
		//===  Private methods  ===============================================
		//=====================================================================

		private Exception PrepareException(Exception except, AbstractFile gzipFile)
		{
			// Filesystem exceptions are passed on unchanged, and only an empty Item is filled in.
			// An item that is already set, possibly a deeper one, is kept.
			FileSystemException fse = except as FileSystemException;
			if (fse != null)
			{
				if (fse.Item == null)
					fse.Item = gzipFile;
				return fse;
			}

			// A plain NotSupportedException is wrapped as the filesystem's not-supported
			// exception, so callers can catch a single exception type.
			if (except is NotSupportedException)
				return new FileSystemNotSupportedException(gzipFile, except);

			// Exceptions that the filter treats as public pass through unwrapped. Everything else
			// becomes an internal error tied to the host file.
			if (ExceptionFilter.IsPublicException(except))
				return except;

			return new FileSystemInternalException(gzipFile, except);
		}

		/// <summary>
		/// This is the same mapping as the overload above, but the errors are tied to this item
		/// instead of the host file.
		/// </summary>
		private Exception PrepareException(Exception except)
		{
			FileSystemException fse = except as FileSystemException;
			if (fse != null)
			{
				if (fse.Item == null)
					fse.Item = this;
				return fse;
			}

			if (except is NotSupportedException)
				return new FileSystemNotSupportedException(this, except);

			if (ExceptionFilter.IsPublicException(except))
				return except;

			return new FileSystemInternalException(this, except);
		}
	}
}
