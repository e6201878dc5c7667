using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WelmeVio.BackupEncryption
{
	/// <summary>
	/// A FileStream with the IFileStreamEx additions; writeThrough makes each write reach the disk
	/// before it returns.
	/// </summary>
	public class FileStreamEx : FileStream, IFileStreamEx
	{
		const int BufferSize = 4096;

		public FileStreamEx(string path, FileMode mode, FileAccess access, FileShare share, bool writeThrough)
			: base(path, mode, access, share, BufferSize, writeThrough ? FileOptions.WriteThrough : FileOptions.None)
		{
		}

		public int Read(IntPtr buffer, int count)
		{
			var bytes = new byte[count];
			int read = Read(bytes, 0, count);
			Marshal.Copy(bytes, 0, buffer, read);
			return read;
		}

		public void Write(IntPtr buffer, int count)
		{
			var bytes = new byte[count];
			Marshal.Copy(buffer, bytes, 0, count);
			Write(bytes, 0, count);
		}

		public void SetFileTime(DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
		{
			Flush();
			File.SetCreationTime(Name, creationTime);
			File.SetLastAccessTime(Name, lastAccessTime);
			File.SetLastWriteTime(Name, lastWriteTime);
		}
	}
}
