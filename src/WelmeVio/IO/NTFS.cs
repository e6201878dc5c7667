using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.IO
{
    /// <summary>
    /// NTFS's own encryption (EFS) and compression of a directory: what is written into it later
    /// is encrypted or compressed by the file system. A failure throws.
    /// </summary>
    public static class NTFS
    {
        private const uint FSCTL_SET_COMPRESSION = 0x0009C040;
        private const ushort COMPRESSION_FORMAT_DEFAULT = 1;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE = 0x00000003;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, ref ushort inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        /// <summary>
        /// Marks the directory encrypted, so the files created in it are encrypted.
        /// </summary>
        public static void EncryptionOn(string directory)
        {
            File.Encrypt(directory);
        }

        /// <summary>
        /// Marks the directory compressed, so the files created in it are compressed.
        /// </summary>
        public static void CompressionOn(string directory)
        {
            using (SafeFileHandle handle = CreateFile(directory, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot open " + directory);
                ushort format = COMPRESSION_FORMAT_DEFAULT;
                int returned;
                if (!DeviceIoControl(handle, FSCTL_SET_COMPRESSION, ref format, sizeof(ushort), IntPtr.Zero, 0, out returned, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot compress " + directory);
            }
        }

        /// <summary>
        /// A directory not yet compressed is compressed with every file and directory in it, so
        /// what it already holds is compressed as well as what comes later.
        /// </summary>
        public static void RecurseCompressionOnIfDirNotCompressed(string directory)
        {
            if ((File.GetAttributes(directory) & FileAttributes.Compressed) != 0)
                return;
            CompressionOn(directory);
            foreach (string entry in Directory.EnumerateFileSystemEntries(directory, "*", SearchOption.AllDirectories))
                CompressionOn(entry);
        }
    }
}
