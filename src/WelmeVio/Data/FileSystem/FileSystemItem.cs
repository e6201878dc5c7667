using System;
using System.Collections;
using System.IO;

namespace WelmeVio.Data.FileSystem
{
	/// <summary>
	/// Base of every file and folder of the file systems (disk, memory, zip, tar, gzip, FTP...).
	/// The public members check the call and open an events session; the Do members, which each
	/// file system overrides, do the work.
	/// </summary>
	public abstract class FileSystemItem
	{
		/// <summary>
		/// Characters that a name or a path cannot hold.
		/// </summary>
		/// <summary>
		/// The separator of the folders in the full names.
		/// </summary>
		public static readonly string FolderSeparator = Path.DirectorySeparatorChar.ToString();

		protected internal static readonly char[] InvalidChars = new char[] { '"', '<', '>', '|', '*', '?', '\0' };

		protected FileSystemItem()
		{
		}

		#region Do members

		protected abstract string DoName { get; set; }

		protected abstract string DoFullName { get; }

		protected abstract FileAttributes DoAttributes { get; set; }

		protected abstract DateTime DoCreationDateTime { get; set; }

		protected abstract DateTime DoLastWriteDateTime { get; set; }

		protected abstract DateTime DoLastAccessDateTime { get; set; }

		protected virtual bool DoHasAttributes
		{
			get { return true; }
		}

		protected virtual bool DoHasCreationDateTime
		{
			get { return true; }
		}

		protected virtual bool DoHasLastWriteDateTime
		{
			get { return true; }
		}

		protected virtual bool DoHasLastAccessDateTime
		{
			get { return true; }
		}

		protected abstract AbstractFolder DoParentFolder { get; }

		protected abstract AbstractFolder DoRootFolder { get; }

		protected abstract bool DoExists { get; }

		/// <summary>
		/// The batch that commits changes made to this item's file system, or null.
		/// </summary>
		protected virtual IBatchUpdateable BatchUpdateable
		{
			get { return this as IBatchUpdateable; }
		}

		protected abstract void DoRefresh(FileSystemEventsSession session);

		protected internal abstract void DoDelete(FileSystemEventsSession session);

		protected internal abstract void DoCreate(FileSystemEventsSession session);

		protected abstract bool IsPathRooted(string path);

		public abstract bool IsSameAs(FileSystemItem target);

		/// <summary>
		/// Copies this item's dates and attributes to the target, where both keep them, then
		/// lets the target take what else it keeps from this item.
		/// </summary>
		protected virtual void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
			// Attributes wait until the data is written, a read-only one would refuse the writing.
			if (this.HasAttributes && targetItem.HasAttributes && !session.ApplyingBeforeData)
				ApplyProperty(delegate { targetItem.DoAttributes = this.Attributes; });

			if (this.HasCreationDateTime && targetItem.HasCreationDateTime && this.CreationDateTime != DateTime.MinValue)
				ApplyProperty(delegate { targetItem.CreationDateTime = this.CreationDateTime; });

			if (this.HasLastWriteDateTime && targetItem.HasLastWriteDateTime && this.LastWriteDateTime != DateTime.MinValue)
				ApplyProperty(delegate { targetItem.LastWriteDateTime = this.LastWriteDateTime; });

			if (this.HasLastAccessDateTime && targetItem.HasLastAccessDateTime && this.LastAccessDateTime != DateTime.MinValue)
				ApplyProperty(delegate { targetItem.LastAccessDateTime = this.LastAccessDateTime; });

			targetItem.DoApplyPropertiesFrom(session, this);
		}

		/// <summary>
		/// A property the target's file system cannot keep is left as it is.
		/// </summary>
		private static void ApplyProperty(Action apply)
		{
			try
			{
				apply();
			}
			catch (FileSystemNotSupportedException)
			{
			}
		}

