using System;
using System.IO;
using WelmeVio.Functional;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// What a walk knows of a file or directory: sizes, times (UTC) and attributes. Immutable;
	/// the With methods give changed copies.
	/// </summary>
	[Serializable]
	public class FileInfo
	{
		public static readonly FileInfo Empty = new FileInfo(0, DateTime.MinValue, DateTime.MinValue, (FileAttributes)0);

		public static readonly FileInfo EmptyDirectory = new FileInfo(0, DateTime.MinValue, DateTime.MinValue, FileAttributes.Directory);

		readonly ulong size;
		readonly ulong actualSize;
		readonly DateTime modificationTime;
		readonly DateTime creationTime;
		readonly FileAttributes fileAttributes;
		readonly FileAttributesEx fileAttributesEx;
		readonly uint reparsePointTag;

		public FileInfo(ulong size, DateTime modificationTime, DateTime creationTime, FileAttributes fileAttributes)
			: this(size, modificationTime, creationTime, fileAttributes, FileAttributesEx.None)
		{
		}

		public FileInfo(ulong size, DateTime modificationTime, DateTime creationTime, FileAttributes fileAttributes, FileAttributesEx fileAttributesEx)
			: this(size, size, modificationTime, creationTime, fileAttributes, WelmeVio.Traverser.ReparsePointTag.IO_REPARSE_TAG_NONE, fileAttributesEx)
		{
		}

		/// <param name="actualSize">Bytes the file takes where that differs from its size
		/// (e.g. a deduplicated or offline file).</param>
		public FileInfo(ulong size, ulong actualSize, DateTime modificationTime, DateTime creationTime, FileAttributes fileAttributes, uint reparsePointTag, FileAttributesEx fileAttributesEx)
		{
			this.size = size;
			this.actualSize = actualSize;
			this.modificationTime = modificationTime;
			this.creationTime = creationTime;
			this.fileAttributes = fileAttributes;
			this.reparsePointTag = reparsePointTag;
			this.fileAttributesEx = fileAttributesEx;
		}

		public ulong Size { get { return size; } }

		public ulong ActualSize { get { return actualSize; } }

		/// <summary>
		/// Last write time, UTC.
		/// </summary>
		public DateTime ModificationTime { get { return modificationTime; } }

		/// <summary>
		/// Creation time, UTC.
		/// </summary>
		public DateTime CreationTime { get { return creationTime; } }

		public FileAttributes FileAttributes { get { return fileAttributes; } }

		public FileAttributesEx FileAttributesEx { get { return fileAttributesEx; } }

		public uint ReparsePointTag { get { return reparsePointTag; } }

		public bool IsDirectory { get { return (fileAttributes & FileAttributes.Directory) != 0; } }

		public bool IsReparsePoint { get { return (fileAttributes & FileAttributes.ReparsePoint) != 0; } }

		public bool IsSystemFile { get { return (fileAttributes & FileAttributes.System) != 0; } }

		public bool ArchiveBit { get { return (fileAttributes & FileAttributes.Archive) != 0; } }

		public bool IsUserContent { get { return (fileAttributesEx & FileAttributesEx.UserContent) != 0; } }

		public FileInfo WithModificationTime(DateTime modificationTime)
		{
			return new FileInfo(size, actualSize, modificationTime, creationTime, fileAttributes, reparsePointTag, fileAttributesEx);
		}

		public FileInfo WithTimes(DateTime modificationTime, DateTime creationTime)
		{
			return new FileInfo(size, actualSize, modificationTime, creationTime, fileAttributes, reparsePointTag, fileAttributesEx);
		}

		/// <summary>
		/// This info with the reparse point attribute and tag of the other.
		/// </summary>
		public FileInfo WithReparsePointMetadataFrom(FileInfo other)
		{
			var attributes = (fileAttributes & ~FileAttributes.ReparsePoint) | (other.fileAttributes & FileAttributes.ReparsePoint);
			return new FileInfo(size, actualSize, modificationTime, creationTime, attributes, other.reparsePointTag, fileAttributesEx);
		}

		public static FileInfo DirectoryAt(DateTime modificationTime)
		{
			return DirectoryAt(modificationTime, modificationTime);
		}

		public static FileInfo DirectoryAt(DateTime modificationTime, DateTime creationTime)
		{
			return new FileInfo(0, modificationTime, creationTime, FileAttributes.Directory);
		}

		/// <summary>
		/// Reads the file or directory at the path from this machine's file system.
		/// </summary>
		/// <exception cref="FileNotFoundException">Nothing is there.</exception>
		public static FileInfo FromPath(Path path)
		{
			foreach (var fileInfo in MaybeFromPath(path))
				return fileInfo;
			throw new FileNotFoundException(string.Format("'{0}' not found", path), path.LogicalPath);
		}

		/// <summary>
		/// As FromPath; Nothing when no file or directory is at the path.
		/// </summary>
		public static Maybe<FileInfo> MaybeFromPath(Path path)
		{
			if (path == null || path.IsEmpty)
				return Maybe<FileInfo>.Nothing;
			string name = path.NormalPath;
			if (Directory.Exists(name))
				return Maybe.Create(FromSystemInfo(new DirectoryInfo(name), 0));
			if (File.Exists(name))
			{
				var info = new System.IO.FileInfo(name);
				return Maybe.Create(FromSystemInfo(info, (ulong)info.Length));
			}
			return Maybe<FileInfo>.Nothing;
		}

		internal static FileInfo FromSystemInfo(FileSystemInfo info, ulong size)
		{
			return new FileInfo(size, info.LastWriteTimeUtc, info.CreationTimeUtc, info.Attributes);
		}

		public override string ToString()
		{
			return string.Format("{0} bytes, modified {1:u}, created {2:u}, {3}", size, modificationTime, creationTime, fileAttributes);
		}
	}
}
