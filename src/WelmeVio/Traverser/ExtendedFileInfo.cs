using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// What the file system knows of a file beyond its FileInfo: the volume it is on, its index
	/// there and how many names (hard links) it has. Read from the file system of this machine
	/// (GetFileInformationByHandle on Windows, stat elsewhere).
	/// </summary>
	public class ExtendedFileInfo
	{
		public ExtendedFileInfo(FileInfo fileInfo, uint volumeSerialNumber, ulong fileIndex, uint numberOfLinks)
		{
			FileInfo = fileInfo;
			VolumeSerialNumber = volumeSerialNumber;
			FileIndex = fileIndex;
			NumberOfLinks = numberOfLinks;
		}

		public FileInfo FileInfo { get; private set; }

		public uint VolumeSerialNumber { get; private set; }

		public ulong FileIndex { get; private set; }

		public uint NumberOfLinks { get; private set; }

		public ulong FileSize { get { return FileInfo.Size; } }

		/// <exception cref="Win32Exception">The file can't be opened or read.</exception>
		public static ExtendedFileInfo FromPath(Path path)
		{
			var fileInfo = FileInfo.MaybeFromPath(path).OrThrow(() => new Win32Exception(2, string.Format("'{0}' not found", path)));
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return FromHandle(path, fileInfo);
			var buffer = new byte[StatSize];
			if (stat(path.NormalPath, buffer) != 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			// struct stat on x86_64: st_dev at 0, st_ino at 8, st_nlink at 16 (all 64-bit)
			return new ExtendedFileInfo(fileInfo, (uint)BitConverter.ToUInt64(buffer, 0), BitConverter.ToUInt64(buffer, 8), (uint)BitConverter.ToUInt64(buffer, 16));
		}

		static ExtendedFileInfo FromHandle(Path path, FileInfo fileInfo)
		{
			using (var handle = CreateFile(path.FullPath, 0, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
			{
				if (handle.IsInvalid)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				ByHandleFileInformation info;
				if (!GetFileInformationByHandle(handle, out info))
					throw new Win32Exception(Marshal.GetLastWin32Error());
				return new ExtendedFileInfo(fileInfo, info.VolumeSerialNumber, ((ulong)info.FileIndexHigh << 32) | info.FileIndexLow, info.NumberOfLinks);
			}
		}

		const int StatSize = 256;
		const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

		[StructLayout(LayoutKind.Sequential)]
		struct ByHandleFileInformation
		{
			public uint FileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
			public uint VolumeSerialNumber;
			public uint FileSizeHigh;
			public uint FileSizeLow;
			public uint NumberOfLinks;
			public uint FileIndexHigh;
			public uint FileIndexLow;
		}

		[DllImport("libc", SetLastError = true)]
		static extern int stat(string path, byte[] buffer);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool GetFileInformationByHandle(SafeFileHandle file, out ByHandleFileInformation fileInformation);
	}
}
