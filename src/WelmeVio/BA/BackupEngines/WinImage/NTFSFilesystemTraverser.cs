using System;
using System.Runtime.InteropServices;
using System.Text;
using WelmeVio.Traverser;
using NTFSTraverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    /// <summary>
    /// Picks how a mounted image volume is listed for the file catalogue: through its master file
    /// table where the MFT reader opens the volume, else file by file (the legacy parser).
    /// </summary>
    public static class NTFSFilesystemTraverser
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        /// <summary>
        /// volumeIsReallyNTFS tells whether the volume holds NTFS; enableMFTParsing comes back
        /// false when the MFT can't be read (not NTFS, or the reader can't open it), and the
        /// traverser returned then walks the volume's directories.
        /// </summary>
        public static Traverser.Traverser Construct(Path volume, ref bool enableMFTParsing, ref bool volumeIsReallyNTFS)
        {
            volumeIsReallyNTFS = string.Equals(GetFileSystem(volume.LogicalPath), "NTFS", StringComparison.OrdinalIgnoreCase);
            if (enableMFTParsing)
            {
                bool mftReadable = false;
                if (volumeIsReallyNTFS)
                {
                    using (NTFSInfo info = new NTFSInfo(volume.LogicalPath, false))
                    {
                        mftReadable = info.IsValid;
                    }
                }
                enableMFTParsing = mftReadable;
            }
            return new FilesystemTraverser(volume);
        }

        private static string GetFileSystem(string volumePath)
        {
            string root = volumePath.EndsWith("\\") ? volumePath : volumePath + "\\";
            try
            {
                StringBuilder label = new StringBuilder(261);
                StringBuilder fileSystem = new StringBuilder(261);
                uint serial, maximumComponentLength, flags;
                return GetVolumeInformation(root, label, label.Capacity, out serial, out maximumComponentLength, out flags, fileSystem, fileSystem.Capacity)
                    ? fileSystem.ToString() : string.Empty;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Without kernel32 (not Windows) only a drive the runtime knows can be asked.
                try
                {
                    System.IO.DriveInfo drive = new System.IO.DriveInfo(root);
                    return drive.IsReady ? drive.DriveFormat : string.Empty;
                }
                catch (ArgumentException)
                {
                    return string.Empty;
                }
            }
        }
    }
}
