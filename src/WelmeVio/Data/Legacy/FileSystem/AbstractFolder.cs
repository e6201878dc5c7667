using System;
using System.Collections;
using System.IO;

namespace WelmeVio.Data.Legacy.FileSystem
{
	/// <summary>
	/// Base of the folders of every file system: it lists, finds and copies the items it holds
	/// through the Do members its file system overrides.
	/// </summary>
	public abstract class AbstractFolder : FileSystemItem
	{
		protected AbstractFolder()
		{
		}

		#region Do members

		protected abstract FileSystemItem[] DoGetChildItems(FileSystemEventsSession session);

		protected abstract AbstractFile DoGetFile(FileSystemEventsSession session, string fileName);

		protected abstract AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName);

		/// <summary>
		/// Set by the file system when the folder is the root of its file system.
		/// </summary>
		protected bool m_isRoot;

		protected virtual bool DoIsRoot
		{
			get { return m_isRoot; }
		}

		#endregion

		public bool IsRoot
		{
			get { return DoIsRoot; }
		}

		#region GetFile, GetFolder

		/// <summary>
		/// Gets the file of that relative name (it may hold folders), whether it exists or not.
		/// </summary>
		public AbstractFile GetFile(string relativeName)
		{
			return GetFile(null, null, relativeName);
		}

