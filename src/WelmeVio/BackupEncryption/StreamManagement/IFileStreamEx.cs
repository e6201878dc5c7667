using System;
using System.IO;

namespace WelmeVio.BackupEncryption
{
	/// <summary>
	/// A file stream that also reads and writes through unmanaged buffers and sets the file's times.
	/// </summary>
	public interface IFileStreamEx : IDisposable
	{
		bool CanRead { get; }
		bool CanSeek { get; }
		bool CanWrite { get; }
		long Length { get; }
		long Position { get; set; }
		void Flush();
		long Seek(long offset, SeekOrigin origin);
		void SetLength(long length);
		int Read(byte[] buffer, int offset, int count);
		void Write(byte[] buffer, int offset, int count);
		int Read(IntPtr buffer, int count);
		void Write(IntPtr buffer, int count);
		void SetFileTime(DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
	}
}
