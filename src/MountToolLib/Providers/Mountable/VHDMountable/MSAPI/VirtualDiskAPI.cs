using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using WelmeVio.IO;
using WelmeVio.Logging;

namespace MountToolLib.Providers.Mountable.VHDMountable.MSAPI
{
    /// <summary>
    /// The Windows virtual disk API (virtdisk.dll, Windows 7 and Server 2008 R2 on): attaches,
    /// detaches, creates, merges and reparents .vhd and .vhdx files. An attached disk lives until
    /// it is detached (permanent lifetime), so the handle is only held for each call.
    /// </summary>
    public class VirtualDiskAPI : IVHDAPI
    {
        #region virtdisk.dll

        const int ERROR_SUCCESS = 0;
        const uint OPEN_VIRTUAL_DISK_RW_DEPTH_DEFAULT = 1;
        static readonly Guid VIRTUAL_STORAGE_TYPE_VENDOR_MICROSOFT = new Guid("EC984AEC-A0F9-47e9-901F-71415A66345B");
        const uint VIRTUAL_STORAGE_TYPE_DEVICE_VHD = 2;
        const uint VIRTUAL_STORAGE_TYPE_DEVICE_VHDX = 3;

        const uint VIRTUAL_DISK_ACCESS_NONE = 0;
        const uint VIRTUAL_DISK_ACCESS_ATTACH_RO = 0x00010000;
        const uint VIRTUAL_DISK_ACCESS_ATTACH_RW = 0x00020000;
        const uint VIRTUAL_DISK_ACCESS_DETACH = 0x00040000;
        const uint VIRTUAL_DISK_ACCESS_GET_INFO = 0x00080000;
        const uint VIRTUAL_DISK_ACCESS_CREATE = 0x00100000;
        const uint VIRTUAL_DISK_ACCESS_METAOPS = 0x00200000;
        const uint VIRTUAL_DISK_ACCESS_ALL = 0x003f0000;

        const uint ATTACH_VIRTUAL_DISK_FLAG_READ_ONLY = 0x1;
        const uint ATTACH_VIRTUAL_DISK_FLAG_NO_DRIVE_LETTER = 0x2;
        const uint ATTACH_VIRTUAL_DISK_FLAG_PERMANENT_LIFETIME = 0x4;
        const uint CREATE_VIRTUAL_DISK_FLAG_FULL_PHYSICAL_ALLOCATION = 0x1;

