/*
 * Represents a folder in the user's domain isolated storage as an AbstractFolder, and holds the
 * store that IsolatedFile uses too. A full name always starts and ends with the directory
 * separator, and a lone separator means the root. Child paths are therefore plain concatenations,
 * and the trailing separator is trimmed off before the store is called. Listing builds new
 * IsolatedFolder and IsolatedFile objects from the bare names the store returns. Renaming an
 * existing folder creates the new folder, moves each child into it and deletes the old one. No
 * attributes or timestamps are available.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.FileSystem
{

	/// <summary>
	/// Represents an isolated storage folder.
	/// </summary>
	public class IsolatedFolder : AbstractFolder
	{
        /// <summary>
        /// One store, opened when the type is initialized and shared by every IsolatedFolder and
        /// IsolatedFile; GetUserStoreForDomain scopes it by user, domain identity and assembly
        /// identity.
        /// </summary>
        internal static IsolatedStorageFile m_domainStore = IsolatedStorageFile.GetUserStoreForDomain();
        
        #region Fields

		private string m_name = string.Empty;
		private string m_fullName = string.Empty;

		#endregion Fields

		#region Constructors

		public IsolatedFolder(string folderName)
		{
			#region Before the call to base, check the arguments and initialize members

			// Unlike IsolatedFile, an empty or whitespace name is allowed here, and it becomes the
			// root.
			if (folderName == null) { throw new ArgumentNullException("folderName"); }

			folderName = folderName.TrimEnd();
			if (folderName.IndexOfAny(InvalidChars) != -1) { throw new ArgumentException("The folder name contains invalid characters.", "folderName"); }

			folderName = folderName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			if (!folderName.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				folderName = Path.DirectorySeparatorChar.ToString() + folderName;
			}

			// With '\' as separator, "docs/sub" becomes "\docs\sub\" and "" becomes "\".
			if (!folderName.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				folderName = folderName + Path.DirectorySeparatorChar.ToString();
			}
			m_fullName = folderName;

			if (m_fullName == Path.DirectorySeparatorChar.ToString())
			{
				m_name = string.Empty;
				m_isRoot = true;
			}
			else
			{
				// The trailing separator is trimmed first because GetFileName of "\docs\sub\" is
				// empty; "\docs\sub" gives "sub".
				m_name = StringCheck.ReplaceNull(Path.GetFileName(m_fullName.TrimEnd(Path.DirectorySeparatorChar)));
			}

			#endregion Before the call to base, check the arguments and initialize members
		}

		#endregion Constructors

		#region Protected members

		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			try
			{
                IsolatedStorageFile domain = m_domainStore;
				// The "*" pattern after the folder path lists this folder's entries, and the store
				// returns bare names, so FullName is put in front of each; folders fill the front
				// of the array and files follow.
				string[] fileNames = domain.GetFileNames(this.FullName + "*");
				string[] folderNames = domain.GetDirectoryNames(this.FullName + "*");
				FileSystemItem[] items = new FileSystemItem[folderNames.Length + fileNames.Length];
				for (int i = 0; i < folderNames.Length; i++)
				{
					items[i] = new IsolatedFolder(this.FullName + folderNames[i]);
				}

				for (int i = 0; i < fileNames.Length; i++)
				{
					items[folderNames.Length + i] = new IsolatedFile(this.FullName + fileNames[i]);
				}

				return items;
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemException("The list of child items could not be retrieved from the folder.", this, ise);
			}
		}

		protected override string DoName
		{
			get { return m_name; }
			set
			{
				// String == compares ordinally, so a change of letter case alone still renames.
				if (value == this.Name) { return; }

				if (this.Exists)
				{
					string parentFolderFullName = this.ParentFolder.FullName;

					// From this point, do not use the value parameter, but retrieve the final folder name
					// from the newFolder variable.

					IsolatedFolder newFolder = new IsolatedFolder(parentFolderFullName + value);
					// The target folder must exist before any child can be moved into it.
					newFolder.Create();
					foreach (FileSystemItem subItem in this.GetItems(false))
					{
						subItem.MoveTo(newFolder, true);
					}

					// This folder is deleted only after every child has moved out, because
					// IsolatedStorageFile.DeleteDirectory removes only empty directories.
					this.Delete();
					m_fullName = newFolder.FullName;
					m_name = newFolder.Name;
				}
				else
				{
					// The separator is appended to keep the full-name form used by every other
					// member.
					m_fullName = this.ParentFolder.FullName + value + Path.DirectorySeparatorChar;
					m_name = value;
				}
			}
		}


		protected override string DoFullName
		{
			get { return m_fullName; }
		}

		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		protected override FileAttributes DoAttributes
		{
			get { throw new FileSystemInternalException("DoAttributes should never be called since DoHasAttributes returns false."); }
			set { throw new FileSystemInternalException("DoAttributes should never be called since DoHasAttributes returns false."); }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		protected override DateTime DoCreationDateTime
		{
			get { throw new FileSystemInternalException("DoCreationDateTime should never be called since DoHasCreationDateTime returns false."); }
			set { throw new FileSystemInternalException("DoCreationDateTime should never be called since DoHasCreationDateTime returns false."); }
		}

		protected override bool DoHasLastWriteDateTime
		{
			get { return false; }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get { throw new FileSystemInternalException("DoLastWriteDateTime should never be called since DoHasLastWriteDateTime returns false."); }
			set { throw new FileSystemInternalException("DoLastWriteDateTime should never be called since DoHasLastWriteDateTime returns false."); }
		}

		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { throw new FileSystemInternalException("DoLastAccessDateTime should never be called since DoHasLastAccessDateTime returns false."); }
			set { throw new FileSystemInternalException("DoLastAccessDateTime should never be called since DoHasLastAccessDateTime returns false."); }
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				// Only the root trims to "", and it gets null as its parent; "\docs\sub" gives
				// "\docs", and "\docs" gives "\", the root.
				string name = FullName.TrimEnd(Path.DirectorySeparatorChar);
				if (name.Length > 0)
				{
					string parentFolderName = string.Empty;

					try
					{
						parentFolderName = StringCheck.ReplaceNull(Path.GetDirectoryName(name));
					}
					catch (PathTooLongException ptle)
					{
						throw new FileSystemIOException("The parent folder's full name is too long for folder : " + this.FullName, null, ptle);
					}

					if ((parentFolderName != null) && (parentFolderName.Length > 0))
					{
						return new IsolatedFolder(parentFolderName);
					}
				}

				return null;
			}
		}
		
		protected override AbstractFolder DoRootFolder
		{
			get { return new IsolatedFolder(string.Empty); }
		}

		protected override bool DoExists
		{
			get
			{
				// The root is never looked up in the store.
				if (this.IsRoot) { return true; }

				try
				{
					string folderName = this.FullName.TrimEnd(Path.DirectorySeparatorChar);
                    IsolatedStorageFile domain = m_domainStore;

					// As in IsolatedFile, the path is the search pattern, and a non-empty match
					// means the folder exists.
					return domain.GetDirectoryNames(folderName).Length != 0;
				}
				catch (DirectoryNotFoundException)
				{
					return false;
				}
				catch (IsolatedStorageException)
				{
					return false;
				}
			}
		}

		protected override IBatchUpdateable BatchUpdateable
		{
			get { return null; }
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			if (this.Exists) { throw new ItemAlreadyExistsException(this); }
			// ParentFolder is null only for the root, which always exists and so is already
			// rejected above.
			if ((this.ParentFolder != null) && (!this.ParentFolder.Exists))
			{
				throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
			}

			try
			{
				string folderName = this.FullName.TrimEnd(Path.DirectorySeparatorChar);
                IsolatedStorageFile domain = m_domainStore;
				domain.CreateDirectory(folderName);
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemException("The physical folder represented by the item could not be created.", this, ise);
			}
		}
	
		/// <summary>
		/// Nothing is cached for a folder, so a refresh only confirms that it still exists.
		/// </summary>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }
		}

		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			// FullName ends with the separator, so appending the name gives a valid child path.
			return new IsolatedFile(this.FullName + fileName);
		}

		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			return new IsolatedFolder(this.FullName + folderName);
		}

		#endregion Protected members

		#region Public members

		public override bool IsSameAs(FileSystemItem target)
		{
			if (target == null) { return false; }
			return ((target is IsolatedFolder) && (this.FullName == target.FullName));
		}

		#endregion Public members

		#region Private members

		protected override bool IsPathRooted(string path)
		{
			return false;
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }

			try
			{
				string folderName = this.FullName.TrimEnd(Path.DirectorySeparatorChar);              
                IsolatedStorageFile domain = m_domainStore;
                // A folder that still has children makes DeleteDirectory throw
                // IsolatedStorageException, which is wrapped below.
                domain.DeleteDirectory(folderName);
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemException("The physical folder represented by the item could not be deleted.", this, ise);
			}
		}

		#endregion Private members

	}
}
