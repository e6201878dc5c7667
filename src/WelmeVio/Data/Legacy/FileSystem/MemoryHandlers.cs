using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace WelmeVio.Data.Legacy.FileSystem
{
	/// <summary>
	/// An item of the memory file system: its name, place, dates and attributes. The
	/// MemoryFile and MemoryFolder items look their handler up by name on each call.
	/// </summary>
	internal abstract class MemoryItemHandler
	{
		private string m_name;
		private MemoryFolderHandler m_parent;
		private bool m_exists;
		private FileAttributes m_attributes = FileAttributes.Normal;
		private DateTime m_creationTime = DateTime.MinValue;
		private DateTime m_lastWriteTime = DateTime.MinValue;
		private DateTime m_lastAccessTime = DateTime.MinValue;

		protected MemoryItemHandler(MemoryFolderHandler parent, string name)
		{
			m_parent = parent;
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
			set
			{
				if (value == null || value.Length == 0 || value.IndexOf(Path.DirectorySeparatorChar) != -1)
					throw new ArgumentException("The name is empty or holds a separator.", "value");

				if (m_parent == null)
					throw new NotSupportedException("A memory drive cannot be renamed.");

				m_parent.Rename(this, value);
				m_name = value;
			}
		}

		public virtual string FullName
		{
			get { return m_parent.FullName + m_name + (this is MemoryFolderHandler ? Path.DirectorySeparatorChar.ToString() : string.Empty); }
		}

		public MemoryFolderHandler Parent
		{
			get { return m_parent; }
		}

		public MemoryRootHandler Root
		{
			get { return (m_parent == null) ? (MemoryRootHandler)this : m_parent.Root; }
		}

		public virtual bool Exists
		{
			get { return m_exists; }
		}

		public bool KnowsAttributes { get; set; }

		public bool KnowsCreationTime { get; set; }

		public bool KnowsLastWriteTime { get; set; }

		public bool KnowsLastAccessTime { get; set; }

		public FileAttributes Attributes
		{
			get { return m_attributes; }
			set { m_attributes = value; }
		}

		public DateTime CreationDateTime
		{
			get { return m_creationTime; }
			set { m_creationTime = value; }
		}

		public DateTime LastWriteDateTime
		{
			get { return m_lastWriteTime; }
			set { m_lastWriteTime = value; }
		}

		public DateTime LastAccessDateTime
		{
			get { return m_lastAccessTime; }
			set { m_lastAccessTime = value; }
		}

		/// <summary>
		/// Makes the item exist; the dates and attributes set before creation are kept.
		/// </summary>
		public virtual void Create()
		{
			if (m_parent != null && !m_parent.Exists)
				throw new IOException("The parent memory folder does not exist.");

			DateTime now = DateTime.Now;
			if (!KnowsCreationTime) m_creationTime = now;
			if (!KnowsLastWriteTime) m_lastWriteTime = now;
			if (!KnowsLastAccessTime) m_lastAccessTime = now;
			if (!KnowsAttributes) m_attributes = (this is MemoryFolderHandler) ? FileAttributes.Directory : FileAttributes.Normal;

			m_exists = true;
		}

		public virtual void Delete()
		{
			m_exists = false;
			KnowsAttributes = KnowsCreationTime = KnowsLastWriteTime = KnowsLastAccessTime = false;
			m_creationTime = m_lastWriteTime = m_lastAccessTime = DateTime.MinValue;
		}
	}

	/// <summary>
	/// A folder of the memory file system.
	/// </summary>
	internal class MemoryFolderHandler : MemoryItemHandler
	{
		private Hashtable m_children = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public MemoryFolderHandler(MemoryFolderHandler parent, string name)
			: base(parent, name)
		{
		}

		public MemoryItemHandler[] GetExistingChildren()
		{
			ArrayList existingChildren = new ArrayList();
			lock (m_children)
			{
				foreach (MemoryItemHandler child in m_children.Values)
				{
					if (child.Exists)
						existingChildren.Add(child);
				}
			}

			return (MemoryItemHandler[])existingChildren.ToArray(typeof(MemoryItemHandler));
		}

		/// <summary>
		/// Gets the file of that relative name, making its handler (not the file) if needed.
		/// </summary>
		public MemoryFileHandler GetFile(string relativeName)
		{
			string[] parts = Split(relativeName);
			MemoryFolderHandler folder = this;
			for (int i = 0; i < parts.Length - 1; i++)
				folder = folder.GetChildFolder(parts[i]);

			return folder.GetChildFile(parts[parts.Length - 1]);
		}

		/// <summary>
		/// Gets the folder of that relative name, making its handler (not the folder) if needed.
		/// </summary>
		public MemoryFolderHandler GetFolder(string relativeName)
		{
			MemoryFolderHandler folder = this;
			foreach (string part in Split(relativeName))
				folder = folder.GetChildFolder(part);

			return folder;
		}

		private MemoryFolderHandler GetChildFolder(string name)
		{
			lock (m_children)
			{
				MemoryItemHandler child = (MemoryItemHandler)m_children[name];
				if (child is MemoryFolderHandler)
					return (MemoryFolderHandler)child;

				if (child != null && child.Exists)
					throw new IOException("A memory file holds that name: " + name);

				MemoryFolderHandler folder = new MemoryFolderHandler(this, name);
				m_children[name] = folder;
				return folder;
			}
		}

		private MemoryFileHandler GetChildFile(string name)
		{
			lock (m_children)
			{
				MemoryItemHandler child = (MemoryItemHandler)m_children[name];
				if (child is MemoryFileHandler)
					return (MemoryFileHandler)child;

				if (child != null && child.Exists)
					throw new IOException("A memory folder holds that name: " + name);

				MemoryFileHandler file = new MemoryFileHandler(this, name);
				m_children[name] = file;
				return file;
			}
		}

		internal void Rename(MemoryItemHandler child, string newName)
		{
			lock (m_children)
			{
				MemoryItemHandler existing = (MemoryItemHandler)m_children[newName];
				if (existing != null && existing != child && existing.Exists)
					throw new IOException("An item already holds that name: " + newName);

				m_children.Remove(child.Name);
				m_children[newName] = child;
			}
		}

		public override void Delete()
		{
			foreach (MemoryItemHandler child in GetExistingChildren())
				child.Delete();

			base.Delete();
		}

		private static string[] Split(string relativeName)
		{
			string[] parts = relativeName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
				.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

			if (parts.Length == 0)
				throw new ArgumentException("The name is empty.", "relativeName");

			return parts;
		}
	}

	/// <summary>
	/// A file of the memory file system; its data is a byte array.
	/// </summary>
	internal class MemoryFileHandler : MemoryItemHandler
	{
		private byte[] m_data = new byte[0];

		public MemoryFileHandler(MemoryFolderHandler parent, string name)
			: base(parent, name)
		{
		}

		public long Size
		{
			get { return m_data.Length; }
		}

		public override void Create()
		{
			base.Create();
			m_data = new byte[0];
		}

		public override void Delete()
		{
			base.Delete();
			m_data = new byte[0];
		}

		public Stream OpenRead(FileShare share)
		{
			LastAccessDateTime = DateTime.Now;
			return new MemoryStream(m_data, false);
		}

		/// <summary>
		/// Opens a stream whose bytes become the file's data when it is closed.
		/// </summary>
		public Stream OpenWrite(bool overwrite, FileShare share)
		{
			WriteStream stream = new WriteStream(this);
			if (!overwrite)
			{
				stream.Write(m_data, 0, m_data.Length);
			}

			return stream;
		}

		private class WriteStream : MemoryStream
		{
			private MemoryFileHandler m_file;

			public WriteStream(MemoryFileHandler file)
			{
				m_file = file;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && m_file != null)
				{
					m_file.m_data = this.ToArray();
					m_file.LastWriteDateTime = DateTime.Now;
					m_file = null;
				}

				base.Dispose(disposing);
			}
		}
	}

	/// <summary>
	/// A drive of the memory file system. Named drives are shared by name in the process; an
	/// unnamed one is private to the MemoryFile made with it.
	/// </summary>
	internal class MemoryRootHandler : MemoryFolderHandler
	{
		private static Hashtable mg_roots = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private static int mg_counter;

		private string m_rootName;
		private int m_fileCounter;

		public MemoryRootHandler()
			: this("memory" + Interlocked.Increment(ref mg_counter).ToString() + ":")
		{
		}

		private MemoryRootHandler(string rootName)
			: base(null, rootName)
		{
			m_rootName = rootName;
			base.Create();
		}

		public override string FullName
		{
			get { return m_rootName + Path.DirectorySeparatorChar; }
		}

		public override bool Exists
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the shared drive of that name, making it if needed.
		/// </summary>
		public static MemoryRootHandler GetRoot(string rootName)
		{
			lock (mg_roots)
			{
				MemoryRootHandler root = (MemoryRootHandler)mg_roots[rootName];
				if (root == null)
				{
					root = new MemoryRootHandler(rootName);
					mg_roots[rootName] = root;
				}

				return root;
			}
		}

		/// <summary>
		/// Gets the drive a full name ("drive:\folder\file") starts with and leaves in fullName
		/// the part after it; a name with no drive goes to the default drive.
		/// </summary>
		public static MemoryRootHandler GetRoot(ref string fullName)
		{
			int colon = fullName.IndexOf(':');
			int separator = fullName.IndexOf(Path.DirectorySeparatorChar);

			if (colon > 0 && (separator == -1 || colon < separator))
			{
				string rootName = fullName.Substring(0, colon + 1);
				fullName = fullName.Substring(colon + 1).TrimStart(Path.DirectorySeparatorChar);
				return GetRoot(rootName);
			}

			fullName = fullName.TrimStart(Path.DirectorySeparatorChar);
			return GetRoot("memory:");
		}

		/// <summary>
		/// Gets a file of a name no other file of this drive has.
		/// </summary>
		public MemoryFileHandler GetFile()
		{
			return GetFile("file" + Interlocked.Increment(ref m_fileCounter).ToString() + ".tmp");
		}

		public override void Delete()
		{
			throw new NotSupportedException("A memory drive cannot be deleted.");
		}
	}

	/// <summary>
	/// A folder of the memory file system.
	/// </summary>
	public class MemoryFolder : AbstractFolder
	{
		private MemoryRootHandler m_root;
		private string m_folderName;

		/// <summary>
		/// The folder of that name in the named memory drive.
		/// </summary>
		public MemoryFolder(string rootName, string fullName)
		{
			if (rootName == null) { throw new ArgumentNullException("rootName"); }
			if (fullName == null) { throw new ArgumentNullException("fullName"); }
			if (rootName.Length == 0) { throw new ArgumentException("The virtual memory drive name cannot be empty.", "rootName"); }

			m_root = MemoryRootHandler.GetRoot(rootName);
			m_folderName = fullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar);
			m_isRoot = m_folderName.Length == 0;
		}

		internal MemoryFolder(MemoryFolderHandler handler)
		{
			m_root = handler.Root;
			m_folderName = handler.FullName.Substring(m_root.FullName.Length).Trim(Path.DirectorySeparatorChar);
			m_isRoot = m_folderName.Length == 0;
		}

		private MemoryFolderHandler Handler
		{
			get { return m_isRoot ? (MemoryFolderHandler)m_root : m_root.GetFolder(m_folderName); }
		}

		protected override string DoName
		{
			get { return m_isRoot ? string.Empty : Handler.Name; }
			set
			{
				if (m_isRoot)
					throw new ItemIsRootFolderException("A memory drive cannot be renamed.", this);

				MemoryFolderHandler handler = Handler;
				handler.Name = value;
				m_folderName = handler.FullName.Substring(m_root.FullName.Length).Trim(Path.DirectorySeparatorChar);
			}
		}

		protected override string DoFullName
		{
			get { return Handler.FullName; }
		}

		protected override FileAttributes DoAttributes
		{
			get { return Handler.Attributes; }
			set
			{
				MemoryFolderHandler handler = Handler;
				if (!handler.Exists)
					handler.KnowsAttributes = true;

				handler.Attributes = value | FileAttributes.Directory;
			}
		}

		protected override DateTime DoCreationDateTime
		{
			get { return Handler.CreationDateTime; }
			set
			{
				MemoryFolderHandler handler = Handler;
				if (!handler.Exists)
					handler.KnowsCreationTime = true;

				handler.CreationDateTime = value;
			}
		}

		protected override DateTime DoLastWriteDateTime
		{
			get { return Handler.LastWriteDateTime; }
			set
			{
				MemoryFolderHandler handler = Handler;
				if (!handler.Exists)
					handler.KnowsLastWriteTime = true;

				handler.LastWriteDateTime = value;
			}
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { return Handler.LastAccessDateTime; }
			set
			{
				MemoryFolderHandler handler = Handler;
				if (!handler.Exists)
					handler.KnowsLastAccessTime = true;

				handler.LastAccessDateTime = value;
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			get { return new MemoryFolder(Handler.Parent); }
		}

		protected override AbstractFolder DoRootFolder
		{
			get { return new MemoryFolder(m_root); }
		}

		protected override bool DoExists
		{
			get { return Handler.Exists; }
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			if (m_isRoot)
				throw new ItemIsRootFolderException("A memory drive cannot be deleted.", this);

			MemoryFolderHandler handler = Handler;
			if (!handler.Exists)
				throw new ItemDoesNotExistException(this);

			handler.Delete();
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			MemoryFolderHandler handler = Handler;
			if (handler.Exists)
				throw new ItemAlreadyExistsException(this);

			if (!handler.Parent.Exists)
				throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);

			handler.Create();
		}

		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			MemoryFolderHandler handler = Handler;
			if (!handler.Exists)
				throw new ItemDoesNotExistException(this);

			ArrayList items = new ArrayList();
			foreach (MemoryItemHandler child in handler.GetExistingChildren())
			{
				if (child is MemoryFolderHandler)
					items.Add(new MemoryFolder((MemoryFolderHandler)child));
				else
					items.Add(new MemoryFile((MemoryFileHandler)child));
			}

			return (FileSystemItem[])items.ToArray(typeof(FileSystemItem));
		}

		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			return new MemoryFile(Handler.GetFile(fileName));
		}

		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			return new MemoryFolder(Handler.GetFolder(folderName));
		}

		protected override bool IsPathRooted(string path)
		{
			return path.IndexOf(':') != -1;
		}

		protected override bool IsSameAs(FileSystemItem target)
		{
			return (target is MemoryFolder) && this.FullName == target.FullName;
		}
	}

	/// <summary>
	/// A stream shown as a file, so that a copy can read from or write to it (an FTP transfer
	/// from or to a stream, an SFX prefix written into a zip file).
	/// </summary>
	public class StreamFile : AbstractFile
	{
		private Stream m_stream;
		private string m_name;
		private DateTime m_lastWriteTime = DateTime.Now;

		public StreamFile(Stream stream, string name)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (name == null || name.Length == 0)
				throw new ArgumentException("The name cannot be empty.", "name");

			m_stream = stream;
			m_name = name;
		}

		public Stream Stream
		{
			get { return m_stream; }
		}

		protected override string DoName
		{
			get { return m_name; }
			set { m_name = value; }
		}

		protected override string DoFullName
		{
			get { return m_name; }
		}

		protected override FileAttributes DoAttributes
		{
			get { return FileAttributes.Normal; }
			set { }
		}

		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		protected override DateTime DoCreationDateTime
		{
			get { return DateTime.MinValue; }
			set { }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get { return m_lastWriteTime; }
			set { m_lastWriteTime = value; }
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { return DateTime.MinValue; }
			set { }
		}

		protected override AbstractFolder DoParentFolder
		{
			get { return null; }
		}

		protected override AbstractFolder DoRootFolder
		{
			get { return null; }
		}

		protected override bool DoExists
		{
			get { return true; }
		}

		protected override long DoSize
		{
			get { return m_stream.CanSeek ? m_stream.Length - m_stream.Position : 0; }
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			throw new FileSystemNotSupportedException("A stream cannot be deleted.", this);
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			throw new ItemAlreadyExistsException(this);
		}

		/// <summary>
		/// The stream itself, left open when the caller closes what it gets.
		/// </summary>
		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			if (!m_stream.CanRead)
				throw new FileSystemIOException("The stream cannot be read.", this, null);

			return new WelmeVio.Data.Utils.Streams.TransientStream(m_stream);
		}

		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			if (!m_stream.CanWrite)
				throw new FileSystemIOException("The stream cannot be written.", this, null);

			return new WelmeVio.Data.Utils.Streams.TransientStream(m_stream);
		}

		protected override bool IsPathRooted(string path)
		{
			return false;
		}

		protected override bool IsSameAs(FileSystemItem target)
		{
			StreamFile other = target as StreamFile;
			return other != null && other.m_stream == m_stream;
		}
	}
}
