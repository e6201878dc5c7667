/*
 * Presents a folder inside a tar archive as an AbstractFolder. Each instance holds a shared
 * TarStorageHandler and a full name that starts and ends with the directory separator. Most
 * members ask the handler for a fresh item token by that name, use its item handler, and dispose
 * the token. Failures pass through PrepareException, which tags file-system exceptions with an
 * item and wraps the rest. Parent and root lookups return a TarArchive for the root. Children are
 * built over the same handler, and TarredItemComparer orders forward listings by storage offset.
 */
using System;
using System.IO;
using System.Collections;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Tar
{
	public class TarredFolder : AbstractFolder
	{
		private TarStorageHandler m_handler;
		/// <summary>
		/// Path inside the archive. A lone separator marks the archive root.
		/// </summary>
		private string m_fullName = string.Empty;

		public TarredFolder(AbstractFile tarFile, string folderName)
			: this(FileSystemEvents.Empty, null, tarFile, folderName)
		{
		}

		public TarredFolder(FileSystemEvents events, object userData, AbstractFile tarFile, string folderName) : base()
		{
			if (events == null)
				throw new ArgumentNullException("events");
			if (tarFile == null)
				throw new ArgumentNullException("tarFile");
			if (folderName == null)
				throw new ArgumentNullException("folderName");

			// Only trailing whitespace is removed; leading spaces stay part of the name.
			folderName = folderName.TrimEnd();
			if (folderName.Length == 0)
				throw new ArgumentException("The folder name is empty or contains only whitespace.", "folderName");
			// Checked before '/' is converted, so the test applies to the name as the caller gave
			// it.
			if (folderName.IndexOfAny(InvalidChars) != -1)
				throw new ArgumentException("The folder name contains invalid characters.", "folderName");

			// Example with '\' as the separator: "docs/sub" becomes "\docs\sub\" after the replace
			// and the two checks below.
			folderName = folderName.Replace('/', Path.DirectorySeparatorChar);
			if (!folderName.StartsWith(Path.DirectorySeparatorChar.ToString()))
				folderName = Path.DirectorySeparatorChar + folderName;
			if (!folderName.EndsWith(Path.DirectorySeparatorChar.ToString()))
				folderName = folderName + Path.DirectorySeparatorChar;

			// The session is bound to this folder and userData. GetStorageHandler refreshes the
			// handler with it.
			FileSystemEventsSession session = events.CreateSession(this, userData);
			try
			{
				m_handler = TarStorageHandler.GetStorageHandler(session, tarFile);
				m_fullName = folderName;
				// Only a name reduced to a single separator, such as input "/", counts as the
				// root.
				m_isRoot = folderName.Length == 1;
			}
			catch (Exception except)
			{
				// The tar file is tagged as the item, because this folder may not be fully set up
				// when the failure happens.
				throw PrepareException(except, tarFile);
			}
		}

		/// <summary>
		/// Takes the name as given, with no trimming or separator normalization, so callers must
		/// pass an already normalized full name.
		/// </summary>
		internal TarredFolder(TarStorageHandler handler, string folderName) : base()
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			if (folderName == null)
				throw new ArgumentNullException("folderName");

			try
			{
				// Refreshed with no session before the fields are set, so a failure leaves no
				// half-built folder.
				handler.Refresh(null);
			}
			catch (Exception except)
			{
				throw PrepareException(except, handler.MainFile);
			}
			m_handler = handler;
			m_fullName = folderName;
			m_isRoot = folderName.Length == 1;
		}

		public Int32 GroupID
		{
			get
			{
				try
				{
					// The using block disposes the token even when returning from inside it; each
					// property access takes its own token.
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.GroupID;
					}
				}
				catch (Exception except)
				{
					// Tags this folder as the failing item when the exception carries none.
					throw PrepareException(except);
				}
			}
			set
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.GroupID = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		public String GroupName
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.GroupName;
					}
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.GroupName = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Read-only; unlike the user and group properties, it has no setter.
		/// </summary>
		public HeaderType HeaderType
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.HeaderType;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		public override AbstractFile HostFile
		{
			get
			{
				try
				{
					// Returns the tar file that holds this folder, not an item inside the archive.
					return m_handler.MainFile;
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		public Permission Permissions
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.Permissions;
					}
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.Permissions = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		public Int32 UserID
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.UserID;
					}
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.UserID = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		public String UserName
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.UserName;
					}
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.UserName = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		protected override FileAttributes DoAttributes
		{
			// Always reports Directory, while DoHasAttributes says no attributes are supported.
			// Setting attributes throws instead.
			get { return FileAttributes.Directory; }
			set { throw new FileSystemNotSupportedException("A TarredFolder does not support attributes.", this); }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		protected override DateTime DoCreationDateTime
		{
			// MinValue goes with DoHasCreationDateTime being false. Setting the value throws.
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A TarredFolder does not support a CreationDateTime.", this); }
		}

		protected override bool DoExists
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						// The folder object can exist while its archive item does not; this asks
						// the handler every time.
						return token.TarItemHandler.Exists;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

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

		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A TarredFolder does not support a LastAccessDateTime.", this); }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				try
				{
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						return token.TarItemHandler.LastModifiedDateTime;
					}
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						token.TarItemHandler.LastModifiedDateTime = value;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		protected override string DoName
		{
			get
			{
				try
				{
					// Trailing separators are trimmed before taking the last segment. For example,
					// "\docs\sub\" becomes "\docs\sub" and yields "sub", while the root "\" yields
					// an empty name.
					return WelmeVio.Data.Utils.Strings.StringCheck.ReplaceNull(Path.GetFileName(m_fullName.TrimEnd(Path.DirectorySeparatorChar)));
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
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
					{
						// The parent's full name, the new name and a closing separator make the
						// new full name. For example, parent "\docs\" with value "new" gives
						// "\docs\new\".
						String newFullName = token.ItemHandler.ParentFullName + value + Path.DirectorySeparatorChar;
						token.ItemHandler.RenameTo(newFullName);
						// Updated only after RenameTo returns, so a failed rename leaves this
						// object on the old name.
						m_fullName = newFullName;
					}
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				try
				{
					String parentFullName = WelmeVio.Data.Legacy.Utils.Storage.StorageItemHandler.GetParentFullName(m_fullName);
					// A one-character parent name is the root separator, which is represented by
					// TarArchive rather than a TarredFolder.
					if (parentFullName.Length == 1)
						return new TarArchive(m_handler);
					return new TarredFolder(m_handler, parentFullName);
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		protected override AbstractFolder DoRootFolder
		{
			get
			{
				try
				{
					return new TarArchive(m_handler);
				}
				catch (Exception except)
				{
					throw PrepareException(except);
				}
			}
		}

		/// <summary>
		/// Read by TarredItemComparer. Unlike the public properties, failures here are not passed
		/// through PrepareException.
		/// </summary>
		internal Int64 StorageOffset
		{
			get
			{
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					return token.TarItemHandler.StorageOffset;
				}
			}
		}

		//
		// protected methods.
		//

		protected internal override void BuildList(FileSystemEventsSession session, FileSystemItem destination, Boolean forward, Boolean recursive, Boolean includeFolders, params Filter[] filters)
		{
			// Forward listings sort items by their position in the archive, so they are visited in
			// stored order.
			if (forward)
				session.AssignComparer(TarredItemComparer.DefaultComparer);
			base.BuildList(session, destination, forward, recursive, includeFolders, filters);
		}

		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			// Only the last write time is copied, and only when the source has a real one. A
			// target that rejects it is left unchanged.
			if (sourceItem.HasLastWriteDateTime && sourceItem.LastWriteDateTime != DateTime.MinValue)
			{
				try
				{
					this.LastWriteDateTime = sourceItem.LastWriteDateTime;
				}
				catch (FileSystemNotSupportedException)
				{}
			}
		}

		/// <summary>
		/// No properties are pushed from a tarred folder to another item.
		/// </summary>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			try
			{
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					// An existing item raises ItemAlreadyExistsException, and a missing parent
					// raises FileSystemInternalException. Both checks run before Create, so
					// nothing is written unless both pass.
					if (token.ItemHandler.Exists)
						throw new ItemAlreadyExistsException(this);

					if (!ParentFolder.Exists)
						throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);

					token.ItemHandler.Create();
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			try
			{
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					if (!token.ItemHandler.Exists)
						throw new ItemDoesNotExistException(this);

					// Reached only when the item exists; otherwise ItemDoesNotExistException is
					// raised first.
					token.TarItemHandler.Delete();
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			try
			{
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName))
				{
					ArrayList storageItemHandlers = new ArrayList();
					token.TarItemHandler.GetChildItems(storageItemHandlers, true);
					ArrayList childItemList = new ArrayList(storageItemHandlers.Count);
					foreach (TarStorageItemHandler storageItemHandler in storageItemHandlers)
					{
						// Each child is wrapped as a TarredFolder or TarredFile over the same
						// handler, using the child's full name.
						if (storageItemHandler.IsFolder)
							childItemList.Add(new TarredFolder(m_handler, storageItemHandler.FullName));
						else
							childItemList.Add(new TarredFile(m_handler, storageItemHandler.FullName));
					}
					return (FileSystemItem[])childItemList.ToArray(typeof(FileSystemItem));
				}
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			try
			{
				// m_fullName already ends with a separator, so the file name is appended directly.
				return new TarredFile(m_handler, m_fullName + fileName);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			try
			{
				string newFolderName;
				// An empty name returns a new object for this same folder.
				if (folderName.Length == 0)
				{
					newFolderName = m_fullName;
				}
				else
				{
					newFolderName = m_fullName + folderName + Path.DirectorySeparatorChar;
				}
				return new TarredFolder(m_handler, newFolderName);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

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

		protected override bool IsPathRooted(string path)
		{
			return false;
		}

		protected override Boolean IsSameAs(FileSystemItem target)
		{
			if (target == null)
				return false;
			TarredFolder targetFolder = target as TarredFolder;
			// Equal when both use the same handler instance and the same full name. Because
			// handlers are shared per tar file while alive, folders opened on one file can compare
			// equal.
			return targetFolder != null && m_handler == targetFolder.m_handler && m_fullName == targetFolder.m_fullName;
		}

		protected override FileSystemItem ListCopyTo(FileSystemEventsSession session, Boolean replaceExistingFiles)
		{
			// The handler holds an extra reference for the length of the copy. The finally block
			// releases it even if the copy throws.
			m_handler.AddReference();
			try
			{
				return base.ListCopyTo(session, replaceExistingFiles);
			}
			finally
			{
				m_handler.ReleaseReference();
			}
		}

		//
		// private methods.
		//

		private Exception PrepareException(Exception except, AbstractFile tarFile)
		{
			// FileSystemExceptions are returned as is, with their Item filled in only if empty.
			// NotSupportedException becomes FileSystemNotSupportedException. Public exceptions
			// pass through, and anything else is wrapped as FileSystemInternalException, all
			// tagged with the tar file.
			FileSystemException fse = except as FileSystemException;
			if (fse != null)
			{
				if (fse.Item == null)
					fse.Item = tarFile;
				return fse;
			}
			if (except is NotSupportedException)
				return new FileSystemNotSupportedException(tarFile, except);
			if (ExceptionFilter.IsPublicException(except))
				return except;
			else
				return new FileSystemInternalException(tarFile, except);
		}

		/// <summary>
		/// Same mapping as the overload above, but tags this folder as the item.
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
			else
				return new FileSystemInternalException(this, except);
		}

		internal TarStorageHandler TarHandler
		{
			get { return m_handler; }
		}
	}

	/// <summary>
	/// Orders ItemPair entries by the storage offset of their current item. Anything other than a
	/// TarredFile or TarredFolder throws FileSystemInternalException.
	/// </summary>
	internal class TarredItemComparer : IComparer
	{
		/// <summary>
		/// A single shared instance; the private constructor stops any others being made.
		/// </summary>
		public static IComparer DefaultComparer = new TarredItemComparer();

		private TarredItemComparer()
		{}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			ItemPair xPair = x as ItemPair;
			ItemPair yPair = y as ItemPair;
			if (xPair == null || yPair == null)
				throw new FileSystemInternalException("Invalid parameter types for IComparer implementation.");
			Int64 xPosition = 0;
			Int64 yPosition = 0;
			TarredFile xFile = xPair.current as TarredFile;
			if (xFile == null)
			{
				TarredFolder xFolder = xPair.current as TarredFolder;
				if (xFolder == null)
					throw new FileSystemInternalException("Invalid parameter types for IComparer implementation.");
				xPosition = xFolder.StorageOffset;
			}
			else
			{
				xPosition = xFile.StorageOffset;
			}
			TarredFile yFile = yPair.current as TarredFile;
			if (yFile == null)
			{
				TarredFolder yFolder = yPair.current as TarredFolder;
				if (yFolder == null)
					throw new FileSystemInternalException("Invalid parameter types for IComparer implementation.");
				yPosition = yFolder.StorageOffset;
			}
			else
			{
				yPosition = yFile.StorageOffset;
			}
			// For example, offsets 1024 and 512 give a positive result, so the item at 512 sorts
			// first.
			return xPosition.CompareTo(yPosition);
		}

		#endregion
	}
}
