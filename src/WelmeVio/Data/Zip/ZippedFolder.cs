using System;
using System.IO;
using System.Collections;
using WelmeVio.Data.Utils.Collections;
using WelmeVio.Data.Utils.Exceptions;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Represents a folder that is part of a zip archive.
	/// </summary>
	public class ZippedFolder : AbstractFolder
	{
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="zipFile">An AbstractFile representing the zip archive.</param>
		/// <param name="folderName">
		/// The path to the folder in the zip archive, relative to the root of the archive.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <em>zipFile</em> and/or <em>folderName</em> is a null reference.
		/// </exception>
		/// <remarks>
		/// <para>The caller maintains ownership of the <em>zipFile</em> object. Closing
		/// the archive or calling any method other than <see cref="Dispose"/> will not
		/// affect the state of <em>zipFile</em>.</para>
		/// <para>
		/// <em>folderName</em> is stored as provided. Some zipping utilities might
		/// have problems with folder names not ending with a single slash ('/') 
		/// character, or folder names containing backward slash ('\') characters.
		/// </para>
		/// </remarks>
		public ZippedFolder( AbstractFile zipFile, string folderName )
			: this( FileSystemEvents.Empty, null, zipFile, folderName )
		{
		}

		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="events">A FileSystemEvents object providing notification methods</param>
		/// <param name="userData">A user-defined object passed back with event notifications</param>
		/// <param name="zipFile">An AbstractFile representing the zip archive.</param>
		/// <param name="folderName">
		/// The path to the folder in the zip archive, relative to the root of the archive.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <em>zipFile</em> and/or <em>folderName</em> is a null reference.
		/// </exception>
		/// <remarks>
		/// <para>The caller maintains ownership of the <em>zipFile</em> object. Closing
		/// the archive or calling any method other than <see cref="Dispose"/> will not
		/// affect the state of <em>zipFile</em>.</para>
		/// <para>
		/// <em>folderName</em> is stored as provided. Some zipping utilities might
		/// have problems with folder names not ending with a single slash ('/') 
		/// character, or folder names containing backward slash ('\') characters.
		/// </para>
		/// </remarks>
		public ZippedFolder( FileSystemEvents events, object userData, AbstractFile zipFile, string folderName )
		{
			if (events == null)
			{
				throw new ArgumentNullException("events");
			}

			if (zipFile == null)
			{
				throw new ArgumentNullException("zipFile");
			}

			if (folderName == null)
			{
				throw new ArgumentNullException("folderName");
			}

			// Trailing whitespace is dropped before any check, so a name of only blanks counts as
			// empty and is rejected.
			folderName = folderName.TrimEnd();
			if (folderName.Length == 0)
			{
				throw new ArgumentException("The folder name is empty or contains only whitespace.", "folderName");
			}
			// Characters in InvalidChars are refused before the separators are normalised.
			if (folderName.IndexOfAny(InvalidChars) != -1)
			{
				throw new ArgumentException("The folder name contains invalid characters.", "folderName");
			}

			// Both separators become the platform separator, so every stored full name uses a
			// single separator kind.
			folderName = folderName.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
			// The stored name always starts and ends with a separator. A name of "docs" is stored
			// as "\docs\", and the root is the lone separator.
			if (!folderName.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				folderName = System.IO.Path.DirectorySeparatorChar + folderName;
			}
			if (!folderName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				folderName = folderName + System.IO.Path.DirectorySeparatorChar;
			}

			// The events session is bound to this folder before the shared handler for the archive
			// is obtained.
			FileSystemEventsSession session = events.CreateSession(this, userData);
			m_zipHandler = ZipHandler.GetZipHandler(session, zipFile);
			m_fullName = folderName;
            // A full name of length one can only be the lone separator left after normalisation,
            // so it marks the archive root.
            m_isRoot = (folderName.Length == 1);
		}

		/// <summary>
		/// Gets or sets the comment associated to this entry.
		/// </summary>
		public virtual string Comment
		{
			get
			{
				try
				{
					// The root has no item entry of its own, so its comment is the archive-wide
					// comment.
					if (m_isRoot)
					{
						return m_zipHandler.ZipComment;
					}

					return GetItemHandler().FileComment;
				}
				catch (Exception except)
				{
					// Every failure goes through PrepareException so callers see file-system
					// exceptions tied to this folder.
					throw PrepareException(except);
				}
			}

			set
			{
				try
				{
					if (m_isRoot)
					{
						m_zipHandler.ZipComment = value;
					}
					else
					{
						GetItemHandler().FileComment = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets the disk number where this entry starts.
		/// </summary>
		/// <value>
		/// A number indicating the disk where this entry starts. Returns zero if the disk
		/// number is unknown.
		/// </value>
		public virtual int DiskNumber
		{
			get
			{
				try
				{
					uint diskNumber;
					// The root reports the last disk of the set, while any other folder reports
					// the disk where its own entry starts.
					if (m_isRoot)
					{
						diskNumber = m_zipHandler.LastDiskNumber;
						// uint.MaxValue marks an unknown disk and maps to zero. Known disks are
						// zero-based and are returned one-based, so stored disk 0 is reported as
						// 1.
						if (diskNumber == uint.MaxValue)
						{
							return 0;
						}
						else
						{
							return ((int) diskNumber) + 1;
						}
					}
					else
					{
						diskNumber = GetItemHandler().DiskNumber;
						if (diskNumber == uint.MaxValue)
						{
							return 0;
						}
						else
						{
							return ((int) diskNumber) + 1;
						}
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Gets or sets the default extra headers to add to new entries.
		/// </summary>
		/// <remarks>
		/// This property has no effect when the system does not support extra headers.
		/// </remarks>
		public ExtraHeaders ExtraHeaders
		{
			get
			{
				ExtraHeaders headers = ExtraHeaders.None;
				ZipItemHandler item = m_zipHandler.GetItemHandler(m_fullName);
				foreach (ExtraHeader header in item.ExtraHeaders)
				{
					// Only three extra-header signatures are mapped to flags, and any other
					// signature on the item is ignored.
					switch (header.Signature)
					{
						case FileTimesExtraHeader.FileTimesSignature:
							headers |= ExtraHeaders.FileTimes;
							break;

						case ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature:
							headers |= ExtraHeaders.ExtendedTimeStamp;
							break;

						case UnicodeExtraHeader.UnicodeSignature:
							headers |= ExtraHeaders.Unicode;
							break;

						default:
							break;
					}
				}

				return headers;
			}

			set
			{
				// Any bit outside the three supported flags is rejected before the archive is
				// touched.
				if ((value & (ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp)) != value)
				{
					throw new ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");
				}

				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				// Modification is bracketed by AddRefModify and ReleaseModify, and the finally
				// block releases it even if a header change throws.
				m_zipHandler.AddRefModify(session);
				try
				{
					ZipItemHandler item = m_zipHandler.GetItemHandler(m_fullName);

					// Each header is added or removed only when its presence differs from the
					// requested flag, and only then is the archive marked dirty.
					ExtraHeader header = item.ExtraHeaders.Find(UnicodeExtraHeader.UnicodeSignature);
					if ((value & ExtraHeaders.Unicode) == ExtraHeaders.Unicode)
					{
						if (header == null)
						{
							item.ExtraHeaders.Add(new UnicodeExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if (header != null)
						{
							item.ExtraHeaders.Remove(header);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}

					header = item.ExtraHeaders.Find(FileTimesExtraHeader.FileTimesSignature);
					if ((value & ExtraHeaders.FileTimes) == ExtraHeaders.FileTimes)
					{
						if (header == null)
						{
							item.ExtraHeaders.Add(new FileTimesExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if (header != null)
						{
							item.ExtraHeaders.Remove(header);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}

					header = item.ExtraHeaders.Find(ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature);
					if ((value & ExtraHeaders.ExtendedTimeStamp) == ExtraHeaders.ExtendedTimeStamp)
					{
						if (header == null)
						{
							item.ExtraHeaders.Add(new ExtendedTimeStampExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if (header != null)
						{
							item.ExtraHeaders.Remove(header);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
		}

		/// <summary>
		/// Gets a file representing the root of the disk set containing this item.
		/// </summary>
		/// <value>An AbstractFile representing the root of the disk set containing this item.</value>
		public override AbstractFile HostFile
		{
			get { return m_zipHandler.LastZipFile; }
		}

		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		internal ZippedFolder(ZipHandler handler, string fullName)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}

			// The internal constructor shares an existing handler and stores the full name as
			// given, without normalisation.
			m_zipHandler = ZipHandler.GetZipHandler(handler);
			m_fullName = fullName;
            m_isRoot = (fullName.Length == 1);
        }

		/// <summary>
		/// The finalizer hands the handler back to ZipHandler when the folder is collected.
		/// </summary>
		~ZippedFolder()
		{
			if (m_zipHandler != null)
			{
				ZipHandler.RemoveZipHandler(m_zipHandler);
			}
		}

		/// <summary>
		/// The actual <b>Name</b> property implementation.
		/// </summary>
		protected override string DoName
		{
			get
			{
				try
				{
					// The trailing separator is trimmed before taking the file name, so "\a\b\"
					// yields "b". A null result is replaced through StringCheck.ReplaceNull.
					return WelmeVio.Data.Utils.Strings.StringCheck.ReplaceNull(Path.GetFileName(m_fullName.TrimEnd(System.IO.Path.DirectorySeparatorChar)));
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
					ZipItemHandler item = GetItemHandler();
					// A rename keeps the parent path and appends the trailing separator again,
					// then the stored name is taken from the item so the two stay in step.
					item.FullName = ZipHandler.GetParentFullName(m_fullName) + value + System.IO.Path.DirectorySeparatorChar;
					m_fullName = item.FullName;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>FullName</b> property implementation.
		/// </summary>
		protected override string DoFullName
		{
			get
			{
				try
				{
					return m_fullName;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>Attributes</b> property implementation.
		/// </summary>
		protected override System.IO.FileAttributes DoAttributes
		{
			get
			{
				try
				{
					return GetItemHandler().FileAttributes;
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
					GetItemHandler().FileAttributes = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>HasCreationDateTime</b> property implementation.
		/// </summary>
		protected override bool DoHasCreationDateTime
		{
			get
			{
				// The root has no entry of its own, so it reports no creation or access time.
				if (DoIsRoot)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// The actual <b>CreationDateTime</b> property implementation.
		/// </summary>
		protected override DateTime DoCreationDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().CreationDateTime;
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
					GetItemHandler().CreationDateTime = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>LastWriteDateTime</b> property implementation.
		/// </summary>
		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastModifiedDateTime;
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
					// DateTime.MinValue is treated as "no date" and leaves the stored value
					// unchanged.
					if (value != DateTime.MinValue)
					{
						GetItemHandler().LastModifiedDateTime = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>HasLastAccessDateTime</b> property implementation.
		/// </summary>
		protected override bool DoHasLastAccessDateTime
		{
			get
			{
				if (DoIsRoot)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// The actual <b>LastAccessDateTime</b> property implementation.
		/// </summary>
		protected override DateTime DoLastAccessDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastAccessDateTime;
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
					GetItemHandler().LastAccessDateTime = value;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <em>ParentFolder</em> property implementation.
		/// </summary>
		protected override AbstractFolder DoParentFolder
		{
			get
			{
				try
				{
					if (IsRoot)
					{
						return null;
					}

					string parentFullName = ZipHandler.GetParentFullName(m_fullName);
					// A parent name of one character is the root, which is returned as a
					// ZipArchive rather than a ZippedFolder.
					if (parentFullName.Length == 1)
					{
						return new ZipArchive(m_zipHandler);
					}
					else
					{
						return new ZippedFolder(m_zipHandler, parentFullName);
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>RootFolder</b> property implementation.
		/// </summary>
		protected override AbstractFolder DoRootFolder
		{
			get
			{
				try
				{
					return new ZipArchive(m_zipHandler);
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <b>Exists</b> property implementation.
		/// </summary>
		protected override bool DoExists
		{
			get
			{
				try
				{
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					// The handler is refreshed first, so existence reflects the archive's current
					// state rather than cached entries.
					m_zipHandler.Refresh(session);
					return GetItemHandler().Exists;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// The actual <em>GetChildItems</em> method implementation.
		/// </summary>
		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			try
			{
				ICollection fileHandlers = GetItemHandler().ChildItems;
				ArrayList children = new ArrayList(fileHandlers.Count);
				foreach (ZipItemHandler itemHandler in fileHandlers)
				{
					// Only existing items are listed, and each one is wrapped as a folder or a
					// file according to its handler.
					if (itemHandler.Exists)
					{
						if (itemHandler.IsFolder)
						{
							children.Add(new ZippedFolder(m_zipHandler, itemHandler.FullName));
						}
						else
						{
							children.Add(new ZippedFile(m_zipHandler, itemHandler.FullName));
						}
					}
				}
				return (FileSystemItem[])children.ToArray(typeof(FileSystemItem));
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// The actual <em>GetFile</em> method implementation.
		/// </summary>
		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			try
			{
				return new ZippedFile(m_zipHandler, m_fullName + fileName);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// The actual <em>GetFolder</em> method implementation.
		/// </summary>
		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			try
			{
				string itemName;
				// An empty name returns this same folder. Otherwise the trailing separator keeps
				// the child name in folder form.
				if (folderName.Length == 0)
				{
					itemName = m_fullName;
				}
				else
				{
					itemName = m_fullName + folderName + System.IO.Path.DirectorySeparatorChar;
				}
				return new ZippedFolder(m_zipHandler, itemName);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// The actual <em>Create</em> method implementation.
		/// </summary>
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			try
			{
				// Creation needs this folder to be absent and its parent to exist. A missing
				// parent is treated as an internal error.
				if (this.Exists)
				{
					throw new ItemAlreadyExistsException(this);
				}

				if (!this.ParentFolder.Exists)
				{
					throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
				}

				m_zipHandler.AddRefModify(session);
				try
				{
					GetItemHandler().Create();
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// The actual <em>Delete</em> method implementation.
		/// </summary>
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			try
			{
				if (!Exists)
				{
					throw new ItemDoesNotExistException(this);
				}
				// Read-only folders are refused before any modification reference is taken.
				if ((Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					throw new ItemIsReadOnlyException(this, null);
				}
				m_zipHandler.AddRefModify(session);
				try
				{
					GetItemHandler().Delete();
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// The actual <em>Refresh</em> method implementation.
		/// </summary>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			try
			{
				m_zipHandler.Refresh(session);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		protected override FileSystemItem ListCopyTo(FileSystemEventsSession session, bool replaceExistingFiles)
		{
			// A stream reference is held on the archive for the whole listing copy and released
			// even if the copy throws.
			m_zipHandler.AddRefStream(session);
			try
			{
				return base.ListCopyTo(session, replaceExistingFiles);
			}
			finally
			{
				m_zipHandler.ReleaseStream(session, null);
			}
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		/// <param name="value"></param>
		protected override void EnsureDateIsValid(DateTime value)
		{
		}

		/// <summary>
		/// Compares two objects and determines if they relate to the same file system item.
		/// </summary>
		public override bool IsSameAs(FileSystemItem target)
		{
			if (target == null) return false;

			ZippedFolder otherFolder = target as ZippedFolder;

			if (otherFolder == null) return false;

			// Two folders match only when they share the same handler instance and have the same
			// normalised full name.
			return (m_zipHandler == otherFolder.m_zipHandler) && (m_fullName == otherFolder.m_fullName);
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		protected override bool IsPathRooted(string path)
		{
			// Paths inside an archive are never treated as rooted.
			return false;
		}

		/// <summary>
		/// The actual <em>ApplyPropertiesTo</em> method implementation.
		/// </summary>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
			try
			{
				ZippedFolder zipTargetFolder = targetItem as ZippedFolder;
				if (zipTargetFolder != null)
				{
					try
					{
						// Comments are copied only to zipped targets. A file-system failure while
						// copying is swallowed so the remaining properties are still applied.
						zipTargetFolder.Comment = this.Comment;
					}
					catch (FileSystemException)
					{
					}
				}
				else
				{
					ZippedFile zipTargetFile = targetItem as ZippedFile;
					if (zipTargetFile != null)
					{
						try
						{
							zipTargetFile.Comment = this.Comment;
						}
						catch (FileSystemException)
						{
						}
					}
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}

			base.DoApplyPropertiesTo(session, targetItem);
		}

		#region Private implementation

		internal ZipItemHandler GetItemHandler()
		{
			ZipItemHandler item = m_zipHandler.GetItemHandler(m_fullName);
			// A null item handler from the archive is reported as an internal error rather than
			// returned.
			if (item == null)
			{
				throw new FileSystemInternalException("The main ZipHandler did not return a valid ZipItemHandler.");
			}
			return item;
		}

		/// <summary>
		/// Maps any exception to the public file-system form. It fills in the archive and item when
		/// they are missing, wraps NotSupportedException, and passes through exceptions
		/// ExceptionFilter treats as public. Everything else becomes FileSystemInternalException.
		/// </summary>
		private Exception PrepareException(Exception except)
		{
			FileSystemException fsExcept = except as FileSystemException;
			if (fsExcept != null)
			{
				ZipException zipExcept = except as ZipException;
				if (zipExcept != null && zipExcept.ZipFile == null)
				{
					zipExcept.ZipFile = m_zipHandler.LastZipFile;
				}
				if (fsExcept.Item == null)
				{
					fsExcept.Item = this;
				}
				return fsExcept;
			}

			if (except is NotSupportedException)
			{
				return new FileSystemNotSupportedException(this, except);
			}

			if (ExceptionFilter.IsPublicException(except))
			{
				return except;
			}

			return new FileSystemInternalException(this, except);
		}

		internal ZipHandler m_zipHandler;
		internal string m_fullName = string.Empty;

		#endregion
	}
}
