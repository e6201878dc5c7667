using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    // Virtual Disk Service (vds.h) structures and values used by the IVds* interfaces, VDSDisk and
    // VDSVDisk. Field order and sizes follow the native layout.

    public enum VDS_DISK_STATUS
    {
        VDS_DS_UNKNOWN = 0,
        VDS_DS_ONLINE = 1,
        VDS_DS_NOT_READY = 2,
        VDS_DS_NO_MEDIA = 3,
        VDS_DS_OFFLINE = 4,
        VDS_DS_FAILED = 5,
        VDS_DS_MISSING = 6
    }

    [Flags]
    public enum VDS_DISK_FLAG : uint
    {
        VDS_DF_AUDIO_CD = 0x1,
        VDS_DF_HOTSPARE = 0x2,
        VDS_DF_RESERVE_CAPABLE = 0x4,
        VDS_DF_MASKED = 0x8,
        VDS_DF_STYLE_CONVERTIBLE = 0x10,
        VDS_DF_CLUSTERED = 0x20,
        VDS_DF_READ_ONLY = 0x40,
        VDS_DF_SYSTEM_DISK = 0x80,
        VDS_DF_BOOT_DISK = 0x100,
        VDS_DF_PAGEFILE_DISK = 0x200,
        VDS_DF_HIBERNATIONFILE_DISK = 0x400,
        VDS_DF_CRASHDUMP_DISK = 0x800,
        VDS_DF_HAS_ARC_PATH = 0x1000,
        VDS_DF_DYNAMIC = 0x2000,
        VDS_DF_BOOT_FROM_DISK = 0x4000,
        VDS_DF_CURRENT_READ_ONLY = 0x8000
    }

    public enum VDS_PARTITION_STYLE
    {
        VDS_PST_UNKNOWN = 0,
        VDS_PST_MBR = 1,
        VDS_PST_GPT = 2
    }

    public enum VDS_HEALTH
    {
        VDS_H_UNKNOWN = 0,
        VDS_H_HEALTHY = 1,
        VDS_H_REBUILDING = 2,
        VDS_H_STALE = 3,
        VDS_H_FAILING = 4,
        VDS_H_FAILING_REDUNDANCY = 5,
        VDS_H_FAILED_REDUNDANCY = 6,
        VDS_H_FAILED_REDUNDANCY_FAILING = 7,
        VDS_H_FAILED = 8
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VDS_DISK_PROP
    {
        public Guid id;
        public VDS_DISK_STATUS Status;
        public int ReserveMode;
        public VDS_HEALTH health;
        public uint dwDeviceType;
        public uint dwMediaType;
        public ulong ullSize;
        public uint ulBytesPerSector;
        public uint ulSectorsPerTrack;
        public uint ulTracksPerCylinder;
        public VDS_DISK_FLAG ulFlags;
        public int BusType;
        public VDS_PARTITION_STYLE PartitionStyle;
        /// <summary>
        /// The MBR signature (first four bytes) or the GPT disk GUID.
        /// </summary>
        public Guid DiskGuid;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszDiskAddress;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszName;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszFriendlyName;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszAdaptorName;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszDevicePath;
    }

    public enum VDS_VOLUME_TYPE
    {
        VDS_VT_UNKNOWN = 0,
        VDS_VT_SIMPLE = 10,
        VDS_VT_SPAN = 11,
        VDS_VT_STRIPE = 12,
        VDS_VT_MIRROR = 13,
        VDS_VT_PARITY = 14
    }

    public enum VDS_VOLUME_STATUS
    {
        VDS_VS_UNKNOWN = 0,
        VDS_VS_ONLINE = 1,
        VDS_VS_NO_MEDIA = 3,
        VDS_VS_OFFLINE = 4,
        VDS_VS_FAILED = 5
    }

    public enum VDS_TRANSITION_STATE
    {
        VDS_TS_UNKNOWN = 0,
        VDS_TS_STABLE = 1,
        VDS_TS_EXTENDING = 2,
        VDS_TS_SHRINKING = 3,
        VDS_TS_RECONFIGING = 4
    }

    public enum VDS_FILE_SYSTEM_TYPE
    {
        VDS_FST_UNKNOWN = 0,
        VDS_FST_RAW = 1,
        VDS_FST_FAT = 2,
        VDS_FST_FAT32 = 3,
        VDS_FST_NTFS = 4,
        VDS_FST_CDFS = 5,
        VDS_FST_UDF = 6,
        VDS_FST_EXFAT = 7,
        VDS_FST_CSVFS = 8,
        VDS_FST_REFS = 9
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VDS_VOLUME_PROP
    {
        public Guid id;
        public VDS_VOLUME_TYPE type;
        public VDS_VOLUME_STATUS status;
        public VDS_HEALTH health;
        public VDS_TRANSITION_STATE TransitionState;
        public ulong ullSize;
        public uint ulFlags;
        public VDS_FILE_SYSTEM_TYPE RecommendedFileSystemType;
        [MarshalAs(UnmanagedType.LPWStr)] public string pwszName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VDS_DISK_EXTENT
    {
        public Guid diskId;
        public int type;
        public ulong ullOffset;
        public ulong ullSize;
        public Guid volumeId;
        public Guid plexId;
        public uint memberIdx;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VDS_PARTITION_PROP
    {
        public VDS_PARTITION_STYLE PartitionStyle;
        public uint ulFlags;
        public uint ulPartitionNumber;
        public ulong ullOffset;
        public ulong ullSize;
        /// <summary>
        /// The MBR or GPT partition information (a union of at most 112 bytes).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 112)]
        public byte[] PartitionInfo;
    }

    public enum VDS_SAN_POLICY
    {
        VDS_SP_UNKNOWN = 0,
        VDS_SP_ONLINE = 1,
        VDS_SP_OFFLINE_SHARED = 2,
        VDS_SP_OFFLINE = 3,
        VDS_SP_OFFLINE_INTERNAL = 4,
        VDS_SP_MAX = 5
    }

    [Flags]
    public enum DETACH_VIRTUAL_DISK_FLAG
    {
        DETACH_VIRTUAL_DISK_FLAG_NONE = 0
    }

    public enum VDS_VDISK_STATE
    {
        VDS_VST_UNKNOWN = 0,
        VDS_VST_ADDED,
        VDS_VST_OPEN,
        VDS_VST_ATTACH_PENDING,
        VDS_VST_ATTACHED_NOT_OPEN,
        VDS_VST_ATTACHED,
        VDS_VST_DETACH_PENDING,
        VDS_VST_COMPACTING,
        VDS_VST_MERGING,
        VDS_VST_EXPANDING,
        VDS_VST_DELETED,
        VDS_VST_MAX
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VDS_VDISK_PROPERTIES
    {
        public Guid Id;
        public VDS_VDISK_STATE State;
        public uint VirtualDeviceTypeDeviceId;
        public Guid VirtualDeviceTypeVendorId;
        public ulong VirtualSize;
        public ulong PhysicalSize;
        [MarshalAs(UnmanagedType.LPWStr)] public string pPath;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDeviceName;
        public int DiskFlag;
        public bool bIsChild;
        [MarshalAs(UnmanagedType.LPWStr)] public string pParentPath;
    }

    /// <summary>
    /// The VDS service object that IVdsServiceLoader hands out.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0818a8ef-9ba9-40d8-a6f9-e22833cc771e")]
    public interface IVdsService
    {
    }

    /// <summary>
    /// Slot order must match the native interface; Open comes before GetProperties.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("1e062b84-e5e6-4b4b-8a25-67b81e8f13e8")]
    public interface IVdsVDisk
    {
        void Open(uint accessMask, uint flags, uint readWriteDepth, out IVdsOpenVDisk openVDisk);
        void GetProperties(out VDS_VDISK_PROPERTIES diskProperties);
    }
}
