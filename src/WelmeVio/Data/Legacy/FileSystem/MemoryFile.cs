using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Streams;
using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.Legacy.FileSystem
{

	/// <summary>
	/// Represents a memory-based file.
	/// </summary>
	public class MemoryFile : AbstractFile
	{
		#region Fields

		/// <summary>
		/// The root virtual drive containing the file.
		/// </summary>
		private MemoryRootHandler m_root;

		/// <summary>
		/// The name of the file within the virtual drive.
		/// </summary>
		private string m_fileName;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// A parameterless MemoryFile gets its own new MemoryRootHandler, and its relative name
		/// comes from the file that handler returns.
		/// </summary>
		public MemoryFile()
		{
			m_root = new MemoryRootHandler();
			MemoryFileHandler fileHandler = m_root.GetFile();
			m_fileName = fileHandler.Name;
		}

		public MemoryFile(string fullName)
		{
			#region Before calling MemoryFile, check the arguments

			if (fullName == null) { throw new ArgumentNullException("fullName"); }
			if (fullName.Length == 0) { throw new ArgumentException("The memory file name cannot be empty.", "fullName"); }
			fullName = fullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

			#endregion Before calling MemoryFile, check the arguments

			// fullName is passed by reference so GetRoot can rewrite it before the file is looked
			// up.
			m_root = MemoryRootHandler.GetRoot(ref fullName);

			MemoryFileHandler fileHandler = m_root.GetFile(fullName);
			// m_fileName is kept relative to the root: if the root's FullName is R and the
			// handler's is R + "dir\a.txt", m_fileName is "dir\a.txt".
			m_fileName = fileHandler.FullName.Substring(m_root.FullName.Length);
		}

		public MemoryFile(string rootName, string fullName)
		{
			#region Before calling MemoryFile, check the arguments

			if (rootName == null) { throw new ArgumentNullException("rootName"); }
			if (fullName == null) { throw new ArgumentNullException("fullName"); }
			if (rootName.Length == 0) { throw new ArgumentException("The virtual memory drive name cannot be empty.", "rootName"); }
			if (fullName.Length == 0) { throw new ArgumentException("The memory file name cannot be empty.", "fullName"); }
			fullName = fullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

			#endregion Before calling MemoryFile, check the arguments

			m_root = MemoryRootHandler.GetRoot(rootName);

			MemoryFileHandler fileHandler = m_root.GetFile(fullName);
			m_fileName = fileHandler.FullName.Substring(m_root.FullName.Length);
		}

		internal MemoryFile(MemoryFileHandler handler)
		{
			m_root = handler.Root;
			m_fileName = handler.FullName.Substring(m_root.FullName.Length);
		}

		#endregion Constructors

		#region Protected members

		protected override string DoName
		{
			get
			{
				// The handler is looked up again on every access instead of being cached; every
				// member below does the same.
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.Name;
			}
			set
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				fileHandler.Name = value;
				// After a rename the relative name is recomputed, otherwise later lookups would
				// still use the old name.
				m_fileName = fileHandler.FullName.Substring(m_root.FullName.Length);
			}
		}

		protected override string DoFullName
		{
			get { return m_root.FullName + m_fileName; }
		}

		protected override FileAttributes DoAttributes
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.Attributes;
			}
			set
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				// For a file that does not exist yet, the handler is flagged before the value is
				// set; each timestamp setter below follows the same rule.
				if (!fileHandler.Exists)
				{
					fileHandler.KnowsAttributes = true;
				}
				fileHandler.Attributes = value;
			}
		}

		protected override DateTime DoCreationDateTime
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.CreationDateTime;
			}
			set
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				if (!fileHandler.Exists)
				{
					fileHandler.KnowsCreationTime = true;
				}
				fileHandler.CreationDateTime = value;
			}
		}

		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.LastWriteDateTime;
			}
			set
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				if (!fileHandler.Exists)
				{
					fileHandler.KnowsLastWriteTime = true;
				}
				fileHandler.LastWriteDateTime = value;
			}
		}

		protected override DateTime DoLastAccessDateTime
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.LastAccessDateTime;
			}
			set
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				if (!fileHandler.Exists)
				{
					fileHandler.KnowsLastAccessTime = true;
				}
				fileHandler.LastAccessDateTime = value;
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return new MemoryFolder(fileHandler.Parent);
			}
		}

		protected override AbstractFolder DoRootFolder
		{
			get { return new MemoryFolder(m_root); }
		}

		protected override bool DoExists
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
				return fileHandler.Exists;
			}
		}
		
		protected override IBatchUpdateable BatchUpdateable
		{
			get { return null; }
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);

			if (fileHandler.Exists)
			{
				throw new ItemAlreadyExistsException(this);
			}

			if (!fileHandler.Parent.Exists)
			{
				throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
			}

			try { fileHandler.Create(); }
			catch (Exception except) { throw PrepareException(except); }
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			MemoryFileHandler fileHandler = m_root.GetFile(m_fileName);
			if (!fileHandler.Exists) { throw new ItemDoesNotExistException(this); }

			// A read-only file can be neither deleted nor opened for writing.
			if ((fileHandler.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				throw new ItemIsReadOnlyException(this);
			}

			try { fileHandler.Delete(); }
			catch (Exception except) { throw PrepareException(except); }
		}

		/// <summary>
		/// Nothing is cached in this object beyond the names, so there is nothing to refresh.
		/// </summary>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
		}

		#endregion Protected members

		#region Public members

		protected override bool IsSameAs(FileSystemItem target)
		{
			// By defining two MemoryFiles referring to the same file, you can then copy a file
			// onto itself without running into any exception.

			if (target == null) { return false; }
			if (!(target is MemoryFile)) { return false; }

			// Only another MemoryFile with the identical full name counts; the comparison is
			// ordinal and case-sensitive.
			return this.FullName == target.FullName;
		}

		#endregion Public members

		#region Private members

		protected override bool IsPathRooted(string path)
		{
			path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

			// A leading separator is relative to the virtual drive, so it is not rooted; otherwise
			// "C:\x" is rooted and "x" is not, since its root is empty.
			if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				return false;
			}

			string pathRoot;
			try
			{
				pathRoot = Path.GetPathRoot(path);
			}
			catch (PathTooLongException ptle)
			{
				throw new FileSystemIOException("The root's full name is too long for item : " + path, null, ptle);
			}
			return ((pathRoot != null) && (pathRoot.Length > 0));
		}

		protected override long DoSize
		{
			get
			{
				MemoryFileHandler fileHandler = m_root.GetFile(this.m_fileName);
				if (!fileHandler.Exists)
				{
					throw new ItemDoesNotExistException(this);
				}

				return fileHandler.Size;
			}
		}

		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			MemoryFileHandler fileHandler = m_root.GetFile(this.m_fileName);
			if (!fileHandler.Exists)
			{
				throw new ItemDoesNotExistException(this);
			}

			try { return fileHandler.OpenRead(share); }
			catch (Exception except) { throw PrepareException(except); }
		}

		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			MemoryFileHandler fileHandler = m_root.GetFile(this.m_fileName);
			if (!fileHandler.Exists) { throw new ItemDoesNotExistException(this); }

			if ((fileHandler.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				throw new ItemIsReadOnlyException(this);
			}

			try { return fileHandler.OpenWrite(overwrite, share); }
			catch (Exception except) { throw PrepareException(except); }
		}

		/// <summary>
		/// Adapts an exception before it is thrown. The FileSystemItem property receives its expected 
		/// value. Mapped framework exceptions are converted to mapped relative emulator exceptions.
		/// Unmapped framework and unknown exceptions are wrapped in a FileSystemInternalException.
		/// </summary>
		/// <param name="except">The original exception to adapt.</param>
		/// <returns>The adapted exception.</returns>
		private Exception PrepareException(Exception except)
		{
			// If the original exception is already a FileSystemException
			// set relevant properties and return it right away
			FileSystemException fileSystemException = except as FileSystemException;
			if (fileSystemException != null)
			{
				// Item is filled only when empty, so an item set by the inner call is kept.
				if (fileSystemException.Item == null) { fileSystemException.Item = this; }
				return fileSystemException;
			}

			// Test for mapped framework exceptions
			if (except is NotSupportedException)
			{
				// This is checked after FileSystemException and before the public-exception test,
				// so a NotSupportedException is always converted rather than passed through.
				return new FileSystemNotSupportedException(this, except);
			}

			// Keep only public ones
			if (ExceptionFilter.IsPublicException(except)) { return except; }

			// Other unknown exceptions are converted to FileSystemInternalException
			return new FileSystemInternalException(this, except);
		}

		#endregion Private members

	}
}
