using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.IO
{
    /// <summary>
    /// A volume on a disk: its volume GUID path, the number of the partition it lies on, its size
    /// and its label. DiskVolumes finds a disk's volumes by asking each volume of the system which
    /// disk it lies on (a volume spread over several disks belongs to none of them).
    /// </summary>
    [Serializable]
    public class DiskVolume
    {
        private const uint FILE_SHARE_READ_WRITE = 0x00000003;
        private const uint OPEN_EXISTING = 3;
        private const uint IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
        private const uint IOCTL_DISK_GET_PARTITION_INFO_EX = 0x00070048;

        [StructLayout(LayoutKind.Sequential)]
        private struct DISK_EXTENT
        {
            public uint DiskNumber;
            public long StartingOffset;
            public long ExtentLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct VOLUME_DISK_EXTENTS
        {
            public uint NumberOfDiskExtents;
            public DISK_EXTENT Extent;
        }

        [StructLayout(LayoutKind.Explicit, Size = 144)]
        private struct PARTITION_INFORMATION_EX
        {
            [FieldOffset(0)] public int PartitionStyle;
            [FieldOffset(8)] public long StartingOffset;
            [FieldOffset(16)] public long PartitionLength;
            [FieldOffset(24)] public uint PartitionNumber;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, IntPtr inBuffer, int inBufferSize, out VOLUME_DISK_EXTENTS outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, IntPtr inBuffer, int inBufferSize, out PARTITION_INFORMATION_EX outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        public DiskVolume(string volumeID, uint partitionIndex, ulong size, string volumeName)
        {
            VolumeID = volumeID;
            PartitionIndex = partitionIndex;
            Size = size;
            VolumeName = volumeName;
        }

        protected DiskVolume(DiskVolume volume)
            : this(volume.VolumeID, volume.PartitionIndex, volume.Size, volume.VolumeName)
        {
        }

        /// <summary>
        /// The volume GUID path (\\?\Volume{...}\).
        /// </summary>
        public string VolumeID { get; private set; }

        public uint PartitionIndex { get; private set; }

        public ulong Size { get; private set; }

        /// <summary>
        /// The volume's label.
        /// </summary>
        public string VolumeName { get; private set; }

        /// <summary>
        /// The volumes lying on the disk with the given number.
        /// </summary>
        public static IEnumerable<DiskVolume> DiskVolumes(uint deviceNumber)
        {
            List<DiskVolume> volumes = new List<DiskVolume>();
            foreach (string volume in Volume.GetVolumes())
            {
                using (SafeFileHandle handle = CreateFile(volume.TrimEnd('\\'), 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
                {
                    if (handle.IsInvalid)
                        continue;
                    VOLUME_DISK_EXTENTS extents;
                    PARTITION_INFORMATION_EX partition;
                    int returned;
                    // A volume on several disks does not fit the one-extent buffer and is passed over.
                    if (!DeviceIoControl(handle, IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0, out extents, Marshal.SizeOf(typeof(VOLUME_DISK_EXTENTS)), out returned, IntPtr.Zero)
                        || extents.NumberOfDiskExtents != 1 || extents.Extent.DiskNumber != deviceNumber)
                        continue;
                    if (!DeviceIoControl(handle, IOCTL_DISK_GET_PARTITION_INFO_EX, IntPtr.Zero, 0, out partition, Marshal.SizeOf(typeof(PARTITION_INFORMATION_EX)), out returned, IntPtr.Zero))
                        continue;
                    volumes.Add(new DiskVolume(volume, partition.PartitionNumber, (ulong)partition.PartitionLength, Volume.GetVolumeLabel(volume)));
                }
            }
            return volumes;
        }

        /// <summary>
        /// Whether the disk with the given number holds any partition.
        /// </summary>
        public static bool DoesDiskHavePartitions(uint deviceNumber)
        {
            return Volume.GetNumberOfPartitions(@"\\.\PHYSICALDRIVE" + deviceNumber, true) > 0;
        }
    }
}
