/*
 * Wraps another backup destination so that, when enabled, backups go into a Ralledex file system
 * kept in a folder on the wrapped destination and reached through a virtual disk mounted at a free
 * drive letter. When disabled, the UI names, destination path, password and actions come from the
 * wrapped destination instead. The size, compression, encryption, fingerprinting and password
 * settings become attributes for creating or attaching the file system, and keys in the Ralledex
 * config section can override them. EnsureFSExists creates or attaches the file system and its
 * virtual disk, Mount adds the drive-letter mount point, and Unmount undoes both. The nested
 * CActions drives these steps from the backup workflow: destination checks, mounting after the
 * inner destination, unmounting before it, and media usage reports for the host drive and the
 * container.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using WelmeVio.BA.Core;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Config;
using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.HelperApplications;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Ralledex;
using WelmeVio.Ralledex.Api;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.WMI;
using WelmeVio.Windows.Forms.Components;
using Path = WelmeVio.Traverser.Path;
using BackupReporting = WelmeVio.BA.BackupReporting;
using BackupSchemes = WelmeVio.BA.BackupSchemes;

namespace WelmeVio.RalledexDestination {
    using Encryption = WelmeVio.Ralledex.Api.Encryption;
    [ClassSetting(ClassSectionType.Storage)]
    [Serializable]
    public class RalledexDestination : DecoratedDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues, IBackupDestinationForImaging
    {
         [LocalizedSetting]         private static string lsRalledexMediaUsageSectionTitle = "Backup Data Details";
         [LocalizedSetting]         private static string lsUsageStatsThisBackupTitle = "Backups Data";
         [LocalizedSetting]         private static string lsBackupDataDetailsHeading = "Backup sizes before Compression and/or Deduplication";
         /// <summary>
         /// The format expects two positional items: the total size before reduction and the
         /// physical size on the media. GetRalledexMediaUsage fills them in.
         /// </summary>
         [LocalizedSetting,LocalizedSettingVerification(LocalizedSettingVerificationType.NamedFormatItemsCountEqualTo, new string[] { })]
         private static string lsBackupDataDetailsTotal = "Total size: {0}, reduced to {1} on the destination media.\nThis job's backups on the destination:";
         [LocalizedSetting]         private static string lsDataContainerIsInaccessible = "Cannot access backup destination.";
        /// <summary>
        /// Filled in by the static constructor from config. It holds a {0} placeholder that
        /// Initialize replaces with a fresh hex UID to form the default RelativePath of a new
        /// destination.
        /// </summary>
        [NonSetting]
        public static readonly string RalledexRepositoryRelativePathTemplate;


        /// <summary>
        /// Name of the subfolder under FileSystemPath that holds the file system itself.
        /// FileSystemWorkingPath appends it, and the default "Data" can be overridden in config.
        /// </summary>
        [NonSetting]
        public static readonly string RalledexFileSystemFolder;

        /// <summary>
        /// EnsureFSExists looks for a file with this name inside FileSystemWorkingPath. If the file
        /// is there, the existing file system is attached. If it is missing, a new file system is
        /// created, but only in an empty folder.
        /// </summary>
        [NonSetting]
        public static readonly string RalledexMarkerFilename = "RALLEDEX_HIDDEN_FILES";

        [NonSetting]
        public static readonly string RalledexJobIdFilename = "BackupJob.id";

        /// <summary>
        /// Virtual disk images with this name that belong to the current file system are treated as
        /// this destination's disk (see GetVdImages). The same name is also the ConcurrencyPath.
        /// </summary>
        [NonSetting]
        public static readonly string RalledexVirtualDiskImageName = "PrineRexDestination";

        internal static readonly string DefaultVolumeName = "BackupContainer";

        [LocalizedSetting]
        private static string lsName = "Data container volume";

        [LocalizedSetting]
        private static string lsDescriptionLong = "Data container volume";

        [LocalizedSetting]
        private static string lsDescriptionShort = "Data container volume";

        /// <summary>
        /// LocalizedSettings.Load runs first so the ls* strings are loaded before any instance is
        /// built. The two paths fall back to the defaults given here when the Ralledex config
        /// section lacks them.
        /// </summary>
        static RalledexDestination() {
            LocalizedSettings.Load(typeof(RalledexDestination));
            // With the default template and a product name "P", a UID "ab12" gives the relative
            // path "P Backups\BackupJob-ab12".
            RalledexRepositoryRelativePathTemplate = ConfigHelper.GetProperty("Ralledex", "RalledexRepositoryRelativePathTemplate", Software.Software.Instance.ProductName + " Backups\\BackupJob-{0}");
            RalledexFileSystemFolder = ConfigHelper.GetProperty("Ralledex", "RalledexFileSystemFolder", "Data");
        }

        /// <summary>
        /// A cast of wrappedDestination stored by Initialize. It is not serialized, so
        /// OnDeserialization rebuilds it through Initialize(true).
        /// </summary>
        [NonSerialized]
        internal IBackupDestinationWithDestinationPath _wrappedDestinationWithDestinationPath;

        [Setting]
        private string _relativePath = "";

        private string _loggingCategory = "DataContainer";

        [Setting]
        private bool useAllAvailableSpaceActive;

        [Setting]
        private bool _enabled;

        [Setting]
        private ulong _virtualSize;

        /// <summary>
        /// When the Ralledex config section has FingerprintingMode, Compression or Encryption keys,
        /// GetFSAttributes uses them instead of these three settings.
        /// </summary>
        [Setting]
        private FingerprintingMode _fingerprintingMode;

        [Setting]
        private Compression _compression;

        [Setting]
        private Encryption _encryption;

        /// <summary>
        /// When the destination is disabled, this stored value is not returned; the Password getter
        /// returns the inner destination's password instead.
        /// </summary>
        [EncryptedSetting]
        private string _password;

        /// <summary>
        /// Initialize(false) checks that the inner destination supports the Ralledex capability and
        /// fills in defaults. It throws ApplicationException when that capability is missing.
        /// </summary>
        public RalledexDestination(BackupDestination wrappedDestination) : base(wrappedDestination) {
            Initialize(false);
        }

        /// <summary>
        /// Serialization constructor. The non-serialized fields are set up later, when
        /// OnDeserialization calls Initialize(true).
        /// </summary>
        public RalledexDestination(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// this(inner) runs Initialize(false) first, which gives the copy a new UID path and
        /// default settings. The assignments below then replace them with the original's values.
        /// Enabled is copied last, so actions are re-chosen only when the original's state differs
        /// from the default just set.
        /// </summary>
        private RalledexDestination(RalledexDestination other, BackupDestination inner) : this(inner) {
            RelativePath = other.RelativePath;
            VirtualSize = other.VirtualSize;
            Compression = other.Compression;
            Encryption = other.Encryption;
            // If the original is disabled, its Password getter returns the inner destination's
            // password, so that value is what the copy stores.
            Password = other.Password;
            FingerprintingMode = other.FingerprintingMode;
            Enabled = other.Enabled;
        }

        public bool Enabled
        {
            get {
                return _enabled;
            }
            // SetEnabled runs only on a real change, so setting the same value neither swaps
            // actions nor raises PropertyChanged.
            set {
                if (_enabled != value) {
                    SetEnabled(value);
                }
            }
        }

        public string RelativePath
        {
            get {
                return _relativePath;
            }
            set {
                _relativePath = value;
            }
        }

        public ulong VirtualSize
        {
            get {
                return _virtualSize;
            }
            // Clamped first from below, then from above, so the maximum wins when the two limits
            // cross. For example, with free space giving a 300 GB maximum, a request for 500 GB is
            // stored as 300 GB in bytes.
            set {
                _virtualSize = Math.Max(value, RalledexLimits.MinVirtualDiskImageSizeBytes);
                // GetMaxVirtualSize reads free disk space and config on every assignment.
                _virtualSize = Math.Min(_virtualSize, GetMaxVirtualSize());
            }
        }

        public FingerprintingMode FingerprintingMode
        {
            get {
                return _fingerprintingMode;
            }
            set {
                _fingerprintingMode = value;
            }
        }

        public Compression Compression
        {
            get {
                return _compression;
            }
            set {
                _compression = value;
            }
        }

        public Encryption Encryption
        {
            get {
                return _encryption;
            }
            set {
                _encryption = value;
            }
        }

        /// <summary>
        /// Disabled: the inner destination's password if it implements
        /// IBackupDestinationWithPassword, otherwise an empty string.
        /// </summary>
        public string Password
        {
            get {
                if (Enabled) {
                    return _password;
                }
                else {
                    var passwordDestination = InnerDestination as IBackupDestinationWithPassword;
                    
                    if (passwordDestination != null) {
                        return passwordDestination.Password;
                    }
                    else {
                        return string.Empty;
                    }
                }
            }
            set {
                _password = value;
            }
        }

        /// <summary>
        /// Every instance returns the same constant, no matter which inner destination or path it
        /// uses.
        /// </summary>
        public override string ConcurrencyPath
        {
            get {
                return RalledexVirtualDiskImageName;
            }
        }

        public override string UI_Name {
            get {
                if (!Enabled) {
                    return wrappedDestination.UI_Name;
                }
                else {
                    // For example, a base name "X" gives "Data container volume, (X)" (see
                    // DecorateString).
                    return DecorateString(lsName, base.UI_Name);
                }
            }
        }

        public override string UI_DescriptionLong {
            get {
                if (!Enabled) {
                    return wrappedDestination.UI_DescriptionLong;
                }
                else {
                    return DecorateString(lsDescriptionLong, base.UI_DescriptionLong);
                }
            }
        }

        public override string UI_DescriptionShort {
            get {
                if (!Enabled) {
                    return wrappedDestination.UI_DescriptionShort;
                }
                else {
                    return DecorateString(lsDescriptionShort, base.UI_DescriptionShort);
                }
            }
        }

        /// <summary>
        /// Adds the container options control to the base wizard control. A flow container takes it
        /// directly; any other container is wrapped, together with the options, in a new
        /// auto-sizing flow container.
        /// </summary>
        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            SettingContainer settingContainer;
            RalledexDestinationOptionsControl ralledexDestinationOptions = null;
            settingContainer = base.UIGetWizardControl(options);
            ralledexDestinationOptions = new RalledexDestinationOptionsControl(this);

            if (settingContainer is FlowSettingContainer) {
                ((FlowSettingContainer)settingContainer).Add(ralledexDestinationOptions);
            }
            else {
                FlowSettingContainer newContainer = new FlowSettingContainer();
                newContainer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                newContainer.AutoSize = true;
                newContainer.Add(settingContainer, ralledexDestinationOptions);
                newContainer.AllowAutoResize = true;
                return newContainer;
            }
            return settingContainer;
        }

        /// <summary>
        /// Adds one non-expandable container holding the options control after the base controls.
        /// Its "titlePanel" child is hidden when present, so only the options show.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options) {
            List<ExpandableSettingControl> result = new List<ExpandableSettingControl>();

            result.AddRange(base.UIGetDestinationControls(options));

            RalledexDestinationOptionsControl ralledexDestinationOptions = new RalledexDestinationOptionsControl(this);
            var ralledexDestinationContainer = ExpandableSettingControl.Create(ralledexDestinationOptions, "", true, PositionPriority.Last, "");
            ralledexDestinationContainer.AutoSize = false;
            ralledexDestinationContainer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ralledexDestinationContainer.AutoSize = true;
            int idx = ralledexDestinationContainer.Controls.IndexOfKey("titlePanel");
            if (idx > -1) {
                ralledexDestinationContainer.Controls[idx].Visible = false;
            }
            Padding optionsPadding = ralledexDestinationOptions.Padding;
            // The control's current Left offset becomes its left padding, so the filled control
            // keeps that indent after docking.
            optionsPadding.Left = ralledexDestinationOptions.Left;
            ralledexDestinationOptions.Padding = optionsPadding;

            ralledexDestinationOptions.Dock = DockStyle.Fill;
            ralledexDestinationContainer.Expandable = false;

            result.Add(ralledexDestinationContainer);

            
            return result.ToArray();
        }

        public override void OnDeserialization(System.Object sender) {
            base.OnDeserialization(sender);
            // Rebuilds the non-serialized state and rebinds actions for the restored Enabled
            // value. It does not reset the user's saved settings.
            Initialize(true);
        }

        /// <summary>
        /// The copy leaves the original untouched; SetEnabled picks its actions (when enabled, its
        /// own CActions bound to the copy rather than to this instance).
        /// </summary>
        public override IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination) {
            // Only a BackupDestination can back the copy, because the copy constructor chains to
            // the public constructor that takes one.
            BackupDestination inner = innerDestination as BackupDestination;

            if (inner == null) {
                throw new ApplicationException("RalledexDestination.WithInnerDestination: innerDestination is not a BackupDestination");
            }
            return new RalledexDestination(this,inner);
        }

        /// <summary>
        /// Chosen lazily: the first read after _mountPoint is empty takes the last free drive
        /// letter, such as "Z:\", and caches it. Mount clears the cache after a failed
        /// AddMountPoint, so a later read picks a letter again.
        /// </summary>
        internal Path MountPoint {
            get {
                if (_mountPoint.IsEmpty) {
                    _mountPoint = Path.FromString( WmiWin32Volume.GetLastAvailableDriveLetter()+ ":\\");
                }
                return _mountPoint;
            }
        }

        /// <summary>
        /// Set by UpdateAllowSubdirectory when the AllowPathSelection config key is true; otherwise
        /// Initialize leaves it false.
        /// </summary>
        internal bool AllowsSubdirectory { get { return _allowSubdirectory; } }

        /// <summary>
        /// Does nothing if already mounted. Steps: make sure the file system exists and stays
        /// attached, read its info, make sure the virtual disk exists, then give its volume the
        /// mount point. Failures are logged and then thrown to the caller.
        /// </summary>
        internal void Mount() {
            if (IsMounted) {
                return;
            }

            // Each step runs only if the one before succeeded. Any exception is caught, logged in
            // finally, and then wrapped in the InvalidOperationException below.
            bool successfullMount = false;
            Exception mountException = null;
            try {

                IFsId fsId;
                int vDiskId = -1;

                // keepAttached is true so the file system is still attached when the virtual disk
                // volume is mounted below.
                successfullMount = EnsureFSExists(true, out fsId);

                if (successfullMount) {
                    WmiWin32Volume wmiVDVolume = null;
                    RalledexFileSystemInfo fsInfo;
                    successfullMount = RalledexDestinationHelper.Default.GetFileSystemInfo(fsId, out fsInfo);

                    if (successfullMount) {
                        IVdAttributes vdAttributes = GetVdAttributes(fsId, fsInfo);
                        successfullMount = RalledexDestinationHelper.Default.EnsureVDExists(fsId, vdAttributes, out vDiskId, out wmiVDVolume);
                    }

                    // Mount points are changed only when the volume is not yet reachable at
                    // DestinationPath, which is the chosen drive letter. Existing mount points are
                    // cleared first, and a failure to clear them is only a warning.
                    if (successfullMount && !wmiVDVolume.GetVolumeMountPoints().Any(mp => mp == DestinationPath)) {
                        try {
                            DiskPart.EnsureOnlineAndRemoveMountPoints(vDiskId);
                        }
                        catch (Exception e) {
                            LogError(ErrorLevel.Warning, "", string.Format("Cannot remove all mount points for disk {0} using DiskPart.", vDiskId), e);
                        }

                        try {
                            wmiVDVolume.AddMountPoint(DestinationPath);
                        }
                        catch (Exception e) {
                            LogError(ErrorLevel.Error, "", string.Format("Cannot mounti file system '{0}' as '{1}\'.", FileSystemWorkingPath, DestinationPath), e);
                            _mountPoint = Path.Empty;
                            wmiVDVolume.AddMountPoint(DestinationPath);  // allow original Ralledex exception to be thrown
                        }
                    }
                }
            }
            catch (Exception e) {
                mountException = e;
                successfullMount = false;
            }
            finally {
                if (!successfullMount || mountException!=null) {
                    LogError(ErrorLevel.Error, "", string.Format("Failed mounting file system '{0}' as '{1}\'.", FileSystemWorkingPath, DestinationPath), mountException);
                }
            }
            if (!successfullMount) {
                throw new InvalidOperationException(string.Format("Failed mounting file system '{0}'.", FileSystemWorkingPath), mountException);
            }
        }

        /// <summary>
        /// The file system is detached only once the volume no longer reports itself mounted, so a
        /// failed unmount leaves it attached.
        /// </summary>
        internal void Unmount() {
            if (IsMounted) {
                MountedVolume.Unmount(false);
            }
            if (!IsMounted) {
                RalledexDestinationHelper.Default.DetachFileSystem(FileSystemWorkingPath);
            }
        }

        /// <summary>
        /// Always creates from GetFSAttributes, so the current password, quota and modes are fixed
        /// at creation. Errors are logged and then thrown as InvalidOperationException carrying the
        /// library's messages and exception.
        /// </summary>
        internal IFsId CreateFileSystem() {
            RalledexCommandResult result = null;
            
                IRalledexFS ralledexFs = new RalledexFS();
                IFsAttributes fsAttributes = GetFSAttributes();
                result = ralledexFs.Create(FileSystemWorkingPath, fsAttributes);
                RalledexDestinationHelper.Default.LogSLResultIFError(result, "Failed attaching file system '{0}'.", FileSystemWorkingPath);

                if (!result.Successfull) {
                    throw new InvalidOperationException(result.ErrorMessages(),result.Exception);
                }
            return result.FileSystemId;
        }

        /// <summary>
        /// Attaching also passes the current attributes, including the password.
        /// </summary>
        internal IFsId AttachFileSystem() {
            IFsAttributes fsAttributes = GetFSAttributes();
            return RalledexDestinationHelper.Default.AttachFileSystem(FileSystemWorkingPath, fsAttributes);
        }

        /// <summary>
        /// When any virtual disk images of this file system exist, every one must be connected.
        /// With none, the answer falls back to whether the file system is attached at all.
        /// </summary>
        internal bool IsAttachedAndConnected() {
            bool attachedAndConnected = false;
            IList<IVdImageInfo> vdImages = GetVdImages();

            if (vdImages.Count > 0) {
                attachedAndConnected = vdImages.All(vdimage => vdimage.IsConnected);
            } else {
                attachedAndConnected = RalledexDestinationHelper.Default.IsAttached(FileSystemWorkingPath );
            }

            return attachedAndConnected;
        }
        
        /// <summary>
        /// Returns true only if the file system was created or attached, its info could be read,
        /// and its virtual disk exists or was made. When keepAttached is false, it is detached at
        /// the end, and a failed detach also makes the result false. Folder creation errors are
        /// only logged; the result is then false because the folder check below fails.
        /// </summary>
        internal bool EnsureFSExists(bool keepAttached, out IFsId fsId) {
            bool fsExists = false;
            fsId = FsId.InvalidFsID;

            LogDebug("Checking file system existence", string.Format("EnsureFSExists - start for '{0}'", FileSystemWorkingPath));
            if (!WelmeVio.IO.PathHandler.DirectoryExists(FileSystemWorkingPath)) {

                try {
                    Directory.CreateDirectory(FileSystemWorkingPath);
                } catch (Exception e) {
                    LogError(ErrorLevel.Error, "",string.Format("Cannot create folder '{0}'.", FileSystemWorkingPath),e);
                }
                        }

            if (WelmeVio.IO.PathHandler.DirectoryExists(FileSystemWorkingPath)) {

                if (!WelmeVio.IO.PathHandler.FileExists(System.IO.Path.Combine(FileSystemWorkingPath, RalledexMarkerFilename))) {
                    DirectoryInfo myDataFolderInfo = new DirectoryInfo(FileSystemWorkingPath);
                    // A folder without the marker that already has files or subfolders is treated
                    // as foreign content, and no file system is created there. The result stays
                    // false.
                    if (myDataFolderInfo.GetDirectories().Any() || myDataFolderInfo.GetFiles().Any()) {
                        LogError(ErrorLevel.Error, "", string.Format("File system marker not found in '{0}', and the folder is not empty.",FileSystemWorkingPath) );
                    }
                    else {
                        try {
                            fsId = CreateFileSystem();
                            fsExists = true;
                        }catch (Exception e) {
                            fsId = FsId.InvalidFsID;
                            LogError(ErrorLevel.Error, "", string.Format("Failed creating file system in '{0}'.", FileSystemWorkingPath), e);
                        }
                    }
                    
                }
                else {
                    try {
                        fsId = AttachFileSystem();
                        fsExists = true;
                    }
                    catch (Exception e) {
                        fsId = FsId.InvalidFsID;
                        LogError(ErrorLevel.Error, "", "File system cannot be attached", e, string.Format("Failed attaching file system '{0}'.", FileSystemWorkingPath));
                    }
                }

                int vDiskId = -1;
                if (fsExists) {
                    RalledexFileSystemInfo fsInfo;
                    fsExists = RalledexDestinationHelper.Default.GetFileSystemInfo(fsId, out fsInfo);

                    if (fsExists) {
                        WmiWin32Volume wmiVDVolume = null;
                        IVdAttributes vdAttributes = GetVdAttributes(fsId, fsInfo);
                        fsExists = RalledexDestinationHelper.Default.EnsureVDExists(fsId, vdAttributes, out vDiskId, out wmiVDVolume);
                    }
                }


                // The detach is tried even when creating or attaching failed.
                if (!keepAttached) {
                    try {
                        RalledexDestinationHelper.Default.DetachFileSystem(FileSystemWorkingPath);
                    }
                    catch (Exception e) {
                        fsExists = false;
                        LogError(ErrorLevel.Error, "", "File system cannot be detached", e, string.Format("Failed dettaching file system '{0}'.", FileSystemWorkingPath));
                    }
                }
            }
            LogDebug("Checking file system existence", string.Format("EnsureFSExists() = {0}", fsExists));
            return fsExists;
        }

        /// <summary>
        /// Checks or creates without leaving the file system attached. This is the form
        /// DestinationCheck uses.
        /// </summary>
        internal bool EnsureFSExists() {
            IFsId fsid;
            return EnsureFSExists(false, out fsid);
        }

        /// <summary>
        /// Enabled: the drive-letter mount point, such as "Z:\", where the virtual disk appears.
        /// Disabled: the wrapped destination's path. Assignments have no effect.
        /// </summary>
        public string DestinationPath {
            get {
                if (Enabled) {
                    return MountPoint.LogicalPath;
                }
                else {
                    return _wrappedDestinationWithDestinationPath.DestinationPath;
                }
            }
            set { }
        }

        /// <summary>
        /// Always the wrapped destination's display path, even when enabled, so users see the host
        /// location rather than the drive letter.
        /// </summary>
        public string DisplayPath {
            get {
                return _wrappedDestinationWithDestinationPath.DisplayPath;
            }
        }

        /// <summary>
        /// When enabled, file and folder selections are always supported. When disabled, the inner
        /// imaging destination decides, and any other inner destination gives false.
        /// </summary>
        public bool SupportsFilesAndFoldersSelections
        {
            get {
                if (Enabled) {
                    return true;
                }
                else {
                    var forImagingDestinationRef = InnerDestination as IBackupDestinationForImaging;
                    return forImagingDestinationRef != null && forImagingDestinationRef.SupportsFilesAndFoldersSelections;
                }
            }
        }

        public bool UseAllAvailableSpaceActive
        {
            get {
                return useAllAvailableSpaceActive;
            }
            set {
                useAllAvailableSpaceActive = value;
            }
        }


        /// <summary>
        /// Built from the wrapped destination path plus RelativePath. The leading separator is
        /// removed because System.IO.Path.Combine discards its first argument when the second is
        /// rooted. For example, "E:\" and "\P Backups\BackupJob-ab12" give "E:\P
        /// Backups\BackupJob-ab12". An empty host path leaves only the relative part.
        /// </summary>
        private string FileSystemPath {
            get {
                string result = _wrappedDestinationWithDestinationPath.DestinationPath ?? string.Empty;
                if (!result.IsNullOrEmpty()) {
                    result = WelmeVio.IO.PathHandler.AddTrailingDirectorySeparator(result);
                }

                string fsPath = WelmeVio.IO.PathHandler.RemoveLeadingDirectorySeparator(RelativePath);
                fsPath = WelmeVio.IO.PathHandler.SanitizePath(RequestTranslate (fsPath) );
                result = System.IO.Path.Combine(result, fsPath);
                return result;
            }
        }

        /// <summary>
        /// The file system lives in the RalledexFileSystemFolder subfolder of FileSystemPath, and
        /// the marker file is looked for there.
        /// </summary>
        private string FileSystemWorkingPath {
            get {
                // With the default folder name, the example path becomes "E:\P
                // Backups\BackupJob-ab12\Data".
                return System.IO.Path.Combine(WelmeVio.IO.PathHandler.AddTrailingDirectorySeparator(FileSystemPath), RalledexFileSystemFolder);
            }
        }

        /// <summary>
        /// The capability check runs before the cast, so an unsupported inner destination fails
        /// with a clear message rather than an invalid cast. When deserializing, saved settings are
        /// kept and only the runtime state is rebuilt.
        /// </summary>
        private void Initialize(bool deserializing) {
            if (!this.wrappedDestination.SupportsCapability<RalledexDestinationCapability>()) {
                throw new ApplicationException(string.Format("RalledexDestination: contained destination {0} does not support RalledexDestination.", wrappedDestination.GetType().Name));
            }
            _wrappedDestinationWithDestinationPath = (IBackupDestinationWithDestinationPath)wrappedDestination;
            _allowSubdirectory = false;
            if (!deserializing) {
                Enabled = false;

                RalledexDestinationCapability ralledexCapability;
                // The default size is DefaultVirtualSizeGB, or 100 GB when unset, converted to
                // bytes. It goes through the VirtualSize setter, so it is clamped to the allowed
                // range.
                var defaultVirtualSizeGB = ConfigHelper.GetPropertyAsULong("Ralledex", "DefaultVirtualSizeGB", 100 );
                VirtualSize = StorageSizeUnitConverter.ToBytesFrom( defaultVirtualSizeGB, StorageSizeUnit.GB );
                if (CapabilityRegistry<object>.GetCapability(this.InnerDestination, out ralledexCapability)) {
                    FingerprintingMode = RalledexDestinationHelper.Default.GetConfiguredDefaultValue("DefaultFingerprintingMode", ralledexCapability.DefaultFingerprintingMode);
                    Compression = RalledexDestinationHelper.Default.GetConfiguredDefaultValue("DefaultCompressionType", ralledexCapability.DefaultCompression);
                    Encryption = RalledexDestinationHelper.Default.GetConfiguredDefaultValue("DefaultEncryptionType", ralledexCapability.DefaultEncryption);
                    // Written to the field directly so no PropertyChanged is raised. The
                    // SetEnabled call at the end then picks actions that match this value.
                    _enabled = ralledexCapability.SelectedByDefault;
                }

                // Each new destination gets its own job folder under the repository template.
                string uid = GetNewUID();
                _relativePath = RalledexRepositoryRelativePathTemplate.FormatWith(uid);
            }
            if (_mountPoint == null) {
                _mountPoint = Path.Empty;
            }

            if (ConfigHelper.GetPropertyAsBool("Ralledex", "AllowPathSelection", false)) {
                UpdateAllowSubdirectory(false);
            }
            // Called even when the value is unchanged, to bind myActions. In that case no
            // PropertyChanged is raised.
            SetEnabled(Enabled);
        }

        /// <summary>
        /// Enabled keeps an existing CActions or makes one bound to this instance. Disabled hands
        /// all action calls to the wrapped destination's own actions.
        /// </summary>
        private void SetEnabled(bool value) {
            bool prevEnabled = _enabled;
            _enabled = value;                       

            if (_enabled) {
                if (myActions == null || !(myActions is CActions)) {
                    myActions = new CActions(this);
                }
            } else {
                myActions = wrappedDestination.Actions;
            }        

            if (prevEnabled != _enabled) {
                FirePropertyChanged(this.GetMemberName(o => o.Enabled));
            }
        }

        /// <summary>
        /// Only imaging destinations are handled. Through reflection, the inner AllowsSubdirectory
        /// value is saved, falling back to false if reading throws. A writable property is forced
        /// to true, or restored to the saved value when restoreToOriginal is set. A read-only
        /// property makes this destination allow a subdirectory only when the inner one did not. A
        /// missing property always allows it.
        /// </summary>
        private void UpdateAllowSubdirectory(bool restoreToOriginal) {
            if (wrappedDestination is IBackupDestinationForImaging) {
                PropertyInfo pInfo = wrappedDestination.GetType().GetProperty("AllowsSubdirectory");
                if (pInfo != null) {
                    if (!restoreToOriginal && pInfo.CanRead) {
                        try {
                            _wrappedDestinationAllowSubdirectory = (bool)pInfo.GetValue(wrappedDestination, null);
                        }
                        catch {
                            _wrappedDestinationAllowSubdirectory = false;
                        }
                    }

                    if (pInfo.CanWrite) {
                        if (restoreToOriginal) {
                            pInfo.SetValue(wrappedDestination, _wrappedDestinationAllowSubdirectory, null);
                        }
                        else {
                            pInfo.SetValue(wrappedDestination, true, null);
                            
                        }
                    }
                    else {
                        _allowSubdirectory = !_wrappedDestinationAllowSubdirectory;
                    }
                }
                else {
                    _allowSubdirectory = true;
                }
            }
        }

        private static string DecorateString(string name, string baseName) {
            return string.Format("{0}, ({1})" , name , baseName);
        }

        /// <summary>
        /// Runtime-only mount state that is never serialized. A deserialized instance therefore
        /// starts unmounted with no cached drive letter.
        /// </summary>
        [NonSerialized]
        private MountToolLib.IMountable _mountedVolume;
        [NonSerialized]
        private bool _allowSubdirectory;
        [NonSerialized]
        private bool _wrappedDestinationAllowSubdirectory;
        [NonSerialized]
        private Path _mountPoint;

        private MountToolLib.IMountable MountedVolume {
            get {
                return _mountedVolume;
            }
            set {
                // Assigning a different volume first unmounts the old one if it is still mounted,
                // so two volumes are never left mounted by this property.
                if (_mountedVolume != null && _mountedVolume != value && _mountedVolume.IsMounted) {
                    _mountedVolume.Unmount(false);
                }
                _mountedVolume = value;
            }
        }

        private bool IsMounted {
            get {
                return MountedVolume != null && MountedVolume.IsMounted;
            }
        }

        /// <summary>
        /// Hashes a new GUID with MD5 and returns the hex text. This only yields a fresh directory
        /// name for RelativePath.
        /// </summary>
        private string GetNewUID() {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            return Text.Encoding.HexEncoding.ToString(md5.ComputeHash(Guid.NewGuid().ToByteArray()));
        }

        /// <summary>
        /// The limit is three times the free space of the host folder when that folder exists,
        /// otherwise the fixed fallback. For example, 200 GB free gives 600 GB. A MaxVirtualSizeGB
        /// config key replaces the computed value, and the result is returned in bytes.
        /// </summary>
        private ulong GetMaxVirtualSize() {
            const ulong defaultSize = 10995116277760000; //10 petabytes
            ulong virtualSpaceSize = defaultSize;
            try {
                if (!StringHelper.IsNullOrEmpty(FileSystemPath) && PathHandler.DirectoryExists(FileSystemPath)) {
                    virtualSpaceSize = Drive.GetDiskFreeSpace(FileSystemPath);
                }
            }
            catch (Exception e) {
                virtualSpaceSize = defaultSize;
                LogUnhandledException("", e);
            }
            ulong maxVirtalDriveSizeGB = StorageSizeUnitConverter.Convert(3 * virtualSpaceSize, StorageSizeUnit.Byte, StorageSizeUnit.GB,true);

            return StorageSizeUnitConverter.ToBytesFrom(ConfigHelper.GetPropertyAsULong("Ralledex", "MaxVirtualSizeGB", maxVirtalDriveSizeGB), StorageSizeUnit.GB);
        }

        private IFsAttributes GetFSAttributes() {

          FsAttributes attributes = new FsAttributes();
          attributes.Password = Password;
          // The quota is VirtualSize in whole GB; Convert.ToUInt32 throws OverflowException if
          // that count does not fit in 32 bits.
          attributes.LogicalQuota = Convert.ToUInt32(StorageSizeUnitConverter.BytesToXInt(VirtualSize, StorageSizeUnit.GB, true));
          attributes.FingerpringMode = ConfigHelper.GetPropertyAsEnum("Ralledex","FingerprintingMode",FingerprintingMode);
          attributes.Compression = ConfigHelper.GetPropertyAsEnum("Ralledex", "Compression", Compression);
          attributes.Encryption = ConfigHelper.GetPropertyAsEnum("Ralledex", "Encryption", Encryption);
          // LowMemoryMode is set only when the config key exists; otherwise the attribute keeps
          // its default.
          if (ConfigHelper.HasProperty("Ralledex", "LowMemoryMode")) {
              bool lowMemoryMode = ConfigHelper.GetPropertyAsBool("Ralledex", "LowMemoryMode");
              attributes.LowMemoryMode = lowMemoryMode ?
                                          LowMemoryMode.Enabled :
                                          LowMemoryMode.Disabled;
          }

            return attributes;
        }

        /// <summary>
        /// Starts from the helper's default disk attributes. With file system info, the disk size
        /// becomes the larger of the default size (or the minimum image size) and the logical quota
        /// minus 1048576, converted to MB.
        /// </summary>
        private IVdAttributes GetVdAttributes(IFsId fsId, RalledexFileSystemInfo? fsInfo) {
            IVdAttributes attributes = RalledexDestinationHelper.Default.GetDefaultVDAttributes();
            if (fsInfo.HasValue) {
                ulong vDiskSize = RalledexLimits.MinVirtualDiskImageSizeBytes;
                if (attributes.VDiskSize.HasValue) {
                    vDiskSize = attributes.VDiskSize.Value;
                }

                attributes.VDiskSize = StorageSizeUnitConverter.BytesToMBInt(
                                          Math.Max(vDiskSize, fsInfo.Value.LogicalQuota - 1048576ul)
                                          );
            }
            return attributes;
        }

        /// <summary>
        /// An unreadable file system gives an empty list. Otherwise the id the library returns
        /// replaces the path-based one before images are matched by name and file system.
        /// </summary>
        private IList<IVdImageInfo> GetVdImages() {
            List<IVdImageInfo> vdImages = new List<IVdImageInfo>();

            IRalledexFS ralledexFs = new RalledexFS();
            RalledexCommandResult result = null;

            IFsId fsId = new FsId(FileSystemWorkingPath);

            RalledexFileSystemInfo fsInfo;
            result = ralledexFs.GetFileSystemInfo(fsId, out fsInfo);
            if (result.Successfull) {
                fsId = result.FileSystemId;

                IList<IVdImageInfo> allVdImages;
                result = ralledexFs.ListVirtualDiskImages(out allVdImages);
                IEnumerable<IVdImageInfo> imageInfo =
                    from vdimage in allVdImages
                    where vdimage.Name == RalledexVirtualDiskImageName && vdimage.FsId.SameId(fsId)
                    select vdimage;
                vdImages.AddRange(imageInfo);
            }

            return vdImages;
        }

        /// <summary>
        /// Actions used while the destination is enabled. They add the container's check, mount and
        /// unmount steps, and its media usage report, on top of the decorated inner actions.
        /// </summary>
        private class CActions : DecoratedDestination.CActions, IWinImageDestinationActions {
            private RalledexDestination _dest;
            private string[] _backupVersions;

            public CActions(RalledexDestination dest) : base(dest) {
                _dest = dest;
            }

            public override bool SupportsDestinationCheck {
                get {
                    return true;
                }
            }

            public override bool SupportsCleanup {
                get {
                    return true;
                }
            }

            public override bool SupportsDestinationCapabilitiesTest {
                // Reports that this destination does not run a capabilities test.
                get {
                    return false;
                }
            }

            public override bool SupportsMediaUsage
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// An inner check with Errors is returned as is. Otherwise the container is checked
            /// (and left detached) by EnsureFSExists, and any failure marks the report as Errors
            /// with both the container path and the working path listed as unsuccessful.
            /// </summary>
            public override WelmeVio.BA.BackupReporting.DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs) {
                BackupReporting.DestinationCheckSection report;
                
                if (base.SupportsDestinationCheck) {
                    report = base.DestinationCheck(checkArgs);                    
                    if (report.Status == BackupReporting.BackupReportStatus.Errors) {
                        return report;
                    }
                }
                else {
                    report = new BackupReporting.DestinationCheckSection();
                    report.Status = BackupReporting.BackupReportStatus.Success;
                }

                Action<BackupReporting.BackupConditionEnum, Exception> autoFailAction = (errroCode, e) => {
                    report.Status = BackupReporting.BackupReportStatus.Errors;
                    report.AddUnsuccessful(_dest.FileSystemPath);
                    report.AddException(BackupReporting.BackupConditionEnum.DataContainerNotAccessible, e);
                };

                bool fsExists = false;
                try {
                     fsExists = _dest.EnsureFSExists();
                    if (!fsExists) {
                        autoFailAction(BackupReporting.BackupConditionEnum.DataContainerNotAccessible, new Exception(lsDataContainerIsInaccessible));
                    }
                }
                catch (Exception e) {                    
                    autoFailAction(BackupReporting.BackupConditionEnum.DataContainerNotAccessible, e);
                    fsExists = false;
                }
                finally {
                    if (!fsExists) {
                        report.AddUnsuccessful( _dest.FileSystemWorkingPath);
                        report.Status = BackupReporting.BackupReportStatus.Errors;
                    }
                }
                
                // Mounting is tried only when no error has been recorded. The report is passed in,
                // so a mount failure is added to it as a Critical condition rather than thrown.
                if (report.Status < BackupReporting.BackupReportStatus.Errors) { // only if PASSED
                    DoMount(new MountOptions { WriteRequired = true, Report = WelmeVio.Functional.Maybe<BackupReporting.BackupReportSection>.Just(report) });
                }
                return report;
            }

            /// <summary>
            /// The inner destination must mount first because the container folder lives on it. A
            /// container mount error becomes a report condition and a failed result instead of an
            /// exception.
            /// </summary>
            protected override MountResult DoMount(MountOptions options) {
                if (IsMounted) {
                    return MountResult.GetSuccessfulResult();
                }
                var mReport = options.Report;
                // The inner destination is mounted first because the container folder lives on it.
                // A failed inner mount returns its own result, and the container is not touched.
                MountResult baseResult = base.DoMount(options);
                bool mountedPrev = baseResult.Success;
                if (mountedPrev) {
                    try {
                        _dest.Mount();
                        mountedPrev = true;
                    } catch (Exception e) {
                        EventLog.LogUnhandledException(_dest._loggingCategory, "1", e);
                        mountedPrev = false;
                        baseResult = MountResult.GetErroredResult(e.Message);
                        // Report is a Maybe, so this loop runs once when a section was given and
                        // not at all otherwise.
                        foreach (BackupReporting.BackupReportSection section in mReport) {
                            string headline = LocalizedEnums.ToString(BackupReporting.BackupConditionEnum.BackupDestinationNotAccessible) + " : " + _dest.FileSystemPath;
                            section.AddCondition(new BackupReporting.BackupCondition(BackupReporting.BackupConditionSeverity.Critical, BackupReporting.BackupConditionEnum.BackupDestinationNotAccessible, headline, e.Message));
                        }
                    }
                }
                IsMounted = mountedPrev;
                return mountedPrev ? MountResult.GetSuccessfulResult() : baseResult;
            }

            protected override UnmountResult DoUnmount(UnmountOptions options) {
                // A call limited to destinations that are not VSS friendly leaves everything
                // mounted and reports success.
                if (options.OnlyIfNotVssFriendly) {
                    return UnmountResult.SuccessfulResult;
                }
                // Both flags are checked because the action state and the volume state can differ.
                // Unmount errors are logged and not thrown.
                if (IsMounted || _dest.IsMounted) {
                    try {
                        _dest.Unmount();
                    } catch (Exception e)
                    {
                        EventLog.LogUnhandledException(_dest._loggingCategory, "2", e);
                    }
                }
                IsMounted = _dest.IsMounted;
                // The inner destination is unmounted only after the container is gone, the reverse
                // of the mount order; if the container stays mounted the result is an error.
                return IsMounted==false ? base.DoUnmount(options) : UnmountResult.ErroredResult;
            }

            public override void CleanupDestination()
            {
                // The container is unmounted before the inner destination's cleanup.
                DoUnmount(new UnmountOptions());
                if (base.SupportsCleanup) {
                    base.CleanupDestination();
                }
            }

            /// <summary>
            /// Mounts only if needed and unmounts afterwards only if this call did the mounting.
            /// The returned array always has two entries, host usage first and container usage
            /// second. Each section builder catches its own errors.
            /// </summary>
            public override IEnumerable<BackupReporting.MediaUsageSection> ReportMediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                BackupReporting.MediaUsageSection hostMediaUsage = null;
                BackupReporting.MediaUsageSection ralledexMediaUsage = null;
                bool originallyMounted = IsMounted;
                try
                {
                    if (!IsMounted)
                    {
                        Mount();
                    }


                    hostMediaUsage = GetHostMediaUsage(medium, bytesReportedByEngine);
                    ralledexMediaUsage = GetRalledexMediaUsage( medium, bytesReportedByEngine );
                }
                finally {
                    try {
                        if (!originallyMounted) {
                            Unmount();
                        }
                    } catch (Exception e) {
                        _dest.LogError(ErrorLevel.Warning, "MU02", e.Message, e);
                    }
                }
                return new[] { hostMediaUsage }.Concat(new[] {ralledexMediaUsage}).ToArray();
            }

            /// <summary>
            /// Set before ReportMediaUsage. GetRalledexMediaUsage reads it, and if it is unset the
            /// container section is logged as a warning and returned without Success status.
            /// </summary>
            public string[] BackupVersions {
                set { _backupVersions = value; }
            }

            /// <summary>
            /// Describes the host drive. The inner destination's report supplies only the header;
            /// capacity and used space come from the host drive, and this backup's size is the
            /// container's physical size. Any failure is logged as warning MU01, and the section is
            /// returned without Success status.
            /// </summary>
            private BackupReporting.MediaUsageSection GetHostMediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                BackupReporting.WinImageMediaUsageSection result = new BackupReporting.WinImageMediaUsageSection();
                result.ShowFiles = false;
                result.MediaUsageWarningThreshold = _dest.MediaUsageWarningThreshold;

                try
                {
                    // The inner actions get no backup versions, so the inner report lists none and
                    // only its header is used.
                    if (_dest.wrappedDestination.Actions is IWinImageDestinationActions)
                    {
                        ((IWinImageDestinationActions)_dest.wrappedDestination.Actions).BackupVersions = new string[0];
                    }

                    var innerMediaUsageSection = _dest.wrappedDestination.Actions.MediaUsage(medium, bytesReportedByEngine) as BackupReporting.WinImageMediaUsageSection;

                    string hostPath = _dest._wrappedDestinationWithDestinationPath.DestinationPath;
                    string dataPath = _dest.DestinationPath;

                    IRalledexFS ralledexfs = new RalledexFS();
                    var fsPath = _dest.FileSystemWorkingPath;
                    IFsId fsId = new FsId(fsPath);
                    RalledexFileSystemInfo fsInfo;
                    ralledexfs.GetFileSystemInfo(fsId, out fsInfo);
                    fsId = fsInfo.FsId;

                    result.LocalizedStrings["lsUsageStatsThisBackup"] = lsUsageStatsThisBackupTitle;
                    result.Header = innerMediaUsageSection.Header;
                    result.Capacity = Drive.GetDiskTotalSpace(hostPath);
                    result.Used = Drive.GetDiskUsedSpace(hostPath); 
                    result.HasCompression = false;
                    result.ThisBackupSizeOnMedium = fsInfo.PhysicalSize;
                    result.VolumesBackedUpSize = result.ThisBackupSizeOnMedium;

                    base.Helper_WinImage_AddMediaAlmostFullConditionIfRequired(result);

                    result.Status = BackupReporting.BackupReportStatus.Success;
                }
                catch (Exception e)
                {
                    _dest.LogError(ErrorLevel.Warning, "MU01", e.Message, e);
                }
            
                return result;
            }

            /// <summary>
            /// Describes the contents of the mounted volume. The warning threshold is set to 100
            /// and free and other space are hidden. Older backups are read from VSS only when more
            /// than one version was set. Failures are logged as MU03.
            /// </summary>
            private BackupReporting.MediaUsageSection GetRalledexMediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                BackupReporting.WinImageMediaUsageSection result = new BackupReporting.WinImageMediaUsageSection();
                result.MediaUsageWarningThreshold = 100;
                
                IBackupDestinationWithDestinationPath backupDestinationWithDestinationPath = _dest._wrappedDestinationWithDestinationPath;

                try
                {                    
                    IRalledexFS ralledexfs = new RalledexFS();
                    var fsPath = _dest.FileSystemWorkingPath;
                    IFsId fsId = new FsId(fsPath);
                    RalledexFileSystemInfo fsInfo;
                    ralledexfs.GetFileSystemInfo(fsId, out fsInfo);
                    fsId = fsInfo.FsId;

                    IList<IVdImageInfo> vdImages;
                    ralledexfs.ListVirtualDiskImages(fsId, out vdImages, img => img.Name == RalledexVirtualDiskImageName);
                    var buImage = vdImages.FirstOrDefault();

                    result.Capacity = 0; // Set to '0' because the Volume does not display 'N/A Free Space'
                    result.ThisBackupSizeOnMedium = Helper_WinImage_GetBackupSizeOnMedium( _dest.DestinationPath , Environment.MachineName);
                    result.VolumesBackedUpSize = result.ThisBackupSizeOnMedium;
                    result.HasCompression = false;
                    result.ShowFreeSpaceSize = false;
                    result.ShowOtherDataSize = false;
                    if (_backupVersions.Length > 1 ) {
                        result.SetOldBackupsUsageFromVSS(_dest.DestinationPath);
                    }
                    result.Used = result.ThisBackupSizeOnMedium + result.OldBackupsSizeOnMedium + 1;

                Helper_AddMediaUsageContentForImaging(result, _backupVersions);  

                    result.Header = ""; // Set to empty string so that 'GetLocalizedUsageStats()' wont do double reporting
                    result.LocalizedStrings["lsShortName"] = lsRalledexMediaUsageSectionTitle;
                    result.LocalizedStrings["lsUsageStatsHeading"] = lsBackupDataDetailsHeading;
                    // Formats the two sizes in bold: the total before reduction (Used) and the
                    // container's physical size. Newlines become HTML breaks, and the closing and
                    // opening bold tags are placed around the whole string.
                    result.LocalizedStrings["lsBackupLocation"] = ("</strong>" + string.Format(lsBackupDataDetailsTotal, "<strong>" + SimpleByteSizeFormatter.FormatSize(result.Used) + "</strong>", "<strong>" + SimpleByteSizeFormatter.FormatSize(fsInfo.PhysicalSize) + "</strong>" ).Replace("\n", "<br/>") + "<strong>");

                    result.Status = BackupReporting.BackupReportStatus.Success;                    
                }
                catch (Exception e)
                {
                    _dest.LogError(ErrorLevel.Warning, "MU03", e.Message, e);
                }

                return result;
            }            
        }
    }
}
