using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using WelmeVio.HyperV;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.WMI;
using WelmeVio;

namespace MountToolLib.Providers.Mountable.VHDMountable.MSAPI
{
    /// <summary>
    /// Hyper-V's image management service (Msvm_ImageManagementService of the root\virtualization
    /// WMI namespace, Windows Server 2008 with Hyper-V): mounts, unmounts, creates, merges and
    /// reparents .vhd files. Each call starts a WMI job, which is waited for.
    /// </summary>
    public class MSAPI : IVHDAPI
    {
        const string HyperVScope = @"root\virtualization";
        const uint WMI_OK = 0;
        const uint WMI_JOB_STARTED = 4096;
        const int JobTimeout = 5 * 60 * 1000;

        static Msvm_ImageManagementService Service
        {
            get { return Msvm_ImageManagementService.InstanceThrows; }
        }

        public bool IsVhdApiAvailable
        {
            get
            {
                try
                {
                    var service = Msvm_ImageManagementService.Instance;
                    return MSAPIMountable.AllowMSAPIHyperV && service != null && service.WMIObject != null && service.WMIScope == HyperVScope;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool SupportsDifferencingToAVHD
        {
            get { return true; }
        }

        public bool SupportsVHD(string vhd)
        {
            if (vhd == null)
                return false;
            string extension = System.IO.Path.GetExtension(vhd).ToLowerInvariant();
            return extension == ".vhd" || extension == ".avhd";
        }

        public bool SupportsVHD(string vhd, bool readOnly)
        {
            return SupportsVHD(vhd);
        }

        public IDriveSpecifier APIMountVHD(string vhdToMount, bool readOnly)
        {
            if (!APIIsMounted(vhdToMount, true))
            {
                Msvm_StorageJob job;
                Run(Service.Dynamic.WMI_Mount(Path: vhdToMount, Job: out job), "Mount " + vhdToMount);
            }
            ManagementObject image = MountedImage(vhdToMount);
            if (image == null)
                throw new MSAPIException("Mounted image not found: " + vhdToMount, null);
            // The mounted image names the SCSI address of the disk it became.
            string query = string.Format("SELECT * FROM Win32_DiskDrive WHERE SCSILogicalUnit={0} AND SCSIPort={1} AND SCSITargetId={2}",
                image["Lun"], image["PortNumber"], image["TargetId"]);
            ManagementObject disk = WMIHelper.QueryWMI(query).Cast<ManagementObject>().FirstOrDefault();
            if (disk == null)
                throw new MSAPIException("Mounted disk not found: " + vhdToMount, null);
            return new DriveSpecifier((string)disk["DeviceID"], Convert.ToUInt32(disk["Index"]));
        }

        public void APIUnmountVHD(string vhdToUnmount, bool force)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_Unmount(Path: vhdToUnmount, Job: out job), "Unmount " + vhdToUnmount);
        }

        public bool APIIsMounted(string mountedVHD, bool disableLogging)
        {
            try
            {
                return MountedImage(mountedVHD) != null;
            }
            catch (Exception e)
            {
                if (!disableLogging)
                    EventLog.LogDebug("MSAPI", string.Format("Failed to look for mounted '{0}': {1}", mountedVHD, e.Message));
                return false;
            }
        }

        public void APICreateFixedVHD(string filePath, ulong maxInternalSize)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_CreateFixedVirtualHardDisk(Path: filePath, MaxInternalSize: maxInternalSize, Job: out job), "Create " + filePath);
        }

        public void APICreateDynamicVHD(string filePath, ulong maxInternalSize)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_CreateDynamicVirtualHardDisk(Path: filePath, MaxInternalSize: maxInternalSize, Job: out job), "Create " + filePath);
        }

        public void APICreateDifferencingVHD(string childVhd, string parentVhd)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_CreateDifferencingVirtualHardDisk(Path: childVhd, ParentPath: parentVhd, Job: out job), "Create " + childVhd);
        }

        public void APIMergeVHD(string sourcePath, string destinationPath)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_MergeVirtualHardDisk(SourcePath: sourcePath, DestinationPath: destinationPath, Job: out job), "Merge " + sourcePath);
        }

        public void APIReconnectVHD(string childPath, string parentPath, bool force)
        {
            Msvm_StorageJob job;
            Run(Service.Dynamic.WMI_ReconnectParentVirtualHardDisk(ChildPath: childPath, ParentPath: parentPath, Force: force, Job: out job), "Reconnect " + childPath);
        }

        public string APIGetParentVHD(string childPath)
        {
            string parent = Service.GetVirtualHardDiskSettingData(childPath).ParentPath;
            return string.IsNullOrEmpty(parent) ? null : parent;
        }

        public ulong APIGetVHDSize(string vhdPath)
        {
            return Service.GetVirtualHardDiskSettingData(vhdPath).MaxInternalSize;
        }

        static ManagementObject MountedImage(string vhd)
        {
            string query = string.Format("SELECT * FROM Msvm_MountedStorageImage WHERE Name='{0}'", vhd.Replace("\\", "\\\\").Replace("'", "\\'"));
            return WMIHelper.QueryWMI(HyperVScope, query).Cast<ManagementObject>().FirstOrDefault();
        }

        /// <summary>
        /// Waits for the job a call started; any other result than success is an error.
        /// </summary>
        static void Run(object result, string what)
        {
            uint code = WMI_OK;
            WMIDynamicInvocationResult invocation = result as WMIDynamicInvocationResult;
            if (invocation != null)
            {
                code = invocation.Result.As<uint>(WMI_OK);
                if (code == WMI_JOB_STARTED)
                {
                    Msvm_StorageJob job = Msvm_StorageJob.FromInvocationResult(invocation);
                    if (!CIM_ConcreteJob<Msvm_StorageJob>.Wait(job, JobTimeout))
                        throw new MSAPIException(what + ": timed out", null);
                    if (job != null && !job.IsSuccessful())
                        throw new MSAPIException(what + " failed: " + job.ErrorDescription, null);
                    code = WMI_OK;
                }
            }
            if (code != WMI_OK)
                throw new MSAPIException(what + " failed", new ExternalException(what + " failed with code " + code, (int)code));
        }
    }
}
