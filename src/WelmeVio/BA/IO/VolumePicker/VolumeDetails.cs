using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.IO;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// A volume as the volume picker lists it: its name, where it is mounted, its file system
    /// and its sizes, read once when it is made.
    /// </summary>
    public struct VolumeDetails
    {
        public string volume;
        public string mountPoint;
        public string filesystem;
        public ulong totalSpace;
        public ulong usedSpace;
        public ulong freeSpace;

        public VolumeDetails(string volume)
        {
            this.volume = volume;
            string[] mountPoints = Volume.GetVolumeMountPoints(volume);
            mountPoint = mountPoints.Length > 0 ? mountPoints[0] : string.Empty;
            string path = string.IsNullOrEmpty(mountPoint) ? volume : mountPoint;
            filesystem = GetFileSystem(path);
            if (!Drive.GetDiskStatistics(path, out totalSpace, out freeSpace, out usedSpace))
            {
                totalSpace = usedSpace = freeSpace = 0;
            }
        }

        public bool IsServerFileSystem
        {
            get { return Volume.IsServerFileSystem(filesystem); }
        }

        /// <summary>
        /// True for this volume's name or its mount point, with or without a trailing backslash,
        /// in any case.
        /// </summary>
        public bool IsEqual(string volumeOrMountPoint)
        {
            string other = volumeOrMountPoint.TrimEnd('\\');
            return (!string.IsNullOrEmpty(mountPoint) && string.Equals(mountPoint.TrimEnd('\\'), other, StringComparison.InvariantCultureIgnoreCase))
                || (!string.IsNullOrEmpty(volume) && string.Equals(volume.TrimEnd('\\'), other, StringComparison.InvariantCultureIgnoreCase));
        }

        private static string GetFileSystem(string path)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (string.Equals(drive.Name.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        return drive.IsReady ? drive.DriveFormat : string.Empty;
                    }
                    catch (IOException)
                    {
                        return string.Empty;
                    }
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Orders volumes by mount point, those with none last, by volume name.
    /// </summary>
    public class VolumeDetailsComparer : IComparer<VolumeDetails>
    {
        public int Compare(VolumeDetails x, VolumeDetails y)
        {
            bool xMounted = !string.IsNullOrEmpty(x.mountPoint);
            bool yMounted = !string.IsNullOrEmpty(y.mountPoint);
            if (xMounted != yMounted)
                return xMounted ? -1 : 1;
            return xMounted
                ? string.Compare(x.mountPoint, y.mountPoint, StringComparison.InvariantCultureIgnoreCase)
                : string.Compare(x.volume, y.volume, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
