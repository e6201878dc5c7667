using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace WelmeVio.IO
{
    /// <summary>
    /// Volume and disk helpers.
    /// </summary>
    public static class Volume
    {
        /// <summary>
        /// The volume a cloud backup's own root files (the forensic data) stand under in its
        /// catalogue: no disk has it.
        /// </summary>
        public static readonly Guid CloudBackupRootVirtualVolumeGuid = new Guid("e432c361-893c-4b49-8f24-cc1478dfc420");

        /// <summary>
        /// A disk's attributes, with the values of the Windows DISK_ATTRIBUTE_* flags.
        /// </summary>
        [Flags]
        public enum DISK_ATTRIBUTE : long
        {
            None = 0x0,
            Offline = 0x1,
            ReadOnly = 0x2
        }

        /// <summary>
        /// The disk number at the end of a physical drive name, e.g. 2 for \\?\PhysicalDrive2;
        /// a name that does not end in digits is refused.
        /// </summary>
        public static uint GetDriveNum(string physicalDriveName)
        {
            if (physicalDriveName == null)
            {
                throw new ArgumentNullException("physicalDriveName");
            }
            int start = physicalDriveName.Length;
            while (start > 0 && Char.IsDigit(physicalDriveName[start - 1]))
            {
                start--;
            }
            if (start == physicalDriveName.Length)
            {
                throw new ArgumentException("No drive number in " + physicalDriveName, "physicalDriveName");
            }
            return UInt32.Parse(physicalDriveName.Substring(start));
        }

        private static class Native
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumeNameForVolumeMountPoint(string volumeMountPoint, StringBuilder volumeName, int bufferLength);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumePathName(string fileName, StringBuilder volumePathName, int bufferLength);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumePathNamesForVolumeName(string volumeName, char[] volumePathNames, int bufferLength, out int returnLength);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindFirstVolume(StringBuilder volumeName, int bufferLength);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FindNextVolume(IntPtr findVolume, StringBuilder volumeName, int bufferLength);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FindVolumeClose(IntPtr findVolume);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
                out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, int max);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DefineDosDevice(DefineDosDeviceFlags flags, string deviceName, string targetPath);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetVolumeMountPoint(string volumeMountPoint, string volumeName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeleteVolumeMountPoint(string volumeMountPoint);
        }

        private const int MaxPath = 1024;

        private static bool Missing(Exception e)
        {
            return e is DllNotFoundException || e is EntryPointNotFoundException;
        }

        /// <summary>
        /// The mounted drive whose root is the longest start of the path (where there is no
        /// kernel32).
        /// </summary>
        private static DriveInfo FindDriveInfo(string path)
        {
            return DriveInfo.GetDrives()
                .Where(d => path.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(path.TrimEnd('\\', '/'), d.Name.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// The volume GUID path (\\?\Volume{...}\) mounted at the mount point ("C:\" or a folder,
        /// with or without its trailing separator); empty where nothing is mounted there.
        /// </summary>
        public static string GetVolumeNameFromMountPoint(string mountPoint)
        {
            try
            {
                StringBuilder name = new StringBuilder(MaxPath);
                return Native.GetVolumeNameForVolumeMountPoint(PathHandler.AddTrailingDirectorySeparator(mountPoint), name, name.Capacity) ? name.ToString() : string.Empty;
            }
            catch (Exception e) when (Missing(e))
            {
                return string.Empty;
            }
        }

        public static string GetVolumeName(string mountPoint)
        {
            return GetVolumeNameFromMountPoint(mountPoint);
        }

        /// <summary>
        /// The mount point of the volume holding the path, e.g. "C:\" for "C:\dir\file".
        /// </summary>
        public static string GetVolumePathName(string path)
        {
            try
            {
                StringBuilder name = new StringBuilder(MaxPath);
                if (!Native.GetVolumePathName(path, name, name.Capacity))
                {
                    throw new IOException("No volume holds " + path, Marshal.GetHRForLastWin32Error());
                }
                return name.ToString();
            }
            catch (Exception e) when (Missing(e))
            {
                DriveInfo drive = FindDriveInfo(path);
                if (drive == null)
                {
                    throw new IOException("No volume holds " + path);
                }
                return drive.Name;
            }
        }

        /// <summary>
        /// Every drive letter root and folder the volume is mounted at; none where it has none.
        /// </summary>
        public static string[] GetVolumeMountPoints(string volumeName)
        {
            try
            {
                char[] buffer = new char[MaxPath];
                int length;
                if (!Native.GetVolumePathNamesForVolumeName(PathHandler.AddTrailingDirectorySeparator(volumeName), buffer, buffer.Length, out length))
                {
                    return new string[0];
                }
                return new string(buffer, 0, length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception e) when (Missing(e))
            {
                DriveInfo drive = FindDriveInfo(volumeName);
                return drive == null ? new string[0] : new[] { drive.Name };
            }
        }

        /// <summary>
        /// The volume GUID paths of every volume (where there is no kernel32, the mounted drives'
        /// roots).
        /// </summary>
        public static string[] GetVolumes()
        {
            try
            {
                List<string> volumes = new List<string>();
                StringBuilder name = new StringBuilder(MaxPath);
                IntPtr find = Native.FindFirstVolume(name, name.Capacity);
                if (find == new IntPtr(-1))
                {
                    return volumes.ToArray();
                }
                try
                {
                    do
                    {
                        volumes.Add(name.ToString());
                    }
                    while (Native.FindNextVolume(find, name, name.Capacity));
                }
                finally
                {
                    Native.FindVolumeClose(find);
                }
                return volumes.ToArray();
            }
            catch (Exception e) when (Missing(e))
            {
                return DriveInfo.GetDrives().Select(d => d.Name).ToArray();
            }
        }

        /// <summary>
        /// The label of the volume (given by mount point or volume GUID path); empty where it has
        /// none or cannot be read.
        /// </summary>
        public static string GetVolumeLabel(string volumePath)
        {
            try
            {
                StringBuilder label = new StringBuilder(MaxPath);
                StringBuilder fileSystem = new StringBuilder(MaxPath);
                uint serial, maximumComponentLength, flags;
                return Native.GetVolumeInformation(PathHandler.AddTrailingDirectorySeparator(volumePath), label, label.Capacity, out serial, out maximumComponentLength, out flags, fileSystem, fileSystem.Capacity)
                    ? label.ToString() : string.Empty;
            }
            catch (Exception e) when (Missing(e))
            {
                DriveInfo drive = FindDriveInfo(volumePath);
                return drive != null && drive.IsReady ? drive.VolumeLabel ?? string.Empty : string.Empty;
            }
        }

        /// <summary>
        /// The drive letter the volume is mounted at; None where it has no letter.
        /// </summary>
        public static DriveLetter GetDriveLetter(string volumeName)
        {
            foreach (string mountPoint in GetVolumeMountPoints(volumeName))
            {
                if (mountPoint.Length == 3 && mountPoint[1] == ':' && Char.IsLetter(mountPoint[0]))
                {
                    return new DriveLetter(mountPoint[0]);
                }
            }
            return DriveLetter.None;
        }

        /// <summary>
        /// The letter of the drive holding Windows (its system directory).
        /// </summary>
        public static DriveLetter GetWindowsDrive()
        {
            string systemDirectory = Environment.SystemDirectory;
            if (systemDirectory.Length >= 2 && systemDirectory[1] == ':')
            {
                return new DriveLetter(systemDirectory[0]);
            }
            return DriveLetter.None;
        }

        /// <summary>
        /// Which letters GetFreeDriveLetters looks at.
        /// </summary>
        public enum DriveLetterTypes
        {
            /// <summary>
            /// A to Z, floppy letters included.
            /// </summary>
            AllLetters
        }

        [Flags]
        public enum DefineDosDeviceFlags : uint
        {
            RAW_TARGET_PATH = 0x1,
            REMOVE_DEFINITION = 0x2,
            EXACT_MATCH_ON_REMOVE = 0x4,
            NO_BROADCAST_SYSTEM = 0x8
        }

        /// <summary>
        /// The letters ("D", "E" ...) no drive uses, in alphabetical order.
        /// </summary>
        public static IEnumerable<string> GetFreeDriveLetters(DriveLetterTypes types)
        {
            HashSet<char> used = new HashSet<char>(Environment.GetLogicalDrives()
                .Where(d => d.Length >= 2 && d[1] == ':')
                .Select(d => Char.ToUpperInvariant(d[0])));
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                if (!used.Contains(letter))
                {
                    yield return letter.ToString();
                }
            }
        }

        /// <summary>
        /// What an MS-DOS device name such as "X:" stands for; empty where it is not defined.
        /// </summary>
        public static string QueryDosDevice(string deviceName)
        {
            try
            {
                StringBuilder target = new StringBuilder(MaxPath);
                return Native.QueryDosDevice(deviceName, target, target.Capacity) == 0 ? string.Empty : target.ToString();
            }
            catch (Exception e) when (Missing(e))
            {
                return string.Empty;
            }
        }

        public static bool DefineDosDevice(DefineDosDeviceFlags flags, string deviceName, string targetPath)
        {
            try
            {
                return Native.DefineDosDevice(flags, deviceName, targetPath);
            }
            catch (Exception e) when (Missing(e))
            {
                return false;
            }
        }

        public static bool DeleteVolumeMountPoint(string mountPoint)
        {
            try
            {
                return Native.DeleteVolumeMountPoint(PathHandler.AddTrailingDirectorySeparator(mountPoint));
            }
            catch (Exception e) when (Missing(e))
            {
                return false;
            }
        }

        /// <summary>
        /// Mounts the volume (its GUID path) at the drive letter or empty folder.
        /// </summary>
        public static bool Assign(string volumeName, string mountPoint)
        {
            try
            {
                return Native.SetVolumeMountPoint(PathHandler.AddTrailingDirectorySeparator(mountPoint), PathHandler.AddTrailingDirectorySeparator(volumeName));
            }
            catch (Exception e) when (Missing(e))
            {
                return false;
            }
        }

        public static bool Unassign(string volumeName, string mountPoint)
        {
            return DeleteVolumeMountPoint(mountPoint);
        }

        /// <summary>
        /// NTFS and ReFS, the file systems Windows Server backs up volumes of.
        /// </summary>
        public static bool IsServerFileSystem(string fileSystem)
        {
            return string.Equals(fileSystem, "NTFS", StringComparison.OrdinalIgnoreCase) || string.Equals(fileSystem, "ReFS", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsServerFileSystemOnVolume(string volumePath)
        {
            return IsServerFileSystem(GetVolumeFileSystem(volumePath));
        }

        public static string GetVolumeFileSystem(string volumePath)
        {
            try
            {
                StringBuilder label = new StringBuilder(MaxPath);
                StringBuilder fileSystem = new StringBuilder(MaxPath);
                uint serial, maximumComponentLength, flags;
                return Native.GetVolumeInformation(PathHandler.AddTrailingDirectorySeparator(volumePath), label, label.Capacity, out serial, out maximumComponentLength, out flags, fileSystem, fileSystem.Capacity)
                    ? fileSystem.ToString() : string.Empty;
            }
            catch (Exception e) when (Missing(e))
            {
                DriveInfo drive = FindDriveInfo(volumePath);
                return drive != null && drive.IsReady ? drive.DriveFormat : string.Empty;
            }
        }

        /// <summary>
        /// Whether Windows mounts new volumes by itself (the mount manager's NoAutoMount is not
        /// set); true where the value is absent.
        /// </summary>
        public static bool GetAutoMount()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\mountmgr"))
            {
                object value = key == null ? null : key.GetValue("NoAutoMount");
                return value == null || Convert.ToInt32(value) == 0;
            }
        }

        /// <summary>
        /// Reads a disk's attributes: whether it is online, and whether it is online and writable.
        /// </summary>
        public static void ParseDiskAttributes(DISK_ATTRIBUTE attributes, out bool online, out bool onlineAndWritable)
        {
            online = (attributes & DISK_ATTRIBUTE.Offline) == 0;
            onlineAndWritable = online && (attributes & DISK_ATTRIBUTE.ReadOnly) == 0;
        }

        /// <summary>
        /// The number of partitions WMI reports on the disk of the device ID (\\.\PHYSICALDRIVE2);
        /// 0 where WMI knows no such disk, or, unless throwOnError, cannot be asked.
        /// </summary>
        public static uint GetNumberOfPartitions(string driveDeviceID, bool throwOnError)
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT DeviceID, Partitions FROM Win32_DiskDrive"))
                {
                    foreach (System.Management.ManagementObject disk in searcher.Get())
                    {
                        using (disk)
                        {
                            if (string.Equals((string)disk["DeviceID"], driveDeviceID, StringComparison.OrdinalIgnoreCase))
                                return Convert.ToUInt32(disk["Partitions"]);
                        }
                    }
                }
                return 0;
            }
            catch (Exception) when (!throwOnError)
            {
                return 0;
            }
        }

        /// <summary>
        /// Whether Windows data deduplication is enabled on the volume (given by its root, e.g.
        /// "E:\"); false where the deduplication feature is not installed, or WMI is not there.
        /// </summary>
        public static bool IsVolumeDeduplicated(string volumeRoot)
        {
            string volume = volumeRoot.TrimEnd('\\');
            try
            {
                var scope = new System.Management.ManagementScope(@"root\Microsoft\Windows\Deduplication");
                using (var searcher = new System.Management.ManagementObjectSearcher(scope, new System.Management.ObjectQuery("SELECT Volume, Enabled FROM MSFT_DedupVolume")))
                {
                    foreach (System.Management.ManagementObject dedupVolume in searcher.Get())
                    {
                        using (dedupVolume)
                        {
                            string name = ((string)dedupVolume["Volume"] ?? string.Empty).TrimEnd('\\');
                            if (string.Equals(name, volume, StringComparison.OrdinalIgnoreCase))
                                return (bool)dedupVolume["Enabled"];
                        }
                    }
                }
                return false;
            }
            catch (System.Management.ManagementException e) when (e.ErrorCode == System.Management.ManagementStatus.InvalidNamespace || e.ErrorCode == System.Management.ManagementStatus.InvalidClass)
            {
                return false;
            }
            catch (Exception e) when (e is NotImplementedException || e is PlatformNotSupportedException)
            {
                // No WMI (not Windows): no Windows deduplication either.
                return false;
            }
        }

        /// <summary>
        /// Mounts the volume at the mount point (e.g. "X:\") also in a new empty folder under the
        /// temporary folder, and returns that folder.
        /// </summary>
        public static string AssignToTempDir(string mountPoint)
        {
            string volumeName = GetVolumeNameFromMountPoint(mountPoint);
            string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vol" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            if (string.IsNullOrEmpty(volumeName) || !Assign(volumeName, tempDir))
            {
                Directory.Delete(tempDir);
                throw new IOException("The volume at " + mountPoint + " could not be mounted in " + tempDir, Marshal.GetHRForLastWin32Error());
            }
            return tempDir;
        }

        /// <summary>
        /// Undoes AssignToTempDir: removes the volume's mount point in the folder and the folder.
        /// </summary>
        public static void UnassignTempDir(string mountPoint, string tempDir)
        {
            Unassign(GetVolumeNameFromMountPoint(mountPoint), tempDir);
            Directory.Delete(tempDir);
        }

        /// <summary>
        /// Where a partition lies on its disk and its number (the leading fields of the Windows
        /// PARTITION_INFORMATION_EX, in its full size).
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 144)]
        public struct PARTITION_INFORMATION_EX
        {
            [FieldOffset(0)] public int PartitionStyle;
            [FieldOffset(8)] public long StartingOffset;
            [FieldOffset(16)] public long PartitionLength;
            [FieldOffset(24)] public uint PartitionNumber;
        }

        private static class PartitionNative
        {
            public const uint IOCTL_DISK_GET_PARTITION_INFO_EX = 0x00070048;
            public const int ERROR_INVALID_FUNCTION = 1;

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool DeviceIoControl(Microsoft.Win32.SafeHandles.SafeFileHandle device, uint controlCode, IntPtr inBuffer, int inBufferSize, out PARTITION_INFORMATION_EX outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetFirmwareType(out int firmwareType);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint GetFirmwareEnvironmentVariable(string name, string guid, IntPtr buffer, uint size);
        }

        /// <summary>
        /// The system partition (the EFI system partition, or on a BIOS machine the active one):
        /// whether the machine starts through UEFI, the partition's volume GUID path (empty where
        /// none is found), whether it is also the volume Windows runs from, and where it lies.
        /// </summary>
        public static void GetSystemPartitionDetails(out bool isEFI, out string volume, out bool isBoot, ref PARTITION_INFORMATION_EX details)
        {
            isEFI = IsEfiFirmware();
            volume = string.Empty;
            isBoot = false;
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT DeviceID, BootVolume FROM Win32_Volume WHERE SystemVolume = TRUE"))
            {
                foreach (System.Management.ManagementObject systemVolume in searcher.Get())
                {
                    using (systemVolume)
                    {
                        volume = (string)systemVolume["DeviceID"] ?? string.Empty;
                        isBoot = systemVolume["BootVolume"] is bool && (bool)systemVolume["BootVolume"];
                    }
                    break;
                }
            }
            if (volume.Length == 0)
                return;
            using (var handle = PartitionNative.CreateFile(volume.TrimEnd('\\'), 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero))
            {
                int returned;
                if (!handle.IsInvalid)
                    PartitionNative.DeviceIoControl(handle, PartitionNative.IOCTL_DISK_GET_PARTITION_INFO_EX, IntPtr.Zero, 0, out details, Marshal.SizeOf(typeof(PARTITION_INFORMATION_EX)), out returned, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Whether this machine starts from UEFI firmware (else from a PC BIOS).
        /// </summary>
        public static bool IsUEFI
        {
            get { return IsEfiFirmware(); }
        }

        private static bool IsEfiFirmware()
        {
            try
            {
                int firmwareType;
                if (PartitionNative.GetFirmwareType(out firmwareType))
                    return firmwareType == 2;
            }
            catch (EntryPointNotFoundException)
            {
            }
            // Before Windows 8: reading any firmware variable fails with ERROR_INVALID_FUNCTION
            // on a BIOS machine only. A system without the call has no UEFI firmware to ask.
            try
            {
                PartitionNative.GetFirmwareEnvironmentVariable(string.Empty, "{00000000-0000-0000-0000-000000000000}", IntPtr.Zero, 0);
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            return Marshal.GetLastWin32Error() != PartitionNative.ERROR_INVALID_FUNCTION;
        }
    }
}
