using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Tells whether a destination's file system stands in the way of the sparse files an image
    /// backup (and a Data Container) writes: the file system of the share or volume does not
    /// report support for sparse files, as many NAS file systems don't.
    /// </summary>
    public sealed class SparseFilesystem
    {
        private const uint FILE_SUPPORTS_SPARSE_FILES = 0x00000040;

        private static readonly SparseFilesystem instance = new SparseFilesystem();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        private SparseFilesystem()
        {
        }

        public static SparseFilesystem Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True where the file system holding path cannot hold sparse files. Where its flags
        /// cannot be read (path not reachable, not Windows) the answer is false, or, with
        /// throwOnError, an IOException.
        /// </summary>
        public bool IsSparseFilesystem(string path, bool throwOnError)
        {
            try
            {
                string root = PathHandler.IsUNCPath(path) ? PathHandler.GetRootUNCShare(path) : Volume.GetVolumePathName(path);
                StringBuilder label = new StringBuilder(261);
                StringBuilder fileSystem = new StringBuilder(261);
                uint serial, maximumComponentLength, flags;
                if (!GetVolumeInformation(PathHandler.AddTrailingDirectorySeparator(root), label, label.Capacity, out serial, out maximumComponentLength, out flags, fileSystem, fileSystem.Capacity))
                    throw new IOException("The file system of " + path + " cannot be read", Marshal.GetHRForLastWin32Error());
                return (flags & FILE_SUPPORTS_SPARSE_FILES) == 0;
            }
            catch (Exception e) when (!throwOnError && (e is IOException || e is DllNotFoundException || e is EntryPointNotFoundException || e is ArgumentException))
            {
                return false;
            }
        }
    }
}
