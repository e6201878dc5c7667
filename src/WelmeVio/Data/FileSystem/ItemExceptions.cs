using System;

namespace WelmeVio.Data.FileSystem
{
	/// <summary>
	/// The operation is not supported by the item's file system.
	/// </summary>
	public class FileSystemNotSupportedException : FileSystemException
	{
		public FileSystemNotSupportedException()
			: base("The operation is not supported by this file system.")
		{
		}

		public FileSystemNotSupportedException(string message)
			: base(message)
		{
		}

		public FileSystemNotSupportedException(FileSystemItem item)
			: base("The operation is not supported by this file system.", item)
		{
		}

		public FileSystemNotSupportedException(string message, FileSystemItem item)
			: base(message, item)
		{
		}

		public FileSystemNotSupportedException(FileSystemItem item, Exception inner)
			: base("The operation is not supported by this file system.", item, inner)
		{
		}

		public FileSystemNotSupportedException(string message, FileSystemItem item, Exception inner)
			: base(message, item, inner)
		{
		}
	}

	/// <summary>
	/// The item does not exist in its file system.
	/// </summary>
	public class ItemDoesNotExistException : FileSystemException
	{
		public ItemDoesNotExistException(FileSystemItem item)
			: base("The item does not exist.", item)
		{
		}

		public ItemDoesNotExistException(FileSystemItem item, Exception inner)
			: base("The item does not exist.", item, inner)
		{
		}

		public ItemDoesNotExistException(string message, FileSystemItem item)
			: base(message, item)
		{
		}

		public ItemDoesNotExistException(string message, FileSystemItem item, Exception inner)
			: base(message, item, inner)
		{
		}
	}

	/// <summary>
	/// An item of that name already exists.
	/// </summary>
	public class ItemAlreadyExistsException : FileSystemException
	{
		public ItemAlreadyExistsException(FileSystemItem item)
			: base("The item already exists.", item)
		{
		}

		public ItemAlreadyExistsException(FileSystemItem item, Exception inner)
			: base("The item already exists.", item, inner)
		{
		}

		public ItemAlreadyExistsException(string message, FileSystemItem item)
			: base(message, item)
		{
		}
	}

	/// <summary>
	/// The item is read-only.
	/// </summary>
	public class ItemIsReadOnlyException : FileSystemException
	{
		public ItemIsReadOnlyException(FileSystemItem item)
			: base("The item is read-only.", item)
		{
		}

		public ItemIsReadOnlyException(FileSystemItem item, Exception inner)
			: base("The item is read-only.", item, inner)
		{
		}

		public ItemIsReadOnlyException(string message, FileSystemItem item)
			: base(message, item)
		{
		}
	}

	/// <summary>
	/// The operation cannot be made on a root folder.
	/// </summary>
	public class ItemIsRootFolderException : FileSystemException
	{
		public ItemIsRootFolderException(FileSystemItem item)
			: base("The operation cannot be made on a root folder.", item)
		{
		}

		public ItemIsRootFolderException(string message, FileSystemItem item)
			: base(message, item)
		{
		}
	}
}
