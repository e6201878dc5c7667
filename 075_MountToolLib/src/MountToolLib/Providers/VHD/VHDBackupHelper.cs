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
        /// Whether the folder exists; no path names none.
        /// </summary>
        public static bool DirectoryExists(string path)
        {
            return !string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path);
        }
    }
}
