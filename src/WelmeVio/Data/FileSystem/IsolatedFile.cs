/*
 * Wraps a file in the current user's domain isolated storage, using the store held in
 * IsolatedFolder.m_domainStore, behind the AbstractFile operations. The constructor turns the
 * given name into a full name that starts with the directory separator. It also caches the file
 * size, which only RefreshSize reads again, and which Create and Delete reset to zero. Existence
 * is checked against the store on every call, and the open, create, delete and refresh members
 * throw before touching the store when the file is in the wrong state. Renaming an existing file
 * copies its bytes into a new file and then deletes the original. No attributes or timestamps are
 * available.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.FileSystem
{

	/// <summary>
	/// Represents an isolated storage file.
	/// </summary>
	public class IsolatedFile : AbstractFile
	{
		#region Fields

		private string m_name = string.Empty;
		private string m_fullName = string.Empty;
		/// <summary>
		/// -1 means the size is unknown; RefreshSize also stores it whenever the file cannot be
		/// opened.
		/// </summary>
		private long m_size = -1;

		#endregion Fields

		#region Constructors

		public IsolatedFile(string fileName)
		{
			#region Before the call to base, check the arguments and initialize members

			// Only trailing whitespace is trimmed, so "  a.txt " becomes "  a.txt", and a name
			// that trims to nothing is rejected.
			if (fileName == null) { throw new ArgumentNullException("fileName"); }
			fileName = fileName.TrimEnd();
			if (fileName.Length == 0) { throw new ArgumentException("The file name is empty or contains only whitespace.", "fileName"); }
			if (fileName.IndexOfAny(InvalidChars) != -1) { throw new ArgumentException("The file name contains invalid characters.", "fileName"); }

			// With '\' as separator and '/' as the alternate, "docs/a.txt" becomes "docs\a.txt"
			// here and "\docs\a.txt" after the prefix below, which is the form FullName and every
			// store call use.
			fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			// A trailing separator would leave GetFileName with an empty name, so such a name is
			// rejected as a folder.
			if (fileName.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				throw new ArgumentException("The fileName is not a file", "fileName");
			}

			if (!fileName.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fileName = Path.DirectorySeparatorChar.ToString() + fileName;
			}

			m_fullName = fileName;

			m_name = StringCheck.ReplaceNull(Path.GetFileName(fileName));
			if (m_name.Length == 0) { throw new ArgumentException("The file name represents a folder name.", "fileName"); }

			#endregion Before the call to base, check the arguments and initialize members

			// The size is read at once; a missing file just leaves -1, since RefreshSize catches
			// its own failures, and the outer catch keeps any other error from failing
			// construction.
			try
			{
				RefreshSize();
			}
			catch
			{
				// If something goes wrong, ignore the exception and let the caller understand it later.
			}
		}

		#endregion Constructors

		#region Protected members

		/// <summary>
		/// Returns the cached size from construction, creation, deletion or the last Refresh, not a
		/// live value, so bytes written through OpenWrite show up only after Refresh.
		/// </summary>
		protected override long DoSize
		{
			get
			{
				if (!this.Exists) { throw new ItemDoesNotExistException(this); }
				return m_size;
			}
		}

		protected override string DoName
		{
			get { return m_name; }
			set
			{
				// String == compares ordinally, so a change of letter case alone still goes
				// through the full rename.
				if (value == this.Name) { return; }

				if (this.Exists)
				{
					// A parent folder's full name always ends with the separator, so appending
					// value gives a path such as "\docs\" + "b.txt".
					string parentFolderFullName = this.ParentFolder.FullName;

					// From this point, do not use the value parameter, but retrieve the final file name
					// from the newFile variable.

					IsolatedFile newFile = new IsolatedFile(parentFolderFullName + value);
					// The target is created empty first; DoCreate throws
					// ItemAlreadyExistsException when a file of that name already exists, before
					// any data is copied.
					newFile.Create();
					bool done = false;
					try
					{
						using (Stream readerStream = this.OpenRead())
						{
							// Passing true asks for an overwriting stream on the new file.
							using (Stream writerStream = newFile.OpenWrite(true))
							{
								// Copies in 64 KiB chunks until Read returns 0 at the end of the
								// stream.
								byte[] buffer = new byte[65536];
								int bytesCount;
								while ((bytesCount = readerStream.Read(buffer, 0, buffer.Length)) > 0)
								{
									writerStream.Write(buffer, 0, bytesCount);
								}
							}
						}

						// The original is deleted only after the using blocks have closed both
						// streams, and done is set right after, so the catch below never removes
						// the copy once it is the only one left.
						this.Delete();
						done = true;

						// Names are taken from newFile, whose constructor has normalized them, and
						// not from value.
						m_fullName = newFile.FullName;
						m_name = newFile.Name;
					}
					catch (Exception except)
					{
						if (!done)
						{
							// Errors here should be ignored and not hide the main issue.
							try { newFile.Delete(); }
							catch { }
						}

						// If a detailed exception exists, throw it with extra information
						if ((except is FileSystemIOException) || (except is IOException))
						{
							// I/O failures are wrapped with this item attached; any other
							// exception falls through to the bare throw, which keeps its stack
							// trace.
							throw new FileSystemException("An I/O exception occurred while renaming the item.", this, except);
						}

						// Throw anything the client might understand
						throw;
					}
				}
				else
				{
					// A file that is not in the store only changes its in-memory names.
					m_fullName = this.ParentFolder.FullName + value;
					m_name = value;
				}
			}
		}

		protected override string DoFullName
		{
			get { return m_fullName; }
		}

		/// <summary>
		/// Each Has* property here returns false and each matching value accessor throws
		/// FileSystemInternalException, so no attribute or timestamp is ever read from the store.
		/// </summary>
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
			get { throw new FileSystemInternalException("DoHasLastAccessDateTime should never be called since DoHasLastAccessDateTime returns false."); }
			set { throw new FileSystemInternalException("DoHasLastAccessDateTime should never be called since DoHasLastAccessDateTime returns false."); }
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				try
				{
					// GetDirectoryName of "\docs\a.txt" gives "\docs", which IsolatedFolder turns
					// into "\docs\"; for "\a.txt" it gives "\", the root.
					return new IsolatedFolder(StringCheck.ReplaceNull(Path.GetDirectoryName(this.FullName)));
				}
				catch (PathTooLongException ptle)
				{
					throw new FileSystemIOException("The parent folder's full name is too long for file : " + this.FullName, null, ptle);
				}
			}
		}

		protected override AbstractFolder DoRootFolder
		{
			// The empty name becomes a lone separator, which IsolatedFolder marks as the root.
			get { return new IsolatedFolder(string.Empty); }
		}

		protected override bool DoExists
		{
			get
			{
                // The full path itself is used as the search pattern, so a non-empty result means
                // the file is present; a missing directory or a store error counts as absent.
                try { return IsolatedFolder.m_domainStore.GetFileNames(this.FullName).Length != 0; }
				catch (DirectoryNotFoundException) { return false; }
				catch (IsolatedStorageException) { return false; }
			}
		}

		protected override IBatchUpdateable BatchUpdateable
		{
			get { return null; }
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			if (this.Exists) { throw new ItemAlreadyExistsException(this); }
			if (!this.ParentFolder.Exists) { throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this); }

			try
			{
                IsolatedStorageFile domain = IsolatedFolder.m_domainStore;
                // FileMode.CreateNew fails if a file of that name has appeared since the Exists
                // check; the stream is closed at once, leaving an empty file that matches m_size =
                // 0.
                IsolatedStorageFileStream stream = new IsolatedStorageFileStream(this.FullName, FileMode.CreateNew, domain);
				stream.Close();

				m_size = 0;
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemException("The physical file represented by the item could not be created.", this, ise);
			}
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }

			RefreshSize();
		}

		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }


			try
			{
                IsolatedStorageFile domain = IsolatedFolder.m_domainStore;
				return new IsolatedStorageFileStream(this.FullName, FileMode.Open, FileAccess.Read, share, domain);
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemIOException("The file item could not be opened for reading.", this, ise);
			}
		}

		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }

			try
			{
                IsolatedStorageFile domain = IsolatedFolder.m_domainStore;
				// Overwrite uses FileMode.Create, which truncates the file; otherwise
				// FileMode.Append places writes at the current end.
				if (overwrite)
				{
					return new IsolatedStorageFileStream(this.FullName, FileMode.Create, FileAccess.Write, share, domain);
				}
				else
				{
					return new IsolatedStorageFileStream(this.FullName, FileMode.Append, FileAccess.Write, share, domain);
				}
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemIOException("The file item could not be opened for writing.", this, ise);
			}
		}

		#endregion Protected members

		#region Public members

		public override bool IsSameAs(FileSystemItem target)
		{
			if (target == null) { return false; }
			// Both the type and the exact full name must match, so "\a.txt" and "\A.txt" are
			// different items here.
			return ((target is IsolatedFile) && (this.FullName == target.FullName));
		}

		#endregion Public members

		#region Private members

		/// <summary>
		/// Every path counts as not rooted for isolated files.
		/// </summary>
		protected override bool IsPathRooted(string path)
		{
			return false;
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			if (!this.Exists) { throw new ItemDoesNotExistException(this); }

			try
			{
                IsolatedStorageFile domain = IsolatedFolder.m_domainStore;
                domain.DeleteFile(this.FullName);

				m_size = 0;
			}
			catch (IsolatedStorageException ise)
			{
				throw new FileSystemException("The item could not be deleted.", this, ise);
			}
		}

		private void RefreshSize()
		{
			try
			{
                IsolatedStorageFile domain = IsolatedFolder.m_domainStore;
				// FileMode.Open reads Length without creating the file; any failure, including a
				// missing file, sets -1.
				using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(this.FullName, FileMode.Open, domain))
				{
					m_size = stream.Length;
				}
			}
			catch { m_size = -1; }
		}

		#endregion Private members

	}

}