		public AbstractFile GetFile(FileSystemEvents events, object userData, string relativeName)
		{
			string[] parts = SplitRelativeName(relativeName, "relativeName");

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				AbstractFolder folder = this;
				for (int i = 0; i < parts.Length - 1; i++)
					folder = folder.DoGetFolder(session, parts[i]);

				return folder.DoGetFile(session, parts[parts.Length - 1]);
			}
		}

		/// <summary>
		/// Gets the folder of that relative name, whether it exists or not.
		/// </summary>
		public AbstractFolder GetFolder(string relativeName)
		{
			return GetFolder(null, null, relativeName);
		}

		public AbstractFolder GetFolder(FileSystemEvents events, object userData, string relativeName)
		{
			// A name made only of separators ("\\" or "/") stands for this folder itself.
			if (relativeName != null && relativeName.Trim('\\', '/').Length == 0 && relativeName.Length > 0)
				return this;

			string[] parts = SplitRelativeName(relativeName, "relativeName");

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				AbstractFolder folder = this;
				foreach (string part in parts)
					folder = folder.DoGetFolder(session, part);

				return folder;
			}
		}

		/// <summary>
		/// Creates the folder of that relative name if it does not exist, and returns it.
		/// </summary>
		public AbstractFolder CreateFolder(string relativeName)
		{
			AbstractFolder folder = GetFolder(relativeName);
			if (!folder.Exists)
				folder.Create();

			return folder;
		}

		/// <summary>
		/// Creates the file of that relative name and returns it; an existing one is emptied
		/// only when overwrite is true.
		/// </summary>
		public AbstractFile CreateFile(string relativeName, bool overwrite)
		{
			AbstractFile file = GetFile(relativeName);
			if (file.Exists)
			{
				if (!overwrite)
					throw new ItemAlreadyExistsException(file);

				file.OpenWrite(true).Close();
			}
			else
			{
				file.Create();
			}

			return file;
		}

		/// <summary>
		/// Creates an empty file of a name no other item of this folder has, for intermediary data.
		/// </summary>
		public AbstractFile CreateTempFile()
		{
			if (!Exists)
				Create();

			while (true)
			{
				AbstractFile file = GetFile("~tmp" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".tmp");
				if (!file.Exists)
				{
					file.Create();
					return file;
				}
			}
		}

		private string[] SplitRelativeName(string relativeName, string paramName)
		{
			if (relativeName == null)
				throw new ArgumentNullException(paramName);

			string name = relativeName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

			if (IsPathRooted(name))
				throw new ArgumentException("The name must be relative to the folder.", paramName);

			string[] parts = name.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				throw new ArgumentException("The name is empty.", paramName);

			foreach (string part in parts)
			{
				if (part.IndexOfAny(InvalidChars) != -1)
					throw new ArgumentException("The name contains invalid characters.", paramName);
			}

			return parts;
		}

		#endregion

		#region GetItems, GetFiles, GetFolders

		public FileSystemItem[] GetItems(bool recursive, params object[] filters)
		{
			return GetItems(null, null, recursive, filters);
		}

		public FileSystemItem[] GetItems(FileSystemEvents events, object userData, bool recursive, params object[] filters)
		{
			ArrayList items = Collect(events, userData, recursive, filters, true, true);
			return (FileSystemItem[])items.ToArray(typeof(FileSystemItem));
		}

		public AbstractFile[] GetFiles(bool recursive, params object[] filters)
		{
			return GetFiles(null, null, recursive, filters);
		}

		public AbstractFile[] GetFiles(FileSystemEvents events, object userData, bool recursive, params object[] filters)
		{
			ArrayList items = Collect(events, userData, recursive, filters, true, false);
			return (AbstractFile[])items.ToArray(typeof(AbstractFile));
		}

		public AbstractFolder[] GetFolders(bool recursive, params object[] filters)
		{
			return GetFolders(null, null, recursive, filters);
		}

		public AbstractFolder[] GetFolders(FileSystemEvents events, object userData, bool recursive, params object[] filters)
		{
			Filter[] filterList = Filter.GetFiltersFromParams(filters);

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				return DoGetFolders(session, recursive, filterList);
			}
		}

		/// <summary>
		/// Lists the folders of this folder that pass the filters (a file system without folders
		/// answers at once).
		/// </summary>
		protected virtual AbstractFolder[] DoGetFolders(FileSystemEventsSession session, bool recursive, Filter[] filters)
		{
			ArrayList items = new ArrayList();
			Collect(session, recursive, filters, false, true, items);
			return (AbstractFolder[])items.ToArray(typeof(AbstractFolder));
		}

		private ArrayList Collect(FileSystemEvents events, object userData, bool recursive, object[] filters, bool files, bool folders)
		{
			Filter[] filterList = Filter.GetFiltersFromParams(filters);
			ArrayList items = new ArrayList();

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				Collect(session, recursive, filterList, files, folders, items);
			}

			return items;
		}

		private void Collect(FileSystemEventsSession session, bool recursive, Filter[] filters, bool files, bool folders, ArrayList items)
		{
			session.OnScanningFolder(this);

			foreach (FileSystemItem child in DoGetChildItems(session))
			{
				AbstractFolder childFolder = child as AbstractFolder;

				if (childFolder == null)
				{
					if (files && Filter.IsItemMatchingAll(child, filters))
						items.Add(child);

					continue;
				}

				if (folders && Filter.IsItemMatchingAll(child, filters))
					items.Add(child);

				if (recursive && MayRecurseInto(childFolder, filters))
					childFolder.Collect(session, recursive, filters, files, folders, items);
			}
		}

		/// <summary>
		/// A filter whose scope holds Recurse also decides which folders are entered.
		/// </summary>
		private static bool MayRecurseInto(AbstractFolder folder, Filter[] filters)
		{
			foreach (Filter filter in filters)
			{
				if ((filter.Scope & FilterScope.Recurse) != 0 && !filter.IsItemMatching(folder))
					return false;
			}

			return true;
		}

		#endregion

		#region CopyFilesTo, MoveFilesTo

		/// <summary>
		/// Copies the items of this folder (not the folder itself) into the destination folder.
		/// </summary>
		public void CopyFilesTo(AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, params object[] filters)
		{
			CopyFilesTo(null, null, destinationFolder, recursive, replaceExistingFiles, filters);
		}

		public void CopyFilesTo(FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, params object[] filters)
		{
			if (destinationFolder == null)
				throw new ArgumentNullException("destinationFolder");

			Filter[] filterList = Filter.GetFiltersFromParams(filters);

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				BuildList(session, destinationFolder, true, recursive, false, filterList);
				RunListCopy(session, destinationFolder, replaceExistingFiles);
			}
		}

		/// <summary>
		/// Moves the items of this folder into the destination folder: the files are copied,
		/// then deleted here.
		/// </summary>
		public void MoveFilesTo(AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, params object[] filters)
		{
			MoveFilesTo(null, null, destinationFolder, recursive, replaceExistingFiles, filters);
		}

		public void MoveFilesTo(FileSystemEvents events, object userData, AbstractFolder destinationFolder, bool recursive, bool replaceExistingFiles, params object[] filters)
		{
			AbstractFile[] files = GetFiles(events, userData, recursive, filters);
			CopyFilesTo(events, userData, destinationFolder, recursive, replaceExistingFiles, filters);

			foreach (AbstractFile file in files)
				file.Delete(events, userData);
		}

		/// <summary>
		/// Adds to the copy list the items of this folder that pass the filters, each paired with
		/// the folder it goes to.
		/// </summary>
		internal void AddContentsToList(FileSystemEventsSession session, AbstractFolder targetFolder, bool recursive, Filter[] filters)
		{
			session.OnScanningFolder(this);

			foreach (FileSystemItem child in DoGetChildItems(session))
			{
				AbstractFolder childFolder = child as AbstractFolder;

				if (childFolder == null)
				{
					if (Filter.IsItemMatchingAll(child, filters))
						session.AddToList(new ItemPair(child, targetFolder));

					continue;
				}

				if (!recursive || !MayRecurseInto(childFolder, filters) || !Filter.IsItemMatchingAll(childFolder, filters))
					continue;

				session.AddToList(new ItemPair(childFolder, targetFolder));
				childFolder.AddContentsToList(session, targetFolder.GetFolder(childFolder.Name), recursive, filters);
			}
		}

		#endregion
	}
}
