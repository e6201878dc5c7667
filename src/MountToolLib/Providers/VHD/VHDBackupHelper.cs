using System;

namespace MountToolLib.Providers.VHD
{
    /// <summary>
    /// Helpers for the virtual disk files (VHD and VHDX) that backups hold or Hyper-V guests use.
    /// </summary>
    public static class VHDBackupHelper
    {
        /// <summary>
        /// Whether a file name or file specification (as a VSS writer lists it) names a VHD or
        /// VHDX disk file, whatever its letter case.
        /// </summary>
        public static bool IsVhdOrVhdx(string fileSpec)
        {
            return fileSpec.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase)
                || fileSpec.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The folder the user picked as a backup's location, from a path inside the Windows image
        /// backup it holds: what comes before its WindowsImageBackup folder ("E:\Backups" from
        /// "E:\Backups\WindowsImageBackup\PC1"); a path without that folder as it is.
        /// </summary>
        public static string TrimWindowsImageBackupFolderFromPath(string path)
        {
            const string folder = "WindowsImageBackup";
            string[] parts = path.Split('\\');
            for (int i = 0; i < parts.Length; i++)
            {
                if (string.Equals(parts[i], folder, StringComparison.OrdinalIgnoreCase))
                {
                    string location = string.Join("\\", parts, 0, i);
                    return location.EndsWith(":") ? location + "\\" : location;
                }
            }
            return path;
        }

        /// <summary>
        /// Whether the folder exists; no path names none.
        /// </summary>
        public static bool DirectoryExists(string path)
        {
            return !string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path);
        }
    }
}
