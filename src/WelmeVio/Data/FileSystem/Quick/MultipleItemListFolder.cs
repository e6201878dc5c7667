using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeVio.Data.FileSystem.Quick
{
	/// <summary>
	/// A folder made of a list of items from anywhere, so that a Quick class copies them all in
	/// one operation. With preservePaths a listed folder is copied with its tree; without it its
	/// files all land in the destination itself.
	/// </summary>
	internal class MultipleItemListFolder : AbstractFolder
	{
		private List<FileSystemItem> m_items;
		private bool m_preservePaths;
		private volatile bool m_abort;

		public MultipleItemListFolder(List<FileSystemItem> items, bool preservePaths)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			m_items = items;
			m_preservePaths = preservePaths;
		}

		/// <summary>
		/// Set by a progression callback to stop the copy in progress.
		/// </summary>
		public bool AbortCurrentOperation
		{
			get { return m_abort; }
			set { m_abort = value; }
		}

		protected internal override void BuildList(FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, Filter[] filters)
		{
			if (!forward)
				return;

			AbstractFolder destinationFolder = (AbstractFolder)destination;
			session.AbortRequested = () => m_abort;

			foreach (FileSystemItem item in m_items)
			{
				AbstractFolder folder = item as AbstractFolder;

				if (folder == null)
				{
					if (Filter.IsItemMatchingAll(item, filters))
						session.AddToList(new ItemPair(item, destinationFolder));
				}
				else if (m_preservePaths)
				{
					folder.BuildList(session, destinationFolder, true, recursive, true, filters);
				}
				else
				{
					foreach (AbstractFile file in folder.GetFiles(recursive, (object[])filters))
						session.AddToList(new ItemPair(file, destinationFolder));
				}
			}
		}

		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			return m_items.ToArray();
		}

		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			foreach (FileSystemItem item in m_items)
			{
				if (item is AbstractFile && string.Equals(item.Name, fileName, StringComparison.OrdinalIgnoreCase))
					return (AbstractFile)item;
			}

			throw new FileSystemNotSupportedException("A list folder only holds the items it was given.", this);
		}

		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			foreach (FileSystemItem item in m_items)
			{
				if (item is AbstractFolder && string.Equals(item.Name, folderName, StringComparison.OrdinalIgnoreCase))
					return (AbstractFolder)item;
			}

			throw new FileSystemNotSupportedException("A list folder only holds the items it was given.", this);
		}

		protected override string DoName
		{
			get { return string.Empty; }
			set { throw new FileSystemNotSupportedException("A list folder cannot be renamed.", this); }
		}

		protected override string DoFullName
		{
			get { return Path.DirectorySeparatorChar.ToString(); }
		}

		protected override FileAttributes DoAttributes
		{
			get { return FileAttributes.Directory; }
			set { throw new FileSystemNotSupportedException(this); }
		}

		protected override DateTime DoCreationDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException(this); }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException(this); }
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException(this); }
		}

		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		protected override bool DoHasLastWriteDateTime
		{
			get { return false; }
		}

		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		protected override AbstractFolder DoParentFolder
		{
			get { return null; }
		}

		protected override AbstractFolder DoRootFolder
		{
			get { return this; }
		}

		protected override bool DoExists
		{
			get { return true; }
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
			foreach (FileSystemItem item in m_items)
				item.Refresh();
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			throw new FileSystemNotSupportedException("A list folder cannot be deleted.", this);
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			throw new FileSystemNotSupportedException("A list folder cannot be created.", this);
		}

		protected override bool IsPathRooted(string path)
		{
			return false;
		}

		public override bool IsSameAs(FileSystemItem target)
		{
			return object.ReferenceEquals(this, target);
		}
	}
}
