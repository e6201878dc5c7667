/*
 * Adapts the RealimgTiny native VHD driver to the IVHDAPI interface. RealSCSIAPI is a thin front:
 * it decides whether the driver applies to a file and to the running Windows version, then
 * forwards each mount, unmount, create, merge, reconnect, parent and size request to the shared
 * RealSCSIWrapper. The wrapper is a lazily built process-wide singleton. Its constructor starts
 * driver logging and, before Windows 10, installs or upgrades the driver. Each native call returns
 * an int where zero is success, and other results are logged and raised as a RealSCSIException
 * carrying that code. Unmounting through the API disposes the singleton, so the next call builds a
 * fresh one.
 */
namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using WelmeVio.Functional;
    using WelmeVio.Globalization;
    using WelmeVio.IO;
    using WelmeVio.Logging;
    using WelmeVio.SupportedApplications;
    using RealimgTiny;
    using System;
    using System.Linq;

    /// <summary>
    /// Encapsulate unmanaged VHD functions.
    /// </summary>
    public class RealSCSIAPI :
        IVHDAPI
    {
        public RealSCSIAPI()
        {

        }

        #region Properties

        /// <summary>
        /// Reading this goes through Instance, so the first read constructs the wrapper with its
        /// logging and install side effects; zero is what IsDriverInstalled treats as no driver.
        /// </summary>
        public uint DriverVersion
        {
            get
            {
                return RealSCSIWrapper.Instance.GetDriverVersion();
            }
        }

        /// <summary>
        /// Asks MountableUtils about the "AllowRealSCSI" registry switch on every access; nothing
        /// is cached.
        /// </summary>
        public static bool AllowRealSCSIAPI
        {
            get
            {
                return MountableUtils.CheckRegistryForAllowedAPI("AllowRealSCSI");
            }
        }
        #endregion

        #region IMountable Members
        /// <summary>
        /// A null path is rejected, and so is any name ending in "vhdx" in any letter case because
        /// of the ToLower call, so "disk.VHDX" is refused; every other name is accepted, whatever
        /// its extension.
        /// </summary>
        public bool SupportsVHD(string vhd)
        {
            //---IGNORE PATH--
            return vhd != null && !vhd.ToLower().EndsWith("vhdx");
        }

        /// <summary>
        /// The read-only flag has no effect on the answer.
        /// </summary>
        public bool SupportsVHD(string vhd, bool readOnly_IGNORED)
        {
            return SupportsVHD(vhd);
        }

        public bool IsVhdApiAvailable
        {
            get
            {
                // The checks short-circuit left to right, so DriverVersion, and with it the first
                // construction of the wrapper, is reached only on Vista or later but before
                // Windows 10, and only when the registry allows this API.
                return !WindowsInfo.Instance.PreVista && !WindowsInfo.Instance.Version10OrLater && AllowRealSCSIAPI && (DriverVersion != 0);
            }
        }

        public bool SupportsDifferencingToAVHD
        {
            get
            {
                return true;
            }
        }

        public void APIUnmountVHD(string vhdToUnmount, bool force)
        {
            RealSCSIWrapper.Instance.Unmount(vhdToUnmount, force);
            // Disposing after the unmount stops driver logging and clears the shared instance, so
            // the next Instance access builds a new wrapper, restarting logging and rerunning the
            // install check. This runs only if Unmount returned; a thrown unmount failure leaves
            // the instance in place.
            RealSCSIWrapper.Instance.Dispose();
        }

        public IDriveSpecifier APIMountVHD(string vhdToMount, bool readOnly)
        {
            var mountedDisk = MountVHD(vhdToMount, readOnly);
            // Only the device path and Windows drive number are handed back; the disk id and
            // partition count stay in the mounted-disk record.
            return new DriveSpecifier(mountedDisk.DeviceID, mountedDisk.WindowsDriveNumber);
        }

        /// <summary>
        /// Returns the existing record when the file is already mounted, comparing paths as
        /// WelmeVio.Traverser.Path values, and does not compare the requested read-only mode in
        /// that case. Otherwise it asks the driver to mount with a drive letter. A null list from
        /// GetMountedDisks just skips the search.
        /// </summary>
        private RealimgTinyMountedDisk MountVHD(string vhd, bool readOnly)
        {
            RealimgTinyMountedDisk mountedDisk;
            var mountedDisks = RealSCSIWrapper.GetMountedDisks();
            if (mountedDisks != null)
            {
                foreach (var md in mountedDisks)
                {
                    // Paths are compared as WelmeVio.Traverser.Path values, not as raw strings.
                    if (WelmeVio.Traverser.Path.FromString(vhd) == WelmeVio.Traverser.Path.FromString(md.VHDFileName))
                        return md;
                }
            }

            try
            {
                // Mount maps the driver's SAN-policy-offline result to SANPolicyOfflineException.
                // The catch below retries the same mount without a drive letter; any other
                // RealSCSIException propagates.
                RealSCSIWrapper.Instance.Mount(vhd, readOnly, true, out mountedDisk);
            }
            catch (SANPolicyOfflineException)
            {
                // A failure on this second attempt, including another SANPolicyOfflineException,
                // is not caught here.
                RealSCSIWrapper.Instance.Mount(vhd, readOnly, false, out mountedDisk);
            }
            return mountedDisk;
        }

        /// <summary>
        /// The force flag is not passed on; the driver call takes only the two paths.
        /// </summary>
        public void APIReconnectVHD(string childPath, string parentPath, bool forceIGNORED)
        {
            RealSCSIWrapper.Instance.Reconnect(childPath, parentPath);
        }

        /// <summary>
        /// The wrapper hands only the source to the native merge and, on success, moves the source
        /// file to the destination path.
        /// </summary>
        public void APIMergeVHD(string sourcePath, string destinationPath)
        {
            RealSCSIWrapper.Instance.Merge(sourcePath, destinationPath);
        }

        public string APIGetParentVHD(string childPath)
        {
            return RealSCSIWrapper.Instance.GetParent(childPath);
        }

        public void APICreateDifferencingVHD(string childVhd, string parentVhd)
        {
            RealSCSIWrapper.Instance.CreateDifferencing(childVhd, parentVhd);
        }

        public void APICreateFixedVHD(string filePath, UInt64 maxInternalSize)
        {
            // The size is rounded up with StorageInfo.RoundUpToBlockSize against BlockSize512
            // before reaching the driver, which documents that dynamic disk sizes must be a
            // multiple of 512 bytes.
            var bytesToCreate = StorageInfo.RoundUpToBlockSize(maxInternalSize, StorageInfo.BlockSize512);
            RealSCSIWrapper.Instance.CreateFixed(filePath, bytesToCreate);
        }

        public void APICreateDynamicVHD(string filePath, UInt64 maxInternalSize)
        {
            var bytesToCreate = StorageInfo.RoundUpToBlockSize(maxInternalSize, StorageInfo.BlockSize512);
            RealSCSIWrapper.Instance.CreateDynamic(filePath, bytesToCreate);
        }

        public bool APIIsMounted(string mountedVHD, bool disableLogging)
        {
            var mountedDisks = RealSCSIWrapper.GetMountedDisks();
            // A null list means the driver query itself failed; it is reported as not mounted
            // rather than raised.
            if (mountedDisks == null)
                return false;

            // Lists every mounted file name so a failed match can be diagnosed from the log.
            EventLog.AlternateLog("RealSCSIAPI.APIIsMounted", $"Looking for {mountedVHD}, GetMountedDisks returned found [{string.Join(", ", mountedDisks.Select(md => md.VHDFileName).ToArray())}]");
            foreach (var md in mountedDisks)
            {
                if (WelmeVio.Traverser.Path.FromString(mountedVHD) == WelmeVio.Traverser.Path.FromString(md.VHDFileName))
                    return true;
            }
            return false;
        }

        public UInt64 APIGetVHDSize(string vhdPath)
        {
            // The wrapper reports the size of the first partition found in the image, not the size
            // of the image file.
            return RealSCSIWrapper.Instance.GetVHDSize(vhdPath);
        }

        #endregion
    }


    /// <summary>
    /// Singleton wrapper over the static RealimgTinyAPI calls. Each method turns a non-zero native
    /// result into a debug log line plus a RealSCSIException carrying that code. Driver trace
    /// output is routed into the same log through traceDelegate for as long as the instance is not
    /// disposed.
    /// </summary>
    [Serializable]
    public class RealSCSIWrapper : IDisposable, ILogCategory
    {
        #region Fields

        /// <summary>
        /// Written only by Instance, under _instanceLock, and reset to null by Dispose(true) when
        /// it is this object.
        /// </summary>
        private static RealSCSIWrapper instance;

        private static object _instanceLock = new object();

        /// <summary>
        /// This must be strongly referenced from within the object (otherwise it gets GC'ed out of RealimgTinyAPI.StartLogging and breaks free).
        /// </summary>
        private readonly RealimgTinyAPI.TraceMessageDelegate traceDelegate;

        [LocalizedSetting]
        private static string lsFailedToGetVdiskInfo = "Failed to get vdisk info";

        [LocalizedSetting]
        private static string lsFailedToReconnect = "Failed to reconnect parent";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsFailedToCreateFixed = "Failed to create fixed VHD '{0}'";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsFailedToCreateDynamic = "Failed to create dynamic VHD '{0}'";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsFailedToCreateDifference = "Failed to create difference VHD for '{0}'";

        [LocalizedSetting]
        private static string lsFailedToMerge = "Failed to merge virtual disks";

        #endregion

        #region Constructors

        /// <summary>
        /// Private so that instances come only from Instance. Construction starts driver logging
        /// first and then, before Windows 10, installs or upgrades the driver.
        /// </summary>
        private RealSCSIWrapper()
        {
            // The delegate must exist before EnableLogging hands it to StartLogging, and it is
            // kept in a field so it stays referenced for the object's lifetime.
            traceDelegate = new RealimgTinyAPI.TraceMessageDelegate(LogMessageCallback);
            EnableLogging();
            if (!WindowsInfo.Instance.Version10OrLater)
            {
                InstallIfNeeded();
            }
        }

        /// <summary>
        /// Finalization only marks the object disposed; logging is not stopped and the static
        /// instance is not cleared on this path.
        /// </summary>
        ~RealSCSIWrapper()
        {
            Dispose(false);
        }

        #endregion

        #region Static Methods

        public static bool IsDriverInstalled()
        {
            // The installed driver version is zero when no driver is present.
            return RealimgTinyAPI.GetDriverVersion() != 0;
        }

        public static RealimgTinyMountedDisk[] GetMountedDisks()
        {
            RealimgTinyMountedDisk[] mountedDisks;
            var result = RealimgTinyAPI.GetMountedDisks(out mountedDisks);
            // A non-zero result returns null instead of throwing, so each caller checks for null.
            if (result == 0)
                return mountedDisks;
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing when no driver is installed. A failed uninstall throws with the native
        /// code, and InstallIfNeeded ignores that exception during an upgrade.
        /// </summary>
        public static void UninstallDriver()
        {
            if (IsDriverInstalled())
            {
                LogDebug($"Uninstalling RealSCSI driver 0x{RealimgTinyAPI.GetDriverVersion():X4}.");
                var result = RealimgTinyAPI.UninstallDriver();
                LogDebug($"Uninstalling RealSCSI driver returns: {result} ({RealimgTinyErrors.GetErrorString(result)})");
                if (result != (int)Win32Errors.ERROR_SUCCESS)
                    throw new RealSCSIException("Failed to uninstall driver", (uint)result);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The first access runs the private constructor, with its logging and driver-install side
        /// effects, under the lock; later accesses return the same object until Dispose(true)
        /// clears it.
        /// </summary>
        public static RealSCSIWrapper Instance
        {
            get
            {
                //In order to guarantee that only one instance is created and that other threads cannot create additional instances even temporarily under race conditions, 
                //we need to implement a double check (which is an anti-pattern): double checked locking: http://csharpindepth.com/Articles/General/Singleton.aspx
                //Double checked locking is considered an anti-pattern on the premise that out-of-order execution or compiler optimization may cause the instance to return un-initialized (even if the reference is not null!).  
                //The work around to this is to use Thread.MemoryBarrier in .NET (uncertain on architecture specific implications) or to use the keyword volatile - the point is to make sure the object is initialized before assigning it (and keep it synchronized).
                if (instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new RealSCSIWrapper();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a child VHD that records parent as its parent image. On failure it always
        /// throws, using the localized message formatted with the parent path.
        /// </summary>
        public void CreateDifferencing(string child, string parent)
        {
            var args = new RealimgTinyCreateDifferentialArgs { ParentImage = parent, VHDPath = child };
            var result = RealimgTinyAPI.CreateDifferentialVHD(args);
            if (result == (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Created differencing VHD {child} of parent {parent}");
                return;
            }

            var message = $"Failed to create differencing, error {result} ({RealimgTinyErrors.GetErrorString(result)}), child = {child}, parent = {parent}";

            // A result of 1 triggers a probe of the parent: mounting it read-only without a drive
            // letter tells whether the parent itself is usable.
            if (result == 1) //Fortunately the parent must be mounted if you're going to create a child diff, and we'll use that to make this method bullet proof (or at least when using RealSCSI :-( )
            {
                RealimgTinyMountedDisk parentMD;
                var mountResult = RealimgTinyAPI.Mount(new RealimgTinyMountArgs { VHDPath = parent, IsReadOnly = true, AssignDriveLetter = false}, out parentMD);
                if (mountResult == (int)Win32Errors.ERROR_SUCCESS)
                {
                    // The probe mount succeeded, so it is undone at once by disk id with force,
                    // and the original error is the one reported.
                    RealimgTinyAPI.Unmount(new RealimgTinyUnmountArgs { DiskId = parentMD.DiskId, Force = true});
                }
                else
                {
                    // The parent could not be mounted, so its mount error replaces the original
                    // code in both the exception and the log text.
                    result = mountResult;
                    message = $"Failed to create differencing, PARENT error {result} ({RealimgTinyErrors.GetErrorString(result)}), child = {child}, parent = {parent}";
                }
            }
            LogDebug(message);
            throw new RealSCSIException(String.Format(lsFailedToCreateDifference, parent), (uint)result);
        }

        public void CreateFixed(string vhd, ulong size)
        {
            // Fast creation is always requested here.
            var args = new RealimgTinyCreateFixedArgs { Size = size, VHDPath = vhd, IsFast = true };
            var result = RealimgTinyAPI.CreateFixedVHD(args);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to create fixed VHD '{vhd}' of size {size}, error {result} {RealimgTinyErrors.GetErrorString(result)}");
                // The exception carries only the localized text with the path; size and error
                // string go to the debug log.
                throw new RealSCSIException(String.Format(lsFailedToCreateFixed, vhd), (uint)result);
            }
            LogDebug($"Created fixed VHD '{vhd}', size {size}");
        }

        public void CreateDynamic(string vhd, ulong size)
        {
            var args = new RealimgTinyCreateDynamicArgs { Size = size, VHDPath = vhd };
            var result = RealimgTinyAPI.CreateDynamicVHD(args);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to create dynamic VHD '{vhd}' of size {size}, error {result} {RealimgTinyErrors.GetErrorString(result)}");
                throw new RealSCSIException(String.Format(lsFailedToCreateDynamic, vhd), (uint)result);
            }
            LogDebug($"Created dynamic VHD '{vhd}', size {size}");
        }

        public void Reconnect(string child, string parent)
        {
            var result = RealimgTinyAPI.Reconnect(child, parent);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to reconnect, error {result} ({RealimgTinyErrors.GetErrorString(result)}), child = {child}, parent = {parent}");
                // The localized reconnect message has no placeholder; the paths appear only in the
                // debug log line.
                throw new RealSCSIException(lsFailedToReconnect, (uint)result);
            }
            LogDebug($"Reconnected VHD {child} to parent {parent}");
        }

        public void Merge(string source, string dest)
        {
            // The destination path is not given to the native merge.
            var result = RealimgTinyAPI.Merge(source);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to merge, error {result} ({RealimgTinyErrors.GetErrorString(result)}), source = {source}, dest = {dest}");
                throw new RealSCSIException(lsFailedToMerge, (uint)result);
            }
            // Runs only after a successful merge; File.Move throws if dest already exists or
            // source is missing, after the merge has already happened.
            System.IO.File.Move(source, dest);
            LogDebug($"Merged VHD {source} into {dest}");
        }

        public string GetParent(string child)
        {
            var parent = string.Empty;
            // parent starts empty and is filled through the ref argument on success.
            var result = RealimgTinyAPI.GetParent(child, ref parent);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to get parent for {child}, error {result} ({RealimgTinyErrors.GetErrorString(result)})");
                throw new RealSCSIException(lsFailedToGetVdiskInfo, (uint)result);
            }
            LogDebug($"Found parent of VHD {child} as {parent}");
            return parent;
        }

        public uint GetDriverVersion()
        {
            return RealimgTinyAPI.GetDriverVersion();
        }

        public uint GetAvailableDriverVersion()
        {
            return RealimgTinyAPI.GetAvailableDriverVersion();
        }

        /// <summary>
        /// Splits the packed version into top byte, next byte and low 16 bits; for example
        /// 0x01020003 gives (0x01000000 &gt;&gt; 24) = 1, (0x00020000 &gt;&gt; 16) = 2 and 0x0003 =
        /// 3, so the text is "1.2.3".
        /// </summary>
        public static string FormatDriverVersion(uint driverVersion)
        {
            return string.Format("{0}.{1}.{2}",
                                 (driverVersion & 0xFF000000) >>
                                 24, // turn 0xnn00 0000 to 0x0000 00nn (make fit in a byte)
                                 (driverVersion & 0x00FF0000) >>
                                 16, // turn 0x00nn 0000 to 0x0000 00nn (make fit in a byte)
                                 driverVersion &
                                 0x0000FFFF
                                    ); // keep 0x0000 nnnn as is (make fit in word - 16-bit)
        }

        public void Mount(string vhd, bool readOnly, bool assignDriveLetter, out RealimgTinyMountedDisk mountedDisk)
        {
            var args = new RealimgTinyMountArgs { VHDPath = vhd, IsReadOnly = readOnly, AssignDriveLetter = assignDriveLetter };
            // mountedDisk is assigned by the out parameter even when the call fails, so callers
            // must rely on the exception, not on its contents.
            var result = RealimgTinyAPI.Mount(args, out mountedDisk);
            if (result == (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Mounted VHD {vhd} with {mountedDisk.PartitionCount} partitions");
            }
            else if (result == 143)
            {
                // Result 143 is raised as the dedicated SANPolicyOfflineException so MountVHD can
                // catch it and retry without a drive letter.
                LogDebug($"SAN Policy is OFFLINE when mounting VHD {vhd}");
                throw new SANPolicyOfflineException();
            }
            else
            {
                LogDebug($"Failed to mount VHD in {vhd}, error {result}({RealimgTinyErrors.GetErrorString(result)}), read only = {readOnly}");
                throw new RealSCSIException("Failed to Mount VHD", (uint)result);
            }

        }

        /// <summary>
        /// With force set, a forced native unmount is only the last of three attempts. First it
        /// tries a plain unmount. Then it waits ten seconds, takes the matching disk offline
        /// through DiskPart and tries a plain unmount again. Exceptions from both attempts are
        /// swallowed. If the mounted-disk list is null or holds no matching path, the second
        /// attempt is skipped and the forced unmount follows.
        /// </summary>
        public void Unmount(string vhd, bool force)
        {
            int result;
            if (force)
            {
                try
                {
                    LogDebug("Trying unmount nicely first even though caller requested we use force...");
                    // This recursive call has force false, so it goes straight to the native
                    // unmount by path and cannot loop back into this block.
                    Unmount(vhd, false);
                    return;
                }
                catch { }
                try
                {
                    LogDebug("Polite unmount failed, so we'll retry the polite unmount by offlining first... pausing 10 seconds first");
                    // The caller's thread blocks for the full ten seconds before the offline
                    // attempt.
                    System.Threading.Thread.Sleep(10 * 1000);
                    var disks = GetMountedDisks();
                    if(disks != null)
                    {
                        foreach(var md in disks)
                        {
                            if (WelmeVio.Traverser.Path.FromString(vhd) == WelmeVio.Traverser.Path.FromString(md.VHDFileName)) {   
                                // The disk is chosen by its Windows drive number from the
                                // mounted-disk record whose path matches vhd.
                                WelmeVio.HelperApplications.DiskPart.MakeDiskOnOrOffline(new DeviceInfo(md.WindowsDriveNumber), false, false);
                                Unmount(vhd, false);
                                return;
                            }
                        }
                    }
                }
                catch { }
                LogDebug("Polite unmount is really not working, so we'll retry the unmount with force this time... ");
            }

            // Unmounting here is by path, not by disk id; Force carries the caller's flag, so it
            // is true only after both polite attempts failed.
            var args = new RealimgTinyUnmountArgs { UnmountByPath = true, VHDPath = vhd, Force = force };
            result = RealimgTinyAPI.Unmount(args);

            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Result = {result} when unmounting {vhd}, by force = {force}");
                throw new RealSCSIException("Failed to unmount", (uint)result);
            }
            LogDebug($"Unmounted VHD {vhd}");
        }

        public bool IsValid(string vhd)
        {
            var result = false;
            // exitCode reports whether the query ran, and result holds the validity answer; only a
            // failed query throws.
            var exitCode = RealimgTinyAPI.IsValid(vhd, ref result);
            if (exitCode != (int)Win32Errors.ERROR_SUCCESS)
                throw new RealSCSIException("Failed to determine VHD validity", (uint)exitCode);
            return result;
        }

        public ulong GetVHDSize(string vhdPath)
        {
            RealimgTinyPartition[] partitions;
            var result = RealimgTinyAPI.GetPartitions(vhdPath, out partitions);
            if (result != (int)Win32Errors.ERROR_SUCCESS)
                throw new RealSCSIException("Failed to determine VHD size", (uint)result);

            // The loop returns on its first element, so only the first partition's size is used.
            foreach (var partition in partitions)
            {
                return (ulong)partition.PartitionSize;
            }
            // Reached when the partition array is empty; it is raised with code 1 since no native
            // code applies.
            throw new RealSCSIException("No partition found in the VHD when determining VHD size", 1);
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Callback function for logging.
        /// </summary>
        /// <param name="message"></param>
        private void LogMessageCallback(string message)
        {
            // Trace messages arriving after disposal are dropped instead of being logged.
            if (!_disposed)
            {
                LogDebug(message);
            }
        }
        #endregion

        #region Logging

        private void EnableLogging()
        {
            // You can supply the logging callback delegate but you don't have to as it has a default
            var result = RealimgTinyAPI.StartLogging(traceDelegate);
            // A logging start failure is only logged, so construction continues without driver
            // tracing.
            if (result != (int)Win32Errors.ERROR_SUCCESS)
            {
                LogDebug($"Failed to start RealSCSI driver logging - error: {RealimgTinyErrors.GetErrorString(result)}");
                return;
            }
            LogDebug("RealSCSI logging enabled.");
        }

        private void DisableLogging()
        {
            // Called only from Dispose(true); the finalizer path leaves driver logging running.
            RealimgTinyAPI.StopLoggingNow();
            LogDebug("RealSCSI logging disabled.");
        }

        /// <summary>
        /// CallerLineNumber fills lineNumber with the caller's line, which is passed to the log
        /// together with the "RealSCSI" category.
        /// </summary>
        private static void LogDebug(string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            LoggingHelper.LogDebug(null, message, "RealSCSI", lineNumber);
        }
        #endregion

        #region Installation

        private void InstallIfNeeded()
        {
            var driverVersion = RealimgTinyAPI.GetDriverVersion();
            var availableDriverVersion = RealimgTinyAPI.GetAvailableDriverVersion();
            // A zero installed version counts as not installed, so any available version above it
            // triggers a fresh install; equal or newer installed versions are left untouched.
            if (driverVersion < availableDriverVersion)
            {
                // need to install (or upgrade)
                if (driverVersion > 0) // we need to upgrade
                {
                    try
                    {
                        // A failed uninstall is ignored, and the install below is still attempted
                        // over the old driver.
                        UninstallDriver();
                    }
                    catch { }
                    LogDebug($"Upgrading RealSCSI driver version from 0x{driverVersion:X4} to 0x{availableDriverVersion:X4}");
                }
                else
                    LogDebug($"Installing RealSCSI driver version 0x{availableDriverVersion:X4}");

                // The install result is only logged; a failure does not stop construction of the
                // wrapper.
                var result = RealimgTinyAPI.InstallDriver();
                LogDebug($"RealSCSI driver installation returns: {result} ({RealimgTinyErrors.GetErrorString(result)})");
            }
        }
        #endregion

        #region Dispose Pattern

        /// <summary>
        /// Set once by Dispose and read by LogMessageCallback to drop late trace messages.
        /// </summary>
        protected bool _disposed;

        /// <summary>
        /// A second call does nothing because of the _disposed check. Only an explicit Dispose
        /// stops logging and detaches the static instance; a later Instance access then builds a
        /// new wrapper.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    DisableLogging();
                    // Clear shared instance, if it's this object.
                    if (ReferenceEquals(this, instance))
                    {
                        lock (_instanceLock)
                        {
                            instance = null;
                        }
                    }
                }
                _disposed = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization avoids a second Dispose(false) pass for an object already
            // disposed.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region ILogCategory

        /// <summary>
        /// Category for logging.
        /// </summary>
        public string Category
        {
            get { return "RealSCSI"; }
        }
        #endregion
    }

}