        const int GET_VIRTUAL_DISK_INFO_SIZE = 1;
        const int GET_VIRTUAL_DISK_INFO_PARENT_LOCATION = 3;
        const int SET_VIRTUAL_DISK_INFO_PARENT_PATH = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct VIRTUAL_STORAGE_TYPE
        {
            public uint DeviceId;
            public Guid VendorId;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct OPEN_VIRTUAL_DISK_PARAMETERS
        {
            public int Version;
            public uint RWDepthOrGetInfoOnly;
            public int ReadOnly;
            public Guid ResiliencyGuid;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct ATTACH_VIRTUAL_DISK_PARAMETERS
        {
            public int Version;
            public int Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct CREATE_VIRTUAL_DISK_PARAMETERS
        {
            public int Version;
            public int AlignUnionTo8;
            public Guid UniqueId;
            public ulong MaximumSize;
            public uint BlockSizeInBytes;
            public uint SectorSizeInBytes;
            public uint PhysicalSectorSizeInBytes;
            public string ParentPath;
            public string SourcePath;
            public uint OpenFlags;
            public VIRTUAL_STORAGE_TYPE ParentVirtualStorageType;
            public VIRTUAL_STORAGE_TYPE SourceVirtualStorageType;
            public Guid ResiliencyGuid;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct CREATE_VIRTUAL_DISK_PARAMETERS_V1
        {
            public int Version;
            public int AlignUnionTo8;
            public Guid UniqueId;
            public ulong MaximumSize;
            public uint BlockSizeInBytes;
            public uint SectorSizeInBytes;
            public string ParentPath;
            public string SourcePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct MERGE_VIRTUAL_DISK_PARAMETERS
        {
            public int Version;
            public uint MergeSourceDepth;
            public uint MergeTargetDepth;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SET_VIRTUAL_DISK_INFO
        {
            public int Version;
            public string ParentFilePath;
        }

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int OpenVirtualDisk(ref VIRTUAL_STORAGE_TYPE storageType, string path, uint accessMask, uint flags, ref OPEN_VIRTUAL_DISK_PARAMETERS parameters, out SafeFileHandle handle);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int AttachVirtualDisk(SafeFileHandle handle, IntPtr securityDescriptor, uint flags, uint providerSpecificFlags, ref ATTACH_VIRTUAL_DISK_PARAMETERS parameters, IntPtr overlapped);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int DetachVirtualDisk(SafeFileHandle handle, uint flags, uint providerSpecificFlags);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int GetVirtualDiskPhysicalPath(SafeFileHandle handle, ref int diskPathSizeInBytes, StringBuilder diskPath);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int CreateVirtualDisk(ref VIRTUAL_STORAGE_TYPE storageType, string path, uint accessMask, IntPtr securityDescriptor, uint flags, uint providerSpecificFlags, ref CREATE_VIRTUAL_DISK_PARAMETERS parameters, IntPtr overlapped, out SafeFileHandle handle);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateVirtualDisk")]
        static extern int CreateVirtualDiskV1(ref VIRTUAL_STORAGE_TYPE storageType, string path, uint accessMask, IntPtr securityDescriptor, uint flags, uint providerSpecificFlags, ref CREATE_VIRTUAL_DISK_PARAMETERS_V1 parameters, IntPtr overlapped, out SafeFileHandle handle);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int MergeVirtualDisk(SafeFileHandle handle, uint flags, ref MERGE_VIRTUAL_DISK_PARAMETERS parameters, IntPtr overlapped);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int GetVirtualDiskInformation(SafeFileHandle handle, ref int virtualDiskInfoSize, IntPtr virtualDiskInfo, IntPtr sizeUsed);

        [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
        static extern int SetVirtualDiskInformation(SafeFileHandle handle, ref SET_VIRTUAL_DISK_INFO virtualDiskInfo);

        #endregion

        public virtual bool IsVhdApiAvailable
        {
            get { return MSAPIMountable.AllowWin7 && MountToolConfiguration.IsVhdApiAvailable; }
        }

        /// <summary>
        /// The API makes no differencing disk whose parent is an .avhd file.
        /// </summary>
        public virtual bool SupportsDifferencingToAVHD
        {
            get { return false; }
        }

        public virtual bool SupportsVHD(string vhd)
        {
            if (vhd == null)
                return false;
            string extension = System.IO.Path.GetExtension(vhd).ToLowerInvariant();
            return extension == ".vhd" || extension == ".vhdx" || extension == ".avhd" || extension == ".avhdx";
        }

        public virtual bool SupportsVHD(string vhd, bool readOnly)
        {
            return SupportsVHD(vhd);
        }

        public virtual IDriveSpecifier APIMountVHD(string vhdToMount, bool readOnly)
        {
            using (SafeFileHandle handle = Open(vhdToMount, readOnly ? VIRTUAL_DISK_ACCESS_ATTACH_RO | VIRTUAL_DISK_ACCESS_GET_INFO : VIRTUAL_DISK_ACCESS_ALL, readOnly))
            {
                string physicalPath;
                if (!TryGetPhysicalPath(handle, out physicalPath))
                {
                    ATTACH_VIRTUAL_DISK_PARAMETERS parameters = new ATTACH_VIRTUAL_DISK_PARAMETERS { Version = 1 };
                    uint flags = ATTACH_VIRTUAL_DISK_FLAG_PERMANENT_LIFETIME | ATTACH_VIRTUAL_DISK_FLAG_NO_DRIVE_LETTER | (readOnly ? ATTACH_VIRTUAL_DISK_FLAG_READ_ONLY : 0);
                    Check(AttachVirtualDisk(handle, IntPtr.Zero, flags, 0, ref parameters, IntPtr.Zero), "Failed to attach " + vhdToMount);
                    if (!TryGetPhysicalPath(handle, out physicalPath))
                        throw new MSAPIException("Attached disk has no device: " + vhdToMount, null);
                }
                EventLog.LogDebug("VirtualDiskAPI", string.Format("'{0}' attached as {1}", vhdToMount, physicalPath));
                return new DriveSpecifier(physicalPath, Volume.GetDriveNum(physicalPath));
            }
        }

        public virtual void APIUnmountVHD(string vhdToUnmount, bool force)
        {
            using (SafeFileHandle handle = Open(vhdToUnmount, VIRTUAL_DISK_ACCESS_DETACH | VIRTUAL_DISK_ACCESS_GET_INFO, true))
            {
                Check(DetachVirtualDisk(handle, 0, 0), "Failed to detach " + vhdToUnmount);
            }
        }

        /// <summary>
        /// Attached means the disk has a physical device path; a file that will not open is not
        /// attached.
        /// </summary>
        public virtual bool APIIsMounted(string mountedVHD, bool disableLogging)
        {
            try
            {
                using (SafeFileHandle handle = Open(mountedVHD, VIRTUAL_DISK_ACCESS_GET_INFO, true))
                {
                    string physicalPath;
                    return TryGetPhysicalPath(handle, out physicalPath);
                }
            }
            catch (Exception e)
            {
                if (!disableLogging)
                    EventLog.LogDebug("VirtualDiskAPI", string.Format("'{0}' is not attached: {1}", mountedVHD, e.Message));
                return false;
            }
        }

        public virtual void APICreateFixedVHD(string filePath, ulong maxInternalSize)
        {
            Create(filePath, maxInternalSize, null, CREATE_VIRTUAL_DISK_FLAG_FULL_PHYSICAL_ALLOCATION);
        }

        public virtual void APICreateDynamicVHD(string filePath, ulong maxInternalSize)
        {
            Create(filePath, maxInternalSize, null, 0);
        }

        public virtual void APICreateDifferencingVHD(string childVhd, string parentVhd)
        {
            Create(childVhd, 0, parentVhd, 0);
        }

        /// <summary>
        /// Merges the source (a differencing disk) into its parent, the destination.
        /// </summary>
        public virtual void APIMergeVHD(string sourcePath, string destinationPath)
        {
            // A .vhd merges with the version 1 parameters (depth 1, opened two levels deep); a
            // .vhdx with version 2 (the source's level into the next).
            using (SafeFileHandle handle = Open(sourcePath, VIRTUAL_DISK_ACCESS_METAOPS | VIRTUAL_DISK_ACCESS_GET_INFO, false, 2))
            {
                bool vhdx = StorageType(sourcePath).DeviceId == VIRTUAL_STORAGE_TYPE_DEVICE_VHDX;
                MERGE_VIRTUAL_DISK_PARAMETERS parameters = vhdx
                    ? new MERGE_VIRTUAL_DISK_PARAMETERS { Version = 2, MergeSourceDepth = 1, MergeTargetDepth = 2 }
                    : new MERGE_VIRTUAL_DISK_PARAMETERS { Version = 1, MergeSourceDepth = 1 };
                Check(MergeVirtualDisk(handle, 0, ref parameters, IntPtr.Zero), string.Format("Failed to merge {0} into {1}", sourcePath, destinationPath));
            }
        }

        public virtual void APIReconnectVHD(string childPath, string parentPath, bool force)
        {
            using (SafeFileHandle handle = Open(childPath, VIRTUAL_DISK_ACCESS_METAOPS | VIRTUAL_DISK_ACCESS_GET_INFO, false))
            {
                SET_VIRTUAL_DISK_INFO info = new SET_VIRTUAL_DISK_INFO { Version = SET_VIRTUAL_DISK_INFO_PARENT_PATH, ParentFilePath = parentPath };
                Check(SetVirtualDiskInformation(handle, ref info), string.Format("Failed to reconnect {0} to {1}", childPath, parentPath));
            }
        }

        /// <summary>
        /// The parent's path as the child records it; null for a disk with no parent.
        /// </summary>
        public virtual string APIGetParentVHD(string childPath)
        {
            IntPtr info = GetInformation(childPath, GET_VIRTUAL_DISK_INFO_PARENT_LOCATION, 64 * 1024);
            try
            {
                // PARENT_LOCATION: Version (padded to 8), ParentResolved, then the location (the
                // first of a list of candidates when not resolved).
                string parent = Marshal.PtrToStringUni(IntPtr.Add(info, 12));
                return string.IsNullOrEmpty(parent) ? null : parent;
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        /// <summary>
        /// The virtual (internal) size of the disk in bytes.
        /// </summary>
        public virtual ulong APIGetVHDSize(string vhdPath)
        {
            IntPtr info = GetInformation(vhdPath, GET_VIRTUAL_DISK_INFO_SIZE, 64);
            try
            {
                // SIZE: Version (padded to 8), VirtualSize, PhysicalSize, BlockSize, SectorSize.
                return (ulong)Marshal.ReadInt64(info, 8);
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        static VIRTUAL_STORAGE_TYPE StorageType(string path)
        {
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            return new VIRTUAL_STORAGE_TYPE
            {
                DeviceId = extension.EndsWith("x") ? VIRTUAL_STORAGE_TYPE_DEVICE_VHDX : VIRTUAL_STORAGE_TYPE_DEVICE_VHD,
                VendorId = VIRTUAL_STORAGE_TYPE_VENDOR_MICROSOFT
            };
        }

        /// <summary>
        /// Opens a .vhd with the version 1 parameters and the access asked for; a .vhdx only opens
        /// with version 2 parameters and no access mask.
        /// </summary>
        static SafeFileHandle Open(string path, uint accessMask, bool readOnly, uint rwDepth = OPEN_VIRTUAL_DISK_RW_DEPTH_DEFAULT)
        {
            VIRTUAL_STORAGE_TYPE storageType = StorageType(path);
            OPEN_VIRTUAL_DISK_PARAMETERS parameters;
            if (storageType.DeviceId == VIRTUAL_STORAGE_TYPE_DEVICE_VHDX)
            {
                parameters = new OPEN_VIRTUAL_DISK_PARAMETERS { Version = 2, RWDepthOrGetInfoOnly = 0, ReadOnly = readOnly ? 1 : 0 };
                accessMask = VIRTUAL_DISK_ACCESS_NONE;
            }
            else
            {
                parameters = new OPEN_VIRTUAL_DISK_PARAMETERS { Version = 1, RWDepthOrGetInfoOnly = rwDepth };
            }
            SafeFileHandle handle;
            Check(OpenVirtualDisk(ref storageType, path, accessMask, 0, ref parameters, out handle), "Failed to open " + path);
            return handle;
        }

        static void Create(string path, ulong maximumSize, string parentPath, uint flags)
        {
            VIRTUAL_STORAGE_TYPE storageType = StorageType(path);
            bool vhdx = storageType.DeviceId == VIRTUAL_STORAGE_TYPE_DEVICE_VHDX;
            SafeFileHandle handle;
            int result;
            if (vhdx)
            {
                CREATE_VIRTUAL_DISK_PARAMETERS parameters = new CREATE_VIRTUAL_DISK_PARAMETERS
                {
                    Version = 2,
                    UniqueId = Guid.NewGuid(),
                    MaximumSize = maximumSize,
                    ParentPath = parentPath
                };
                if (parentPath != null)
                    parameters.ParentVirtualStorageType = StorageType(parentPath);
                result = CreateVirtualDisk(ref storageType, path, VIRTUAL_DISK_ACCESS_NONE, IntPtr.Zero, flags, 0, ref parameters, IntPtr.Zero, out handle);
            }
            else
            {
                CREATE_VIRTUAL_DISK_PARAMETERS_V1 parameters = new CREATE_VIRTUAL_DISK_PARAMETERS_V1
                {
                    Version = 1,
                    UniqueId = Guid.NewGuid(),
                    MaximumSize = maximumSize,
                    SectorSizeInBytes = 512,
                    ParentPath = parentPath
                };
                result = CreateVirtualDiskV1(ref storageType, path, VIRTUAL_DISK_ACCESS_CREATE, IntPtr.Zero, flags, 0, ref parameters, IntPtr.Zero, out handle);
            }
            Check(result, "Failed to create " + path);
            handle.Dispose();
        }

        static bool TryGetPhysicalPath(SafeFileHandle handle, out string physicalPath)
        {
            StringBuilder path = new StringBuilder(260);
            int size = path.Capacity * 2;
            physicalPath = GetVirtualDiskPhysicalPath(handle, ref size, path) == ERROR_SUCCESS ? path.ToString() : null;
            return !string.IsNullOrEmpty(physicalPath);
        }

        static IntPtr GetInformation(string path, int version, int size)
        {
            IntPtr info = Marshal.AllocHGlobal(size);
            try
            {
                using (SafeFileHandle handle = Open(path, VIRTUAL_DISK_ACCESS_GET_INFO, true))
                {
                    Marshal.WriteInt32(info, version);
                    Check(GetVirtualDiskInformation(handle, ref size, info, IntPtr.Zero), "Failed to read the information of " + path);
                }
                return info;
            }
            catch
            {
                Marshal.FreeHGlobal(info);
                throw;
            }
        }

        static void Check(int result, string message)
        {
            if (result != ERROR_SUCCESS)
                throw new MSAPIException(message, (uint)result, new Win32Exception(result).Message);
        }
    }
}
