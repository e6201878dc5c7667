/*
 * Mounts a disk image through the first usable entry of APIs and keeps the attached device's ID,
 * number and attributes as persisted settings so later calls can report or undo the mount. Mount
 * hands each supported API to MountVHD. When the image is mounted via a differencing disk,
 * MountVHD first creates that child, and for .avhd parents a hard link to the parent. It then
 * attaches the disk with automount forced on and requires a device number, an online disk, no
 * offline shadow protection and, unless allowed, at least one partition. Any failure detaches the
 * disk and deletes temporary files. Unmount detaches through the same API list and clears the
 * stored device state, while the remaining members pass create, merge, reconnect and parent
 * lookups to the API chosen for a path.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.ComponentModel;
using System.Threading;
using WelmeVio.Logging;
using System.Management;
using System.Collections.Generic;
using MountToolLib.Providers.Mountable.VHDMountable.MSAPI;
using WelmeVio.IO;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.HelperApplications;
using WelmeVio.SupportedApplications;
using MountToolLib.Providers.Mountable;
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;
using WelmeVio.Functional;
using Path = WelmeVio.Traverser.Path;

namespace MountToolLib.Providers.Mountable.VHDMountable
{
    /// <summary>
    /// Mounts and provides information on Microsoft VHDs.
    /// </summary>
    [Serializable()]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.StandardSection)]
    public class MSAPIMountable : APIMountable, IVHDMountableCreator
    {
        #region private variables

        /// <summary>
        /// Device ID of the attached disk: Mount sets it and Unmount clears it to null. It doubles
        /// as the exposed path and as DoesStatusReflectReality's evidence of a mount.
        /// </summary>
        [WelmeVio.Settings.Setting()]
        private
            string driveDeviceID;

        /// <summary>
        /// -1 means no device is attached; Mount stores the device's number and Unmount resets it.
        /// DeviceNumber casts with an unchecked uint conversion, so while unset it reads as
        /// 4294967295.
        /// </summary>
        [WelmeVio.Settings.Setting()]
        private int deviceNumber = -1;

        /// <summary>
        /// When true, Unmount skips DeleteTemporaryFiles, so the differencing disk created by
        /// MountVHD is left in place.
        /// </summary>
        [WelmeVio.Settings.Setting()]
        private bool keepDifferencing;

        /// <summary>
        /// Not persisted, so after deserialization it holds its default until the next successful
        /// Mount.
        /// </summary>
        [WelmeVio.Settings.NonSetting()]
        private Volume.DISK_ATTRIBUTE deviceAttributes;

        #endregion

        public string DriveDeviceID
        {
            get
            {
                return driveDeviceID;
            }
        }

        public uint DeviceNumber
        {
            get
            {
                return (uint)deviceNumber;
            }
        }

        public Volume.DISK_ATTRIBUTE DeviceAttributes
        {
            get
            {
                return deviceAttributes;
            }
        }

        /// <summary>
        /// Queried live on each read using the stored device ID rather than cached.
        /// </summary>
        public uint VHDPartitions
        {
            get
            {
                return Volume.GetNumberOfPartitions(DriveDeviceID, false);
            }
        }

        public bool IsMergeSupported
        {
            get { return true; }
        }

        public bool IsAssignRequired
        {
            get { return true; }
        }

        [WelmeVio.Settings.ObsoleteSetting()]
        private MountableVolume[] mountableVolumes = new MountableVolume[0];

        /// <summary>
        /// Only this constructor runs Initialize(false). The deserialization constructor below
        /// leaves workingDirectory to what the base class restores.
        /// </summary>
        public MSAPIMountable()
        {
            Initialize(false);
        }

        public MSAPIMountable(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected IVHDAPI GetAPI(string vhd)
        {
            return GetAPI(vhd, null);
        }

        /// <summary>
        /// Returns the first entry of APIs that is available, supports the path and passes the
        /// optional extra test, and throws NotSupportedException otherwise. Because APIs is rebuilt
        /// on each read, every call constructs fresh API objects.
        /// </summary>
        protected IVHDAPI GetAPI(string vhd, Predicate<IVHDAPI> additionalCondition)
        {
            var api = APIs.Find(
                candidate => candidate.IsVhdApiAvailable
                && candidate.SupportsVHD(vhd)
                && (additionalCondition == null || additionalCondition(candidate))
            );
            if (api == null) {
                throw new NotSupportedException(string.Format("No vhd api available for: {0}", vhd));
            }
            return api;
        }

        protected override void Initialize(bool deserializing)
        {
            if (!deserializing)
            {
                this.workingDirectory = MountableUtils.GetWorkingDirectory();
            }
        }

        /// <summary>
        /// Returns the attached device only after every check passes. Both finally blocks read
        /// success, set just before the return, to decide whether to detach the disk and delete
        /// temporary files.
        /// </summary>
        protected IDriveSpecifier MountVHD(IVHDAPI api, bool readOnly, bool allowNoPartitions)
        {
            bool success = false;
            try
            {
                if (MountViaDifferencingVhd)
                {
                    string derivedOfVhd = vhd;
                    // New APIs do not support creating differencing vhds from ".avhd" files, so create a hard link first
                    // But .avhdx works
                    var diffExt = System.IO.Path.GetExtension(vhd).Replace(".a", ".");

                    // diffExt drops the 'a' of Hyper-V extensions, e.g. ".avhdx" becomes ".vhdx"
                    // and ".avhd" becomes ".vhd", while ".vhd" is unchanged. A differencingVhd
                    // value that is already set is reused rather than replaced.
                    if (string.IsNullOrWhiteSpace(differencingVhd))
                        differencingVhd = GetTempDifferencingMountPath(diffExt);

                    var avhdOriginal = WelmeVio.Traverser.Path.FromString(derivedOfVhd);
                    // The Maybe holds at most one path, only for .avhd parents when the API cannot
                    // difference from them. The created link, possibly renamed by CreateHardLink,
                    // becomes the parent of the differencing disk and is recorded in
                    // hardLinkToAvhd before OnDataChanged is raised.
                    foreach (var hardLink in MaybeGetHardLinkPathForAVHD(api, avhdOriginal)) {
                        var createdLink = CreateHardLink(avhdOriginal, hardLink);
                        hardLinkToAvhd = createdLink.LogicalPath;
                        base.OnDataChanged();
                        derivedOfVhd = createdLink.LogicalPath;
                    }

                    // Due to a bug in some of the MS APIs, the difference file may be save in place
                    // MS APIs may use an un-surfaced API to do this, which may refuse to cope with a differencing
                    // file name that differs by case only from the original file
                    try
                    {
                        // An existing differencing file is reused as is. If creation throws, one
                        // retry is made with a fresh temp path; a second failure propagates, and
                        // the outer finally deletes temporary files.
                        if (!File.Exists(differencingVhd))
                            api.APICreateDifferencingVHD(differencingVhd, derivedOfVhd);
                    }
                    catch
                    {
                        differencingVhd = GetTempDifferencingMountPath(diffExt);
                        api.APICreateDifferencingVHD(differencingVhd, derivedOfVhd);
                    }

                    base.OnDataChanged();
                }

                // The current automount state is saved before automount is forced on. The inner
                // finally switches it off again only if it was off before, so a system that
                // already had it on is left unchanged.
                bool autoMount = Volume.GetAutoMount();
                DiskPart.SetAutoMount(true);
                try
                {
                    // MountedVhd is what gets attached, not necessarily vhd, since the
                    // differencing path is set up above when MountViaDifferencingVhd is on.
                    IDriveSpecifier device =
                        api.APIMountVHD(this.MountedVhd, readOnly);

                    // A device number is required because the onlining, shadow protection and
                    // partition checks below all address the disk by it.
                    if (!DeviceInfoHelper.HasDeviceNumber(device))
                        throw new InvalidOperationException(
                            string.Format("DeviceNumber is not specified for {0}, {1}", MountedVhd, device.DriveDeviceID)
                            );

                    DiskPart.EnsureOnlineAndRemoveMountPoints(device);
                    bool diskOnline, diskLeftOnline;
                    // Only the online flag is acted on; an offline disk fails the mount as
                    // UnsupportedFormatException.
                    Volume.ParseDiskAttributes(device.DeviceAttributes, out diskOnline, out diskLeftOnline);
                    if (!diskOnline)
                        throw new UnsupportedFormatException(
                            new ApplicationException("Disk could not be onlined"));

                    // Failures here are logged as critical only on server editions; on other
                    // editions they are ignored and the mount goes on.
                    try
                    {
                        foreach (var dv in DiskVolume.DiskVolumes(device.DeviceNumber))
                            RemoveShadowProtection(dv.VolumeID);
                    }
                    catch (Exception MayNotBeServer)
                    {
                        if (WindowsInfo.Instance.IsServer)
                            LogError(WelmeVio.Logging.ErrorLevel.Critical, "M01", "Failed to remove shadow protection", MayNotBeServer, "");
                    }

                    if (!allowNoPartitions)
                    {
                        if (!DiskVolume.DoesDiskHavePartitions(device.DeviceNumber))
                            throw new UnsupportedFormatException();
                    }

                    success = true;
                    return device;
                }
                finally
                {
                    // Sometimes disk attaches but then fails certain tests, so unmount it.
                    if (!success)
                    {
                        try
                        {
                            // Forced detach of a disk that attached but failed a check; its errors
                            // are swallowed so the original exception is the one that propagates.
                            api.APIUnmountVHD(this.MountedVhd, true);
                        }
                        catch
                        {
                        }
                    }
                    if (!autoMount)
                        DiskPart.SetAutoMount(false);
                }
            }
            finally
            {
                // Also covers failures before the attach, such as a failed differencing disk
                // creation, so temporary files are removed on every failed mount.
                if (!success)
                    DeleteTemporaryFiles();
            }
        }

        /// <summary>
        /// Acts only when the volume is at snapshot protection level and offline for protection. It
        /// switches the volume to original-volume level, then polls until it reports that level and
        /// online, throwing UnsupportedFormatException if the switch throws or the poll times out.
        /// </summary>
        protected void RemoveShadowProtection(string volumeID)
        {
            using (var SM = VssFactory.SnapshotMgmt.Create())
            {
                IVssSnapshotMgmt3 SM3 = SM as IVssSnapshotMgmt3;

                IVssVolumeProtectionInfo protectLevel = SM3.GetVolumeProtectLevel(volumeID);
                if (protectLevel.ProtectionLevel == VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_SNAPSHOT
                    && protectLevel.VolumeIsOfflineForProtection)
                {
                    LogDebug("Volume offline due to SPM", string.Format("Volume {0} is offline because of SPM; fixing now", volumeID));
                    try
                    {
                        SM3.SetVolumeProtectLevel(volumeID, VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME /* i.e. OFF */);
                    }
                    catch (Exception E)
                    {
                        LogError(WelmeVio.Logging.ErrorLevel.Critical, "RSP01", "Failed to set SPM mode", E, string.Format("Failed to set SPM mode for Volume {0}", volumeID));
                        throw new UnsupportedFormatException(new ApplicationException(string.Format("Could not bring volume {0} online by disabling Shadow Protect Mode", volumeID)));
                    }
                    // Polls about once a second, so roughly 30 reads are made before the timeout
                    // error is logged and thrown.
                    DateTime timeout = DateTime.Now.AddSeconds(30);
                    do
                    {
                        protectLevel = SM3.GetVolumeProtectLevel(volumeID);
                        if (protectLevel.ProtectionLevel == VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME
                            && !protectLevel.VolumeIsOfflineForProtection)
                        {
                            LogDebug("Turned off SPM", string.Format("SPM is now off for volume {0} - volume is online", volumeID));
                            return;
                        }
                        Thread.Sleep(1000);
                    } while (DateTime.Now < timeout);
                    LogError(WelmeVio.Logging.ErrorLevel.Critical, "RSP02", "Failed to set SPM mode", string.Format("Timed out waiting for SPM to update for volume {0}", volumeID));
                    throw new UnsupportedFormatException(new ApplicationException(string.Format("Timed out waiting for volume {0} to come online after disabling Shadow Protect Mode", volumeID)));
                }
            }
        }

        /// <summary>
        /// Each returned volume is given this mountable's working directory before being handed
        /// out.
        /// </summary>
        public IMountablePartition[] GetMountableVolumes()
        {
            var volumes = GetMountableVolumes((IMountable)this);

            volumes.ForAll(mv => mv.WorkingDirectory = WorkingDirectory);

            return volumes;
        }

        public void Merge(string source, string destination)
        {
            var api = GetAPI(source);
            api.APIMergeVHD(source, destination);
        }

        /// <summary>
        /// The reuse flag passed to APIReconnectVHD is always true; the API is chosen by the
        /// parent's path, not the child's.
        /// </summary>
        public void Reconnect(string childPath, string parentPath)
        {
            var reuseParentFileFlag = true;
            var api = GetAPI(parentPath);
            api.APIReconnectVHD(childPath, parentPath, reuseParentFileFlag);
        }

        public string GetParent(string childPath)
        {
            var api = GetAPI(childPath);
            var parentPath = api.APIGetParentVHD(childPath);
            return parentPath;
        }

        /// <summary>
        /// For a parent ending in ".avhd" or ".avhdx" (case-sensitive), any API whose runtime type
        /// name is "MSAPI" is excluded. For example, with "snap.avhdx" as parent and MSAPI as the
        /// only available entry, GetAPI throws NotSupportedException.
        /// </summary>
        public override void CreateDifferencing(string childVhd, string parentVhd)
        {
            var isAvhdOrAvhdx = parentVhd.EndsWith(".avhd") || parentVhd.EndsWith(".avhdx");

            // vhd (parent) can be avhd(x)
            var api = GetAPI(parentVhd, candidate => !isAvhdOrAvhdx || candidate.GetType().Name != "MSAPI");

            api.APICreateDifferencingVHD(childVhd, parentVhd);
        }

        /// <summary>
        /// Example: "d:\vm\x.avhd" with an API lacking SupportsDifferencingToAVHD gives
        /// "d:\vm\x.avhd.hardlink.vhd"; other names, or such an API, give Nothing. The suffix check
        /// is case-sensitive.
        /// </summary>
        Maybe<Path> MaybeGetHardLinkPathForAVHD(IVHDAPI api, Path avhd)
        {
            // New APIs do not support creating differencing vhds from ".avhd" files, so create a hard link first
            // But .avhdx and .vhdx (WS2012 format version) works       
            if (avhd.FileName.Name.EndsWith(".avhd") && !api.SupportsDifferencingToAVHD)
                return (Maybe<Path>)Path.FromString(avhd.LogicalPath + ".hardlink.vhd");
            else
                return Maybe<Path>.Nothing;
        }

        /// <summary>
        /// Returns false when nothing exists at link and true when both paths are equal. Otherwise
        /// both files must have more than one link and share volume serial number and file index,
        /// i.e. be the same file on disk.
        /// </summary>
        bool MatchingHardLinkExists(Path existing, Path link)
        {
            // Check for existance
            if (!new FilesystemTraverser(link).FileExists()) return false;

            // Check we are not comparing the same file
            if (existing == link) return true;

            // Check hardlink status
            // Hopefully ExtendedFileInfo does normalization for us so this path should perform the check on a fully qualified path
            var existingInfo = ExtendedFileInfo.FromPath(existing);
            var linkInfo = ExtendedFileInfo.FromPath(link);

            return linkInfo.NumberOfLinks > 1
                && existingInfo.NumberOfLinks > 1
                && existingInfo.VolumeSerialNumber == linkInfo.VolumeSerialNumber
                && existingInfo.FileIndex == linkInfo.FileIndex;
        }

        /// <summary>
        /// Loops until link is either an existing hard link to existing, which is returned, or a
        /// free name. A name taken by another file gets "a" inserted before its extension, e.g.
        /// "x.avhd.hardlink.vhd" becomes "x.avhd.hardlinka.vhd", then "x.avhd.hardlinkaa.vhd".
        /// </summary>
        Path CreateHardLink(Path existing, Path link)
        {
            for (; ; )
            {
                if (MatchingHardLinkExists(existing, link))
                {
                    EventLog.AlternateLog("MSAPIMountable.CreateHardLink", String.Format("Hard link already exists from {0} to {1}", existing.LogicalPath, link.LogicalPath));
                    return link;
                }
                if (new FilesystemTraverser(link).FileExists())
                {
                    var adjustedName = System.IO.Path.GetFileNameWithoutExtension(link.FileName.Name) + "a" + System.IO.Path.GetExtension(link.FileName.Name);
                    link = link.Parent / ((Path.Component)adjustedName);
                }
                else
                {
                    break;
                }
            }

            Options options = new Options();
            LocalFileReplicator replicator = new LocalFileReplicator(options);
            int errorCode = 0;
            // The replicator reports failure through this event; errorCode stays 0 if it never
            // fires, and success is judged by the re-check below, not by the code.
            replicator.CreateHardLinkError += (source, destination, code) => { errorCode = code; };
            replicator.CreateHardLink(existing, link);
            if (!MatchingHardLinkExists(existing, link))
                throw new MSAPIException("Failed to create hard link", (uint)errorCode, new System.ComponentModel.Win32Exception(errorCode).Message);

            EventLog.AlternateLog("MSAPIMountable.CreateHardLink", String.Format("Hard link created for {0} at {1}", existing.LogicalPath, link.LogicalPath));

            return link;
        }

        public bool IsApiAvailable
        {
            get
            {
                return APIs.Exists(api => api.IsVhdApiAvailable);
            }
        }

        /// <summary>
        /// Whether the Windows virtual disk API (Windows 7 on) may be used; it may unless the
        /// mount tool's configuration value AllowWin7 turns it off.
        /// </summary>
        public static bool AllowWin7
        {
            get { return MountableUtils.CheckRegistryForAllowedAPI("AllowWin7"); }
        }

        /// <summary>
        /// Whether Hyper-V's image management service may be used (value AllowMSAPIHyperV).
        /// </summary>
        public static bool AllowMSAPIHyperV
        {
            get { return MountableUtils.CheckRegistryForAllowedAPI("AllowMSAPIHyperV"); }
        }

        /// <summary>
        /// Whether the API in use is the virtual disk API rather than Hyper-V's.
        /// </summary>
        public bool IsWin7API
        {
            // True when the chosen entry is VirtualDiskAPI or a subclass such as
            // VirtualDiskAPIwithDiskPart.
            get { return APIs.Exists(api => api is VirtualDiskAPI); }
        }
        public bool KeepDifferencing
        {
            get
            {
                return this.keepDifferencing;
            }
            set
            {
                this.keepDifferencing = value;
            }
        }

        public override ulong GetVHDSize(string vhdPath)
        {
            return GetAPI(vhdPath).APIGetVHDSize(vhdPath);
        }

        /// <summary>
        /// When unmounted, a lingering device ID or any supporting API that still reports the disk
        /// attached means the status is wrong. When mounted, both a device ID and such an API are
        /// required. Any exception counts as a mismatch.
        /// </summary>
        public override bool DoesStatusReflectReality()
        {
            try
            {
                // If not mounted, neither the collection nor the individual mountpoint collections should exist
                if (!IsMounted)
                {
                    // Even if the mount point is unmounted they may not be acknowledged as so yet so check it says it is
                    if (!string.IsNullOrEmpty(DriveDeviceID))
                        return false;

                    if (APIs.Exists(api => api.SupportsVHD(this.SourcePath, this.mountedReadOnly)
                                    && api.APIIsMounted(MountedVhd, true)))
                        return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(DriveDeviceID))
                        return false;

                    if (!APIs.Exists(api => api.SupportsVHD(this.SourcePath, this.mountedReadOnly)
                                    && api.APIIsMounted(MountedVhd, true)))
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        string IMountable.ExposedPath
        {
            get
            {
                return this.driveDeviceID;
            }
            set
            {
                throw new NotSupportedException("Can't set the exposed path of an MSAPIMountable");
            }
        }

        /// <summary>
        /// Reuses the allowNoPartitions value recorded by the last Mount call.
        /// </summary>
        protected override void MountVHD(bool readOnly)
        {
            Mount(readOnly, this.mountedAllowingNoPartitions);
        }

        /// <summary>
        /// The file must exist before any API is tried. readOnly and allowNoPartitions are stored
        /// first so the cleanup Unmount and later MountVHD calls see the same flags.
        /// </summary>
        public override void Mount(bool readOnly, bool allowNoPartitions)
        {
            if (!WelmeVio.Traverser.FilesystemTraverser.FileExists(WelmeVio.Traverser.Path.FromString(vhd)))
                throw new InvalidVHDException(string.Format("Cannot mount vhd that doesn't exist: {0}", vhd), new FileNotFoundException("Cannot mount vhd that doesn't exist",vhd));

            this.mountedReadOnly = readOnly;
            this.mountedAllowingNoPartitions = allowNoPartitions;

            Exception lastException = null, mountException;

            foreach (IVHDAPI api in APIs)
            {
                if (api.IsVhdApiAvailable && api.SupportsVHD(this.SourcePath, readOnly))
                {
                    try
                    {
                        IDriveSpecifier device =
                            MountVHD(api, readOnly, allowNoPartitions);

                        if (!DeviceInfoHelper.HasDeviceNumber(device))
                            throw new InvalidOperationException(
                                string.Format("DeviceNumber is not specified for {0}, {1}", SourcePath, device.DriveDeviceID)
                                );

                        // Device details are stored only after MountVHD passed all its checks, and
                        // OnDataChanged is then raised with isMounted set.
                        this.driveDeviceID = device.DriveDeviceID;
                        this.deviceNumber = (int)device.DeviceNumber;
                        this.deviceAttributes = device.DeviceAttributes;

                        this.isMounted = true;
                        this.OnDataChanged();
                        return;
                    }
                    catch (Exception ex)
                    {
                        EventLog.AlternateLog("MSAPIMountable.Mount", String.Format("Failed to mount with this api, will unmount now: {0}", ex.ToString()));
                        this.isMounted = false;
                        try
                        {
                            // Unmount also resets the stored device fields and, unless
                            // KeepDifferencing is set, deletes temporary files; its errors are
                            // ignored so the next API can be tried.
                            Unmount(true);
                        }
                        catch { }

                        lastException = ex;
                    }
                }
            }


            // lastException is null only when no API was both available and supporting, which
            // yields NotSupportedException instead of MSAPIException.
            if (lastException != null)
            {
                mountException = new MSAPIException(string.Format("Problem mounting {0}: {1}", this.MountedVhd, lastException.Message), lastException);
            }
            else
            {
                mountException = new NotSupportedException(string.Format("No supported API to mount {0}", this.MountedVhd));
            }

            EventLog.AlternateLog("MSAPIMountable.Mount", mountException.ToString());
            throw mountException;
        }

        /// <summary>
        /// Detach is skipped entirely when MountedVhd is empty, but the stored state is still
        /// cleared. Otherwise the first supporting API that reports the disk attached, detaches it
        /// and then reports it detached ends the loop.
        /// </summary>
        public override void Unmount(bool force)
        {
            EventLog.AlternateLog("MSAPIMountable.Unmount", string.Format("Going to unmount: {0}, {1}", vhd, differencingVhd));

            if (!string.IsNullOrEmpty(this.MountedVhd))
            {
                Exception lastException = null;
                bool unmounted = false, attempted = false;

                foreach (IVHDAPI api in APIs)
                {
                    try
                    {
                        // An API whose availability or support check throws is skipped rather than
                        // failing the unmount.
                        if (!api.IsVhdApiAvailable || !api.SupportsVHD(this.SourcePath, this.mountedReadOnly))
                            continue;
                    }
                    catch
                    {
                        continue;
                    }

                    try
                    {
                        if (api.APIIsMounted(MountedVhd, false))
                        {
                            attempted = true;
                            api.APIUnmountVHD(MountedVhd, force);
                            if (!api.APIIsMounted(MountedVhd, false))
                            {
                                unmounted = true;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                    }
                }

                if (!unmounted)
                {
                    Exception unmountException;

                    // attempted stays false when no supporting API reports the disk attached, so
                    // such a disk also ends here, as NotSupportedException.
                    if (attempted)
                    {
                        unmountException = new MSAPIException(string.Format("Problem unmounting {0}: {1}", this.MountedVhd, lastException != null ? lastException.Message : null), lastException);
                    }
                    else
                    {
                        unmountException = new NotSupportedException(string.Format("No supported API to unmount {0}", this.MountedVhd));
                    }
                    EventLog.AlternateLog("MSAPIMountable.Unmount", unmountException.ToString());
                    throw unmountException;
                }
            }

            // Reached only after a confirmed detach or with no MountedVhd; when an exception is
            // thrown above, the device fields and isMounted keep their values.
            if (!this.KeepDifferencing)
            {
                DeleteTemporaryFiles();
            }
                        
            this.deviceNumber = -1;
            this.driveDeviceID = null;
            this.deviceAttributes = 0;
            this.isMounted = false;           
            this.OnDataChanged();
        }

        /// <summary>
        /// Built anew on each read. It holds VirtualDiskAPIwithDiskPart if available, otherwise
        /// MSAPI if available, otherwise nothing. With at most one entry, the loops in Mount and
        /// Unmount run at most once.
        /// </summary>
        protected List<IVHDAPI> APIs
        {
            get
            {
                var result = new List<IVHDAPI>();

                IVHDAPI api = new VirtualDiskAPIwithDiskPart();
                if (api.IsVhdApiAvailable)
                    result.Add(api);
                else
                {
                    api = new MSAPI.MSAPI();
                    if (api.IsVhdApiAvailable)
                        result.Add(api);
                }

                return result;
            }
        }

        public void CreateFixedVHD(string filePath, ulong vhdSize)
        {
            var api = GetAPI(filePath);
            api.APICreateFixedVHD(filePath, vhdSize);
        }

        public void CreateDynamicVHD(string filePath, ulong vhdSize)
        {
            var api = GetAPI(filePath);
            api.APICreateDynamicVHD(filePath, vhdSize);
        }

        /// <summary>
        /// Attaches the new disk, makes one NTFS partition on it with DiskPart and detaches it.
        /// </summary>
        public void CreateSinglePartition(string vhdFilePath)
        {
            // The disk is attached read-write and addressed by its device number in both scripts;
            // the finally force-detaches it even if a script fails.
            uint deviceNumber = MountSpecificVHD(vhdFilePath, false);
            try
            {
                // Timeout in seconds for each DiskPart script, 300 unless configured.
                var timeout = WelmeVio.Config.ConfigHelper.GetPropertyAsInt("", "VHDPartitionFormatTimeoutSeconds", 300);
                DiskPart.DiskPartExecute(string.Format(Properties.Resources.CreateSinglePartitionWithinMountedVHDDiskPartScript, deviceNumber), timeout);
                DiskPart.DiskPartExecute(string.Format(Properties.Resources.FormatSinglePartitionWithinMountedVHDDisk, deviceNumber), timeout);
            }
            finally
            {
                UnmountSpecificVHD(vhdFilePath, true);
            }
        }

        /// <summary>
        /// Attaches directly through the API, without MountVHD's checks and without recording any
        /// device state on this object.
        /// </summary>
        public uint MountSpecificVHD(string vhdFilePath, bool ro)
        {
            var api = GetAPI(vhdFilePath);
            var device = api.APIMountVHD(vhdFilePath, ro);
            return device.DeviceNumber;
        }

        public void UnmountSpecificVHD(string vhdFilePath, bool force)
        {
            var api = GetAPI(vhdFilePath);
            api.APIUnmountVHD(vhdFilePath, force);
        }

        /// <summary>
        /// Source paths must match ignoring case. If both mount via a differencing disk, their
        /// MountedVhd paths must also match ignoring case; otherwise they match only when neither
        /// uses a differencing disk.
        /// </summary>
        public bool IsSameMountableParameters(IMountable other)
        {
            if (other == null)
                return false;

            var mountable = other as APIMountable;

            if (mountable == null)
                return false;

           if(String.Compare(this.SourcePath, mountable.SourcePath, true) != 0)
            	return false;
            //compare vhd/vhdx paths if necessary
            if(this.MountViaDifferencingVhd && mountable.MountViaDifferencingVhd) {
            	return String.Compare(this.MountedVhd, mountable.MountedVhd, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            
            // compare MountViaDifferencingVhd otherwise
            
            return this.MountViaDifferencingVhd == mountable.MountViaDifferencingVhd;
         }       
    }
}
