using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace WelmeVio.IO
{
    /// <summary>
    /// Facts about drives: type, size and free space, label, file system, network share and bus.
    /// Uses the Windows functions where they exist; elsewhere the runtime's DriveInfo, taking the
    /// mounted drive that holds the path.
    /// </summary>
    public static class Drive
    {
        private static readonly Dictionary<char, string> labelCache = new Dictionary<char, string>();

        /// <summary>
        /// The type of the drive holding the path ("C", "C:", "C:\dir" ...).
        /// </summary>
        public static DriveType GetDriveType(string driveLetter)
        {
            string root = PathHandler.GetRootPath(driveLetter.Length == 1 ? driveLetter + ":" : driveLetter);
            try
            {
                return (DriveType)Kernel32Native.GetDriveType(PathHandler.AddTrailingDirectorySeparator(root.Length > 0 ? root : driveLetter));
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                DriveInfo info = FindDriveInfo(driveLetter);
                return info == null ? DriveType.NoRootDir : ToDriveType(info.DriveType);
            }
        }

        private static DriveType ToDriveType(System.IO.DriveType type)
        {
            switch (type)
            {
                case System.IO.DriveType.NoRootDirectory: return DriveType.NoRootDir;
                case System.IO.DriveType.Removable: return DriveType.Removable;
                case System.IO.DriveType.Fixed: return DriveType.Fixed;
                case System.IO.DriveType.Network: return DriveType.Network;
                case System.IO.DriveType.CDRom: return DriveType.CDRom;
                case System.IO.DriveType.Ram: return DriveType.RAMDisk;
                default: return DriveType.Unknown;
            }
        }

        /// <summary>
        /// The mounted drive whose root is the longest start of the path (written with either
        /// separator, as the destinations keep theirs).
        /// </summary>
        private static DriveInfo FindDriveInfo(string path)
        {
            string full = path.Length == 1 ? path + @":\" : path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            return DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(full.TrimEnd('\\', '/'), d.Name.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Size, free space (for this user) and used space of the drive holding the path; false
        /// where they cannot be read.
        /// </summary>
        public static bool GetDiskStatistics(string path, out ulong totalNumberOfBytes, out ulong freeBytesAvailable, out ulong usedSpace)
        {
            ulong totalFree;
            int error = GetDiskStatisticsWithErrorCode(path, out freeBytesAvailable, out totalNumberOfBytes, out totalFree);
            usedSpace = error == 0 ? totalNumberOfBytes - totalFree : 0;
            return error == 0;
        }

        /// <summary>
        /// Returns 0, or the Win32 error code (3, path not found, where no drive holds the path).
        /// </summary>
        public static int GetDiskStatisticsWithErrorCode(string path, out ulong freeBytesAvailableToCaller, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            try
            {
                if (Kernel32Native.GetDiskFreeSpaceEx(path, out freeBytesAvailableToCaller, out totalNumberOfBytes, out totalNumberOfFreeBytes))
                {
                    return 0;
                }
                return Marshal.GetLastWin32Error();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                DriveInfo info = FindDriveInfo(path);
                if (info == null || !info.IsReady)
                {
                    freeBytesAvailableToCaller = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
                    return 3; // ERROR_PATH_NOT_FOUND
                }
                freeBytesAvailableToCaller = (ulong)info.AvailableFreeSpace;
                totalNumberOfBytes = (ulong)info.TotalSize;
                totalNumberOfFreeBytes = (ulong)info.TotalFreeSpace;
                return 0;
            }
        }

        /// <summary>
        /// Size of the drive holding the path; 0 where it cannot be read.
        /// </summary>
        public static ulong GetDiskTotalSpace(string path)
        {
            ulong total, free, used;
            return GetDiskStatistics(path, out total, out free, out used) ? total : 0;
        }

        public static ulong GetDiskUsedSpace(string path)
        {
            ulong total, free, used;
            return GetDiskStatistics(path, out total, out free, out used) ? used : 0;
        }

        /// <summary>
        /// Free space this user may use on the drive holding the path; 0 where it cannot be read.
        /// </summary>
        public static ulong GetDiskFreeSpace(string path)
        {
            ulong total, free, used;
            return GetDiskStatistics(path, out total, out free, out used) ? free : 0;
        }

        /// <summary>
        /// The volume label, read once per drive; empty where the drive has none or is not ready.
        /// </summary>
        public static string GetDriveLabel(char driveLetter)
        {
            char key = Char.ToUpperInvariant(driveLetter);
            lock (labelCache)
            {
                string label;
                if (labelCache.TryGetValue(key, out label))
                {
                    return label;
                }
            }
            return GetDriveLabelNoCache(driveLetter);
        }

        public static string GetDriveLabel(string driveLetter)
        {
            return GetDriveLabel(driveLetter[0]);
        }

        /// <summary>
        /// Reads the label from the drive now (a medium may have changed) and remembers it.
        /// </summary>
        public static string GetDriveLabelNoCache(char driveLetter)
        {
            char key = Char.ToUpperInvariant(driveLetter);
            string label = string.Empty;
            DriveInfo info = FindDriveInfo(key.ToString());
            if (info != null && info.IsReady)
            {
                label = info.VolumeLabel ?? string.Empty;
            }
            lock (labelCache)
            {
                labelCache[key] = label;
            }
            return label;
        }

        public static void SetDriveLabel(char driveLetter, string label)
        {
            char key = Char.ToUpperInvariant(driveLetter);
            DriveInfo info = FindDriveInfo(key.ToString());
            if (info == null)
            {
                throw new DriveNotFoundException("No drive " + key + ":");
            }
            info.VolumeLabel = label;
            lock (labelCache)
            {
                labelCache[key] = label;
            }
        }

        /// <summary>
        /// NTFS, FAT32 ...; empty where the drive is not ready.
        /// </summary>
        public static string GetDriveFileSystem(char driveLetter)
        {
            DriveInfo info = FindDriveInfo(driveLetter.ToString());
            return info != null && info.IsReady ? info.DriveFormat : string.Empty;
        }

        /// <summary>
        /// The share a network drive letter is mapped to, e.g. \\server\share; empty where the
        /// letter is not mapped.
        /// </summary>
        public static string GetDriveRemoteName(char driveLetter)
        {
            try
            {
                StringBuilder remote = new StringBuilder(1024);
                int length = remote.Capacity;
                return Kernel32Native.WNetGetConnection(driveLetter + ":", remote, ref length) == 0 ? remote.ToString() : string.Empty;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True where the drive sits on a disk attached by USB or FireWire (IEEE 1394), as WMI
        /// reports the disk's interface; false where WMI cannot tell.
        /// </summary>
        public static bool IsUSBOrFirewire(char driveLetter)
        {
            try
            {
                string logicalDisk = Char.ToUpperInvariant(driveLetter) + ":";
                using (var partitions = new ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + logicalDisk + "'} WHERE AssocClass = Win32_LogicalDiskToPartition"))
                {
                    foreach (ManagementObject partition in partitions.Get())
                    {
                        using (var disks = new ManagementObjectSearcher(
                            "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
                        {
                            foreach (ManagementObject disk in disks.Get())
                            {
                                string interfaceType = disk["InterfaceType"] as string;
                                if (interfaceType == "USB" || interfaceType == "1394")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e) when (e is ManagementException || e is COMException || e is PlatformNotSupportedException || e is NotImplementedException || e is TypeInitializationException)
            {
                return false;
            }
        }
            /// <summary>
        /// The device holding the drive, as BALib finds it: its device id (description), its
        /// instance id and the vendor named in the device id (after "VEN_"). False where the
        /// device cannot be found, or BALib is not there.
        /// </summary>
        public static bool GetDeviceInstanceID(char driveLetter, out string description, out string instanceId, out string vendorId)
        {
            StringBuilder deviceId = new StringBuilder(1024);
            StringBuilder deviceInstanceId = new StringBuilder(1024);
            StringBuilder parentInstanceId = new StringBuilder(1024);
            description = instanceId = vendorId = string.Empty;
            try
            {
                BALib.GetDeviceInstanceID(driveLetter, deviceId, deviceInstanceId, parentInstanceId);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException || e is TypeInitializationException)
            {
                return false;
            }
            description = deviceId.ToString();
            instanceId = deviceInstanceId.ToString();
            int vendor = description.IndexOf("VEN_", StringComparison.OrdinalIgnoreCase);
            if (vendor >= 0)
            {
                int end = description.IndexOfAny(new[] { '&', '\\' }, vendor);
                vendorId = end < 0 ? description.Substring(vendor + 4) : description.Substring(vendor + 4, end - vendor - 4);
            }
            return instanceId.Length > 0;
        }

        /// <summary>
        /// Asks Windows (through BALib) to remove the device holding the drive, as "safely remove
        /// hardware" does; where BALib is not there, nothing is
        /// removed and the caller finds the drive still present.
        /// </summary>
        public static void RemoveByDriveLetter(char driveLetter)
        {
            try
            {
                BALib.RemoveByDriveLetter(driveLetter);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException || e is TypeInitializationException)
            {
            }
        }
    }
}
