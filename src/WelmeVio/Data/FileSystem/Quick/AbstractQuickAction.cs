using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace WelmeVio.Data.FileSystem.Quick
{
	/// <summary>
	/// Shared work of the Quick classes (QuickZip, QuickTar, QuickGZip, QuickFtp): turning the
	/// paths and masks they are given into items, listing an archive's files, and keeping the
	/// callbacks handed to the current call.
	/// </summary>
	public abstract class AbstractQuickAction
	{
		private Hashtable m_userData = new Hashtable();

		/// <summary>
		/// Makes the listing item for a file found in a folder; null leaves it out.
		/// </summary>
		protected abstract AbstractQuickActionItem OnGetFolderContentItemFound(FileSystemItem fileSystemItem);

		public void AddUserData(string key, object[] value)
		{
			m_userData[key] = value;
		}

		public object[] GetUserData(string key)
		{
			return (object[])m_userData[key];
		}

		public void ResetUserData()
		{
			m_userData.Clear();
		}

		/// <summary>
		/// Lists the files of the folder that match the masks.
		/// </summary>
		public AbstractQuickActionItem[] GetFolderContents(AbstractFolder folder, bool recursive, params string[] fileMasks)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			object[] filters = (fileMasks == null || fileMasks.Length == 0) ? new object[0] : new object[] { fileMasks.Length == 1 ? (object)fileMasks[0] : new OrFilter(fileMasks) };

			List<AbstractQuickActionItem> items = new List<AbstractQuickActionItem>();
			foreach (AbstractFile file in folder.GetFiles(recursive, filters))
			{
				AbstractQuickActionItem item = OnGetFolderContentItemFound(file);
				if (item != null)
					items.Add(item);
			}

			return items.ToArray();
		}

		/// <summary>
		/// Deletes from the folder the files that match the masks.
		/// </summary>
		public void RemoveFiles(AbstractFolder folder, bool recursive, params string[] fileMasks)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			if (fileMasks == null || fileMasks.Length == 0)
				throw new ArgumentNullException("fileMasks");

			object filter = fileMasks.Length == 1 ? (object)fileMasks[0] : new OrFilter(fileMasks);
			foreach (AbstractFile file in folder.GetFiles(recursive, filter))
				file.Delete();
		}

		/// <summary>
		/// Turns paths into items. With isFromDiskPath the paths name disk files and folders
		/// (a last part with wildcards is a mask); otherwise they are relative to the folder
		/// (an archive). A folder named whole is taken whole; a mask takes the matching files
		/// and, when recursive, the subfolders.
		/// </summary>
		public List<FileSystemItem> CreateItemListFromPaths(AbstractFolder folder, bool isFromDiskPath, string[] paths, bool recursive, Filter filter)
		{
			if (paths == null)
				throw new ArgumentNullException("paths");

			List<FileSystemItem> items = new List<FileSystemItem>();

			foreach (string path in paths)
			{
				if (path == null)
					throw new ArgumentNullException("paths");

				string itemPath = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
				string mask = Path.GetFileName(itemPath);
				bool hasMask = mask.IndexOfAny(new char[] { '*', '?' }) != -1;
				string folderPath = hasMask ? Path.GetDirectoryName(itemPath) : itemPath;

				AbstractFolder parent;
				if (isFromDiskPath)
				{
					string fullPath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);

					if (!hasMask)
					{
						if (File.Exists(fullPath))
						{
							AddItem(items, new DiskFile(fullPath), filter);
							continue;
						}

						if (!Directory.Exists(fullPath))
							throw new ItemDoesNotExistException("The path does not exist: " + path, null);

						AddItem(items, new DiskFolder(fullPath), filter);
						continue;
					}

					parent = new DiskFolder(fullPath);
				}
				else
				{
					string relative = (folderPath ?? string.Empty).Trim(Path.DirectorySeparatorChar);

					if (!hasMask)
					{
						AbstractFile file = folder.GetFile(relative);
						if (file.Exists)
						{
							AddItem(items, file, filter);
							continue;
						}

						AbstractFolder named = folder.GetFolder(relative);
						if (!named.Exists)
							throw new ItemDoesNotExistException("The path does not exist: " + path, null);

						AddItem(items, named, filter);
						continue;
					}

					parent = (relative.Length == 0) ? folder : folder.GetFolder(relative);
				}

				if (!parent.Exists)
					throw new ItemDoesNotExistException(parent);

				foreach (FileSystemItem child in parent.GetItems(false))
				{
					if (child is AbstractFolder)
					{
						if (recursive)
							AddItem(items, child, filter);
					}
					else if (Utils.Files.FileMatching.MatchName(child.Name, mask, false))
					{
						AddItem(items, child, filter);
					}
				}
			}

			return items;
		}

		private static void AddItem(List<FileSystemItem> items, FileSystemItem item, Filter filter)
		{
			if (filter == null || !Filter.AppliesTo(item, filter.Scope) || filter.IsItemMatching(item))
				items.Add(item);
		}
	}

	/// <summary>
	/// A file listed by a Quick class.
	/// </summary>
	public abstract class AbstractQuickActionItem
	{
		protected AbstractFile m_abstractFile;

		protected AbstractQuickActionItem(AbstractFile abstractFile)
		{
			m_abstractFile = abstractFile;
		}

		public string Name
		{
			get { return m_abstractFile.Name; }
		}

		public string FullName
		{
			get { return m_abstractFile.FullName; }
		}

		public long Size
		{
			get { return m_abstractFile.Size; }
		}

		public FileAttributes Attributes
		{
			get { return m_abstractFile.Attributes; }
		}

		public DateTime LastWriteDateTime
		{
			get { return m_abstractFile.LastWriteDateTime; }
		}

		public DateTime CreationDateTime
		{
			get { return m_abstractFile.CreationDateTime; }
		}

		public DateTime LastAccessDateTime
		{
			get { return m_abstractFile.LastAccessDateTime; }
		}
	}
}
