/*
 * Implements the VHD mountable and creator interfaces on top of the RealSCSIWrapper singleton.
 * Mounting records the device ID, partition count and Windows drive number reported for the disk,
 * and unmounting clears the mount state and disposes the wrapper. Availability combines the OS
 * version, the driver version and a registry allow flag. Creating a VHD has three steps: the
 * wrapper writes the file, then CreateSinglePartition mounts it with a growing back-off, runs two
 * DiskPart scripts to partition and format it with auto-mount temporarily enabled, and finally
 * force-unmounts it.
 */
namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Threading;
    using WelmeVio.Config;
    using WelmeVio.HelperApplications;
    using WelmeVio.IO;
    using WelmeVio.Logging;
    using WelmeVio.Settings;
    using WelmeVio.SupportedApplications;
    using WelmeVio.Traverser;
    using RealimgTiny;

    /// <summary>
    /// Mountable implementation for RealSCSI
    /// library.
    /// </summary>
    [ClassSetting(ClassSectionType.VHDMountable)]
    [Serializable]
    public class RealSCSIMountable :
        APIMountable,
        IVHDMountableInfo,
        IVHDCreator
    {
        #region Properties

        /// <summary>
        /// Value that idicates what partition
        /// device path is assigned to mounted volume.
        /// </summary>
        [Setting]
        string driveDeviceID = null;
        /// <summary>
        /// Holds the device ID from the last mount. DoesStatusReflectReality compares it with the
        /// driver's list of mounted disks.
        /// </summary>
        public string DriveDeviceID
        {
            get
            {
                return driveDeviceID;
            }
        }

        /// <summary>
        /// Windows drive number from the last mount. DeviceNumber exposes it only while mounted.
        /// </summary>
        uint deviceNumber;

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Class constructor.
        /// </summary>
        public RealSCSIMountable()
            :
                base()
        {
        }

        /// <summary>
        /// Class constructor with deserialization purpose.
        /// </summary>
        public RealSCSIMountable(SerializationInfo info, StreamingContext context)
            :
                base(info, context)
        {            
        }
        #endregion
        
        
        uint _vhdPartitionsCount;
        /// <summary>
        /// Reading it while unmounted also resets the cached count to zero, so a count from an
        /// earlier mount is never returned.
        /// </summary>
        public uint VHDPartitions
        {
            get
            {
                if (!IsMounted)
                {
                    _vhdPartitionsCount = 0;
                }
                return _vhdPartitionsCount;
            }
        }

        public uint DeviceNumber
        {
            get
            {
                if (IsMounted)
                {
                    return deviceNumber;
                }
                // RealSCSI vhdpart.exe utility freezes occasionally
                // but only if asked about non-existing device number,
                // hence return an invalid device number instead.
                else
                {
                    return uint.MaxValue;
                }
            }
        }

        public override ulong GetVHDSize(string vhdPath)
        {
            return RealSCSIWrapper.Instance.GetVHDSize(vhdPath);
        }

        /// <summary>
        /// Passes this instance to the inherited overload that enumerates volumes.
        /// </summary>
        public IMountablePartition[] GetMountableVolumes()
        {
            return GetMountableVolumes(this);
        }

        #region Differencing API
        public void Reconnect(string child, string parent)
        {
            RealSCSIWrapper.Instance.Reconnect(child, parent);
        }

        public void Merge(string source, string dest)
        {
            RealSCSIWrapper.Instance.Merge(source, dest);
        }

        public string GetParent(string child)
        {
            return RealSCSIWrapper.Instance.GetParent(child);
        }

        public override void CreateDifferencing(string child, string parent)
        {
            RealSCSIWrapper.Instance.CreateDifferencing(child, parent);
        }
        #endregion


        /// <summary>
        /// Requires Vista or later and a non-zero driver version. A driver version of zero counts
        /// as unavailable.
        /// </summary>
        public bool IsApiAvailable
        {
            get
            {
                return !WindowsInfo.Instance.PreVista 
                        && 
                            (DriverVersion != 0);
            }
        }

        public bool IsMergeSupported
        {
            get 
            {
                return true;
            }
        }

        public bool IsAssignRequired
        {
            get 
            {
                return true;
            }
        }

        public uint DriverVersion
        {
            get { return RealSCSIWrapper.Instance.GetDriverVersion(); }
        }

        /// <summary>
        /// Mounts the VHD and records the device
        /// it is exposed on.
        /// </summary>
        protected override void MountVHD(bool readOnly)
        {            
            // Mounts the file named by MountedVhd. The recorded fields are what DriveDeviceID,
            // VHDPartitions and DeviceNumber report afterwards.
            RealimgTinyMountedDisk mountedDisk =
                MountVHD(MountedVhd, readOnly);
            driveDeviceID = mountedDisk.DeviceID;
            exposedPath = mountedDisk.DeviceID; // drive letter not accessible for RealSCSI?
            _vhdPartitionsCount = mountedDisk.PartitionCount;
            deviceNumber = mountedDisk.WindowsDriveNumber;
        }

        /// <summary>
        /// First mounts with the third wrapper argument set to true. Only a
        /// SANPolicyOfflineException triggers a single retry with it false, and any other exception
        /// propagates.
        /// </summary>
        RealimgTinyMountedDisk MountVHD(string vhd, bool readOnly)
        {                       
            RealimgTinyMountedDisk mountedDisk;

            try
            {
                RealSCSIWrapper.Instance.Mount(vhd, readOnly, true, out mountedDisk);
            }
            catch (SANPolicyOfflineException)
            {
                RealSCSIWrapper.Instance.Mount(vhd, readOnly, false, out mountedDisk);
            }

            return mountedDisk;
        }

        /// <summary>
        /// Searches the driver's mounted disks for this VHD by path. If found, the status is
        /// accurate only when marked mounted with a matching device ID. If not found, it is
        /// accurate only when marked unmounted. Any exception counts as inaccurate.
        /// </summary>
        public override bool DoesStatusReflectReality()
        {
            try
            {
                RealimgTinyMountedDisk[] mountedDisks = RealSCSIWrapper.GetMountedDisks();
                // A null list is handled like an empty one and falls through to the unmounted
                // check.
                if(mountedDisks != null)
                {                    
                    foreach(var item in mountedDisks)
                    {
                        if(WelmeVio.Traverser.Path.FromString(MountedVhd) == WelmeVio.Traverser.Path.FromString(item.VHDFileName))
                        {
                            if(!IsMounted)
                            {
                                return false;
                            }
                            if(this.DriveDeviceID != item.DeviceID)
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }  
                if (IsMounted)
                {
                    return false;
                }
                return true;
            }
            catch(Exception e)
            {
                EventLog.LogUnhandledException("RealSCSIMountable.DoesStatusReflectReality", "dsrr1", e);
                return false;
            }
        }

        /// <summary>
        /// The driver calls run only when a VHD path is set. The in-memory reset and OnDataChanged
        /// run even when no path is set.
        /// </summary>
        public override void Unmount(bool force)
        {
            if (!string.IsNullOrEmpty(MountedVhd))
            {
                RealSCSIWrapper.Instance.Unmount(MountedVhd, force);
                RealSCSIWrapper.Instance.Dispose();
                DeleteMountableVHD();
            }

            isMounted = false;
            _vhdPartitionsCount = 0;

            OnDataChanged();
        }

        /// <summary>
        /// Read from the registry on every access, so changes take effect without restarting.
        /// </summary>
        public static bool AllowRealSCSI 
        { 
            get 
            { 
                return MountableUtils.CheckRegistryForAllowedAPI("AllowRealSCSI");
            } 
        }


        /// <summary>
        /// Writes the file, then partitions and formats it. The start and end log lines bracket
        /// both steps even when one throws.
        /// </summary>
        public void CreateFixedVHD(string filePath, ulong vhdSize)
        {
            EventLog.AlternateLog("RealSCSIMountable", "CreateFixedVHD - start");
            try
            {
                vhdSize = StorageInfo.RoundUpToBlockSize(vhdSize, StorageInfo.BlockSize512);
            
                RealSCSIWrapper.Instance.CreateFixed(filePath, vhdSize);
                CreateSinglePartition(filePath);
            }
            finally
            {
                EventLog.AlternateLog("RealSCSIMountable", "CreateFixedVHD - end");
            }
        }

        /// <summary>
        /// Same sequence as CreateFixedVHD, but the wrapper writes a dynamic VHD.
        /// </summary>
        public void CreateDynamicVHD(string filePath, ulong vhdSize)
        {

            EventLog.AlternateLog("RealSCSIMountable", "CreateDynamicVHD - start");
            try
            {
                vhdSize = StorageInfo.RoundUpToBlockSize(vhdSize, StorageInfo.BlockSize512);

                RealSCSIWrapper.Instance.CreateDynamic(filePath, vhdSize);
                CreateSinglePartition(filePath);
            }
            finally
            {
                EventLog.AlternateLog("RealSCSIMountable", "CreateDynamicVHD - end");
            }
        }

        /// <summary>
        /// Mounts the new VHD writable, partitions and formats it through DiskPart, then always
        /// force-unmounts it and disposes the wrapper.
        /// </summary>
        public void CreateSinglePartition(string vhdFilePath)
        {
            EventLog.AlternateLog("RealSCSIMountable", "CreateSinglePartition - start");
            try
            {
                RealimgTinyMountedDisk mountedDisk = default(RealimgTinyMountedDisk);

                mountedDisk.WindowsDriveNumber = 0;
                var fileInfo = new System.IO.FileInfo(vhdFilePath);
                // Whole gigabytes, truncated. For example, a 1.5 GB file gives 1, and a file under
                // 1 GB gives 0.
                int valuePerGB = (int)(fileInfo.Length / 1024 / 1024 / 1024);
                // Each attempt sleeps before mounting, including the first, and the delay doubles
                // each time: 3, 6, 12, 24 and 48 s, up to 93 s in total over five attempts.
                int sleepValue = 3000;
                for (int i = 1, retries = 5; i <= retries; i++)
                {
                    try
                    {
                        Thread.Sleep(sleepValue);
                        sleepValue *= 2;
                        mountedDisk = MountVHD(vhdFilePath, false);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (i == retries)
                        {
                            EventLog.LogError(ErrorLevel.Error, "RealSCSIMountable", "RSM01", "VHD mounting attempt failed.", e);
                            throw;
                        }
                        // The logged delay has already been doubled, so it matches the sleep
                        // before the next attempt.
                        EventLog.LogError(ErrorLevel.Warning, "RealSCSIMountable", "RSM01", string.Format("VHD mounting attempt failed. Trying again in {0} ms.", sleepValue), e);
                    }
                }

                // Auto-mount is switched on for the scripts, and the previous setting is saved so
                // it can be restored afterwards.
                var volumesAutomountWasEnabled = Volume.GetAutoMount();
                DiskPart.SetAutoMount(true);
                try
                {
                    var secondsPerGb = ConfigHelper.GetPropertyAsInt("", "VHDPartitionFormatTimeoutSecondsPerGByte", 120);
                    // One floor is computed from size. With the default 120 s per GB, a 10 GB file
                    // gives 1200 s, while a 2 GB file gives 240 s, which is raised to 300.
                    var minimumPartitionFormatTimeout = Math.Max(secondsPerGb * valuePerGB, 300);
                    // A configured timeout can only raise the value. Anything below the size-based
                    // floor is replaced by the floor.
                    var partitionFormatTimeout = Math.Max(ConfigHelper.GetPropertyAsInt("", "VHDPartitionFormatTimeoutSeconds", minimumPartitionFormatTimeout), minimumPartitionFormatTimeout);

                    // Both scripts are resource templates filled with the mounted disk's Windows
                    // drive number.
                    var script = string.Format(Properties.Resources.CreateSinglePartitionWithinMountedVHDDiskPartScript, mountedDisk.WindowsDriveNumber);
                    EventLog.AlternateLog("RealSCSIMountable", string.Format("Running DiskPart script with timeout {0} sec: {1}\n", partitionFormatTimeout, script));
                    DiskPart.DiskPartExecute(script, partitionFormatTimeout);

                    script = string.Format(Properties.Resources.FormatSinglePartitionWithinMountedVHDDisk, mountedDisk.WindowsDriveNumber);
                    EventLog.AlternateLog("RealSCSIMountable", string.Format("Running DiskPart script with timeout {0} sec: {1}\n", partitionFormatTimeout, script));
                    DiskPart.DiskPartExecute(script, partitionFormatTimeout);
                    var sleepAfterPartitionCreation = ConfigHelper.GetPropertyAsInt("", "VHDPostPartitionCreationDelay", 2000);
                    Thread.Sleep(sleepAfterPartitionCreation);
                }
                finally
                {
                    // Auto-mount is turned back off only if it was off before. Whether the scripts
                    // succeeded or not, the VHD is then force-unmounted by path and the wrapper
                    // disposed.
                    if (!volumesAutomountWasEnabled)
                    {
                        DiskPart.SetAutoMount(false);
                    }
                    RealSCSIWrapper.Instance.Unmount(vhdFilePath, true);
                    RealSCSIWrapper.Instance.Dispose();
                }
            }
            finally
            {
                EventLog.AlternateLog("RealSCSIMountable", "CreateSinglePartition - end");
            }
        }
    }
}