		/// <summary>
		/// Takes from the source item what this file system keeps beyond the dates and
		/// attributes (a tar entry its expected size); the common properties are already set.
		/// </summary>
		protected virtual void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			if (sourceItem == null)
				throw new ArgumentNullException("sourceItem");
		}

		/// <summary>
		/// Refuses a date the file system cannot keep.
		/// </summary>
		protected virtual void EnsureDateIsValid(DateTime value)
		{
		}

		#endregion

		#region Public properties

		public string Name
		{
			get { return DoName; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				if (value.Length == 0 || value.IndexOfAny(InvalidChars) != -1 || value.IndexOf(Path.DirectorySeparatorChar) != -1)
					throw new ArgumentException("The name is empty or contains invalid characters.", "value");

				DoName = value;
			}
		}

		public string FullName
		{
			get { return DoFullName; }
		}

		public FileAttributes Attributes
		{
			get { return DoAttributes; }
			set { DoAttributes = value; }
		}

		public DateTime CreationDateTime
		{
			get { return DoCreationDateTime; }
			set
			{
				EnsureDateIsValid(value);
				DoCreationDateTime = value;
			}
		}

		public DateTime LastWriteDateTime
		{
			get { return DoLastWriteDateTime; }
			set
			{
				EnsureDateIsValid(value);
				DoLastWriteDateTime = value;
			}
		}

		public DateTime LastAccessDateTime
		{
			get { return DoLastAccessDateTime; }
			set
			{
				EnsureDateIsValid(value);
				DoLastAccessDateTime = value;
			}
		}

		public bool HasAttributes
		{
			get { return DoHasAttributes; }
		}

		public bool HasCreationDateTime
		{
			get { return DoHasCreationDateTime; }
		}

		public bool HasLastWriteDateTime
		{
			get { return DoHasLastWriteDateTime; }
		}

		public bool HasLastAccessDateTime
		{
			get { return DoHasLastAccessDateTime; }
		}

		/// <summary>
		/// Gets the folder holding this item, or null for a root folder.
		/// </summary>
		public AbstractFolder ParentFolder
		{
			get
			{
				AbstractFolder folder = this as AbstractFolder;
				if (folder != null && folder.IsRoot)
					return null;

				return DoParentFolder;
			}
		}

		public AbstractFolder RootFolder
		{
			get { return DoRootFolder; }
		}

		public bool Exists
		{
			get { return DoExists; }
		}

		/// <summary>
		/// Gets the file that holds this item's file system (the zip file of a zipped item), or
		/// null when the item is not hosted in a file.
		/// </summary>
		public virtual AbstractFile HostFile
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the item's full name, prefixed with the name of its host file where there is one.
		/// </summary>
		public virtual string HostedFullName
		{
			get
			{
				AbstractFile host = this.HostFile;
				if (host == null)
					return this.FullName;

				return host.HostedFullName + Path.DirectorySeparatorChar + this.FullName.TrimStart(Path.DirectorySeparatorChar);
			}
		}

		#endregion

		#region Public methods

		public void Create()
		{
			Create(null, null);
		}

		public void Create(FileSystemEvents events, object userData)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				if (DoExists)
					throw new ItemAlreadyExistsException(this);

				// The folders above are made first, so a path can be created in one call.
				AbstractFolder parent = this.ParentFolder;
				if (parent != null && !parent.Exists)
					parent.Create(events, userData);

				DoCreate(session);
			}
		}

		public void Delete()
		{
			Delete(null, null);
		}

		public void Delete(FileSystemEvents events, object userData)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				DoDelete(session);
			}
		}

		public void Refresh()
		{
			Refresh(null, null);
		}

		public void Refresh(FileSystemEvents events, object userData)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				DoRefresh(session);
			}
		}

		public void ApplyPropertiesTo(FileSystemItem targetItem)
		{
			ApplyPropertiesTo(null, null, targetItem);
		}

		public void ApplyPropertiesTo(FileSystemEvents events, object userData, FileSystemItem targetItem)
		{
			if (targetItem == null)
				throw new ArgumentNullException("targetItem");

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				DoApplyPropertiesTo(session, targetItem);
			}
		}

		/// <summary>
		/// Copies this item into the destination folder and returns the copy.
		/// </summary>
		public FileSystemItem CopyTo(AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			return CopyTo(null, null, destinationFolder, replaceExistingFiles);
		}

		public FileSystemItem CopyTo(FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			if (destinationFolder == null)
				throw new ArgumentNullException("destinationFolder");

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				BuildList(session, destinationFolder, true, true, true, new Filter[0]);
				return RunListCopy(session, destinationFolder, replaceExistingFiles);
			}
		}

		/// <summary>
		/// Moves this item into the destination folder: it is copied, then deleted here.
		/// </summary>
		public FileSystemItem MoveTo(AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			return MoveTo(null, null, destinationFolder, replaceExistingFiles);
		}

		public FileSystemItem MoveTo(FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			FileSystemItem copy = CopyTo(events, userData, destinationFolder, replaceExistingFiles);
			Delete(events, userData);
			return copy;
		}

		public override string ToString()
		{
			return this.FullName;
		}

		#endregion

		#region Copy list

		internal FileSystemEventsSession CreateSession(FileSystemEvents events, object userData)
		{
			if (events == null)
				events = new EmptyFileSystemEvents();

			return events.CreateSession(this, userData);
		}

		/// <summary>
		/// Adds to the session's copy list this item and, for a folder, what it holds, each paired
		/// with the folder it goes to. The destination's batch is opened so that its file system
		/// commits the copy once.
		/// </summary>
		protected internal virtual void BuildList(FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, Filter[] filters)
		{
			if (!forward)
				return;

			AbstractFolder destinationFolder = destination as AbstractFolder;
			if (destinationFolder == null)
				throw new ArgumentException("The destination must be a folder.", "destination");

			if (this is AbstractFile)
			{
				if (Filter.IsItemMatchingAll(this, filters))
					session.AddToList(new ItemPair(this, destinationFolder));

				return;
			}

			AbstractFolder folder = (AbstractFolder)this;

			// With includeFolders the folder itself is copied, with its items inside; without it
			// only its items are, straight into the destination.
			if (includeFolders)
			{
				session.AddToList(new ItemPair(this, destinationFolder));
				folder.AddContentsToList(session, destinationFolder.GetFolder(folder.Name), recursive, filters);
			}
			else
			{
				folder.AddContentsToList(session, destinationFolder, recursive, filters);
			}
		}

		/// <summary>
		/// Lets the destination take part in the list (forward false), then copies the list.
		/// </summary>
		internal FileSystemItem RunListCopy(FileSystemEventsSession session, AbstractFolder destinationFolder, bool replaceExistingFiles)
		{
			destinationFolder.BuildList(session, this, false, true, true, new Filter[0]);

			IBatchUpdateable batch = destinationFolder.BatchUpdateable;
			if (batch != null)
				batch.BeginUpdate(session.Events, session.UserData);

			try
			{
				return ListCopyTo(session, replaceExistingFiles);
			}
			finally
			{
				if (batch != null)
					batch.EndUpdate(session.Events, session.UserData);
			}
		}

		/// <summary>
		/// Copies every pair of the session's list, in the order of the comparer a file system
		/// assigned, and returns the copy of the first item.
		/// </summary>
		protected virtual FileSystemItem ListCopyTo(FileSystemEventsSession session, bool replaceExistingFiles)
		{
			ArrayList pairs = session.GetSortedList();

			long totalBytes = 0;
			foreach (ItemPair pair in pairs)
			{
				AbstractFile file = pair.current as AbstractFile;
				if (file != null && file.Exists)
					totalBytes += file.Size;
			}

			session.InitializeProgression(pairs.Count, totalBytes);

			FileSystemItem first = null;

			foreach (ItemPair pair in pairs)
			{
				session.CheckAbort();
				FileSystemItem copy = CopyPair(session, pair, replaceExistingFiles);

				if (first == null)
					first = copy;
			}

			return first;
		}

		private FileSystemItem CopyPair(FileSystemEventsSession session, ItemPair pair, bool replaceExistingFiles)
		{
			AbstractFolder targetFolder = (AbstractFolder)pair.target;

			while (true)
			{
				try
				{
					AbstractFile sourceFile = pair.current as AbstractFile;
					if (sourceFile != null)
					{
						AbstractFile targetFile = targetFolder.GetFile(sourceFile.Name);
						session.OnItemProgression(sourceFile, targetFile);
						sourceFile.CopyFileTo(session, targetFile, replaceExistingFiles);
						return targetFile;
					}

					AbstractFolder sourceFolder = (AbstractFolder)pair.current;
					AbstractFolder targetSubFolder = targetFolder.GetFolder(sourceFolder.Name);
					session.OnItemProgression(sourceFolder, targetSubFolder);

					if (!targetSubFolder.Exists)
					{
						if (!targetFolder.Exists)
							targetFolder.Create(session.Events, session.UserData);

						targetSubFolder.DoCreate(session);
					}

					sourceFolder.DoApplyPropertiesTo(session, targetSubFolder);
					return targetSubFolder;
				}
				catch (Exception exception)
				{
					switch (session.OnItemException(exception, pair.current, targetFolder))
					{
						case ItemExceptionAction.Retry:
							continue;
						case ItemExceptionAction.Ignore:
							return null;
						default:
							throw;
					}
				}
			}
		}

		#endregion
	}
}
