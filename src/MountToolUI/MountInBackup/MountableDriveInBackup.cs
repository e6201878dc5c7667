using System;
using System.Text;
using System.Windows.Forms;

using WelmeVio.Activities;
using WelmeVio.Exceptions;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Software;
using WelmeVio.Settings;
using WelmeVio.Threading;
using WelmeVio.Threading.Conditions;
using WelmeVio.Traverser;

using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;

using WelmeVio.Replicator;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;

using WelmeVio.VHDContainer;

using MountToolLib;
using MountToolLib.Mountables;
using MountToolLib.Providers.FileSystem;
using MountToolLib.Providers.Network;
using MountToolLib.Providers.VHD;

using MountToolUI.Forms;


namespace MountToolUI.MountInBackup
{
    /// <summary>
    /// Describes a drive that lives inside a backup. Before it can be mounted, its virtual disks
    /// are extracted, or one file is taken from the backup. Every field is marked NonSetting, so
    /// none of this state is saved as a setting.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Subclass)]
    public class MountableDriveInBackup : MountableDrive, IGuestMountableDriveInBackup
    {
        #region Localized messages
        [LocalizedSetting]
        private static string lsErrorWhileOpeningBackup = "The following error occurred during an attempt to access the backup:";
        [LocalizedSetting]
        private static string lsDetails_Title = "Details:";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationAttribute.LocalizationVerificationCode.MessageNeedsFormat)]
        private static string lsDetails_BackupLocation = " Backup location:\t{0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationAttribute.LocalizationVerificationCode.MessageNeedsFormat)]
        private static string lsDetails_JobName = " Job name:\t{0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationAttribute.LocalizationVerificationCode.MessageNeedsFormat)]
        private static string lsDetails_BackupLabel = " Backup label:\t{0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationAttribute.LocalizationVerificationCode.MessageNeedsFormat)]
        private static string lsDetails_FileInBackup = " File in the backup:\t{0}";
        [LocalizedSetting]
        private static string lsChangeBackupLocation = "Please specify an alternate backup location or select Cancel to retry using the current location.";
        [LocalizedSetting]
        private static string lsAboutRetryOption = "\n\nRetrying will allow you to specify an alternate backup location.";
        #endregion

        #region Public properties and fields
        [NonSetting]
        private Path catalogueFullPath;
        /// <summary>
        /// Full path to the backup catalog file.
        /// </summary>
        public Path CatalogueFullPath
        {
            get { return this.catalogueFullPath; }
            protected set { this.catalogueFullPath = value; }
        }

        [NonSetting]
        private IWin32Window owner;
        /// <summary>
        /// A handle to a window object that owns any dialogs
        /// displayed by a method, Or null if the method does 
        /// not have an owner.
        /// </summary>
        public IWin32Window Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        [NonSetting]
        private Path[] virtualDisks;
        /// <summary>
        /// All virtual disks used by the backup.
        /// </summary>
        public Path[] VirtualDisks
        {
            get { return this.virtualDisks; }
            protected set { this.virtualDisks = value; }
        }

        [NonSetting]
        private DriveVolumeInfo[] hostVolumes;
        /// <summary>
        /// Array of volumes that are visible to the host OS
        /// before the backup was mounted as a virtual machine.
        /// </summary>
        public DriveVolumeInfo[] HostVolumes
        {
            get { return this.hostVolumes; }
            protected set { this.hostVolumes = value; }
        }
        
        [NonSetting]
        private HyperVGuest guest;
        /// <summary>
        /// HyperV guest info for the backup.
        /// </summary>
        public HyperVGuest Guest
        {
            get { return this.guest; }
            protected set { this.guest = value; }
        }

        public IBackupLocationProperties BackupLocationProperties
        {
            get { return this.properties; }
        }

        public DriveVolumeInfo OriginalVolumeInfo
        {
            get { return this.originalVolumeInfo; }
        }

        [NonSetting]
        private IGetCancelProperty iCancelUI;
        /// <summary>
        /// An interface to user-interface with a cancel button for operations 
        /// on the mounted backup.
        /// </summary>
        public IGetCancelProperty ICancelUI
        {
            get { return this.iCancelUI; }
            set { this.iCancelUI = value; }
        }

        [NonSetting]
        private BackupEngineType backupType;
        /// <summary>
        /// Type of backup engine that made the backup.
        /// </summary>
        public BackupEngineType BackupType
        {
            get { return this.backupType; }
            protected set { this.backupType = value; }
        }

        [NonSetting]
        private AccessFileInBackup accessor;
        /// <summary>
        /// An "active restore" object capable of accessing files
        /// with no entry in the backup's file catalog. This provides
        /// backup details and dynamically extracts virtual disks.
        /// </summary>
        private AccessFileInBackup Accessor
        {
            get { return this.accessor; }
            set { this.accessor = value; }
        }

        [NonSetting]
        private WelmeVio.Restore.Passwords.CataloguePasswordPrompter passwordPrompter;
        /// <summary>
        /// Provides password user-interface for an encrypted catalog.
        /// </summary>
        private WelmeVio.Restore.Passwords.CataloguePasswordPrompter PasswordPrompter
        {
            get { return this.passwordPrompter; }
            set { this.passwordPrompter = value; }
        }

        [NonSetting]
        private ISaveFileAsPrompter saveFilePrompter;
        /// <summary>
        /// Provides Save File As dialog to ask where to save
        /// a single-file backup when user does not already have
        /// an extraction folder in mind.
        /// </summary>
        private ISaveFileAsPrompter SaveFilePrompter
        {
            get { return this.saveFilePrompter; }
            set { this.saveFilePrompter = value; }
        }

        [NonSetting]
        private WelmeVio.FileCatalogue.FileCatalogue catalogue;
        /// <summary>
        /// Backup catalog file.
        /// </summary>
        private WelmeVio.FileCatalogue.FileCatalogue Catalogue
        {
            get { return this.catalogue; }
            set { this.catalogue = value; }
        }

        [NonSetting]
        private Path pathInBackup;
        /// <summary>
        /// Backup path that user opted to mount.
        /// </summary>
        private Path PathInBackup
        {
            get { return this.pathInBackup; }
            set { this.pathInBackup = value; }
        }

        [NonSetting]
        private Boolean keepExtractedFiles;
        /// <summary>
        /// Whether or not to keep extracted directories, files,
        /// and virtual disks after they are no longer needed.
        /// </summary>
        private Boolean KeepExtractedFiles
        {
            get { return this.keepExtractedFiles; }
            set { this.keepExtractedFiles = value; }
        }
        #endregion

        #region Constructors
        static MountableDriveInBackup()
        {
            // The static constructor loads the localized overrides for the ls* strings. It runs
            // once, before any instance can build a message from them.
            LocalizedSettings.Load(typeof(MountableDriveInBackup));
        }

        /// <summary>
        /// This constructor takes info about the backup and its related
        /// virtual disks as parameters.
        /// </summary>
        /// <param name="backupType">Backup type</param>
        /// <param name="guest">HyperV guest info</param>
        /// <param name="vhdChain">Array of backup's virtual disks</param>
        /// <param name="hostVolumes">Array of volumes detected before the backup was mounted as a VM</param>
        /// <param name="originalVolumeInfo">Tangent path provider for info about how the volume is to be mounted</param>
        /// <param name="properties">Properties that describe what the mounted volume is used for</param>
        /// <param name="cataloguePath">Path to backup catalog file</param>
        /// <param name="owner">Window that owns the mount-tool user-interface components for this backup.</param>
        /// <param name="iGetCancelUI">User-interface instance that data providers can use to access
        /// functionality provided by the generic GetCancel user-interface component.</param>
        public MountableDriveInBackup(BackupEngineType backupType, HyperVGuest guest, Path[] vhdChain,
            DriveVolumeInfo[] hostVolumes, DriveVolumeInfo originalVolumeInfo,
            IBackupLocationProperties properties, Path cataloguePath, IWin32Window owner,
            IGetCancelProperty iGetCancelUI)
            : base(originalVolumeInfo, properties)
        {
            this.BackupType = backupType;
            this.Guest = guest;
            this.VirtualDisks = vhdChain;
            this.HostVolumes = hostVolumes;
            this.CatalogueFullPath = cataloguePath;
            this.Owner = owner;
            this.ICancelUI = iGetCancelUI;
            // PathInBackup is captured from the logical path passed in, before BeginAccessInBackup
            // replaces originalVolumeInfo with the extracted location. After that, it still names
            // the file inside the backup for single-file access and for error details.
            PathInBackup = new Path(this.originalVolumeInfo.LogicalPath);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Extracts and accesses virtual disks in a backup based on
        /// whether or not the instance is derived from a class that
        /// accesses the whole backup or just a path inside the
        /// backup. 
        /// </summary>
        /// <param name="extractAllVirtualDisks">Set to true to extract
        /// and access all virtual disks, i.e. if this instance 
        /// is not derived from a class that accesses just one file in 
        /// a backup.</param>
        /// <param name="pathExtractTo">User-specified path to extract
        /// files to or preferred path if Save File As must prompt
        /// only for file name instead.</param>
        /// <param name="keepExtractedFiles">Set to true to keep
        /// extracted files after unmounting. Set to false to delete
        /// extracted files. This setting applies to all virtual disks
        /// in a chain of virtual disks for all backup system formats
        /// except VSS, Incremental Exchange and SQL VSS.</param>
        public Path[] BeginAccessInBackup(bool extractAllVirtualDisks,
            Path pathExtractTo, bool keepExtractedFiles)
        {
            // This method returns the extracted paths. Element 0 becomes the new
            // originalVolumeInfo and properties, so a successful access always yields at least one
            // path.
            Path[] extractedPaths = null;
            
            //Delete our accessor. This will delete all virtual disk
            //files we extracted from the backup, if any.
            //We don't keep track of exactly which virtual disks in
            //a chain we opened, and we may have since moved on to
            //access a different virtual volume.
            if (Accessor != null)
            {
                // An earlier accessor is torn down through a full unmount. That unmount also calls
                // EndAccessInBackup with the previous KeepExtractedFiles value, and only then is
                // the new value assigned below.
                this.PerformUnmount(true);
            }

            // The Save As prompter uses pathExtractTo as its preferred location and a random
            // temporary path as its fallback. It is shared with the accessor so that single-file
            // extraction can ask where to save.
            SaveFilePrompter = new SimpleSaveFileAsPrompter(Owner, true, pathExtractTo, Path.GetRandomTempFilePath());
            // This prompter is kept for opening the catalogue in GetBackupDetails. The accessor
            // below is given a separate instance, so the two can prompt independently.
            PasswordPrompter = new WelmeVio.Restore.Passwords.CataloguePasswordPrompter(Owner);
            Accessor = new AccessFileInBackup(CatalogueFullPath, SaveFilePrompter, new WelmeVio.Restore.Passwords.CataloguePasswordPrompter(Owner), true);
            KeepExtractedFiles = keepExtractedFiles;

            while (true)
            {
                try
                {
                    // HyperV and VSSStandard backups always extract the whole chain, even when the
                    // caller asked for a single file.
                    Boolean extractAllVHDs = extractAllVirtualDisks ||
                        ((this.BackupType == BackupEngineType.HyperV) || (this.BackupType == BackupEngineType.VSSStandard));

                    //If we're not extracting all virtual disks, get
                    //just one file from the backup.
                    if (extractAllVHDs)
                    {
                        //Start extractions
                        if ((this.VirtualDisks == null) || (this.VirtualDisks.Length < 1))
                        {
                            // ApplicationException is rethrown by the catch below without a retry
                            // prompt, because retrying cannot fix an empty chain.
                            throw new ApplicationException(string.Format(
                                "Instance of {0} class is created with an empty chain of virtual disks!",
                                this.GetType().Name));
                        }

                        // For the chain case, the accessor extracts all of VirtualDisks.
                        extractedPaths = Accessor.BeginAccess(VirtualDisks);
                    }
                    else
                    {
                        //Start getting single file:
                        extractedPaths = new Path[] { Accessor.BeginAccess(PathInBackup) };
                    }

                    // After a successful access, the mount is redirected from the path inside the
                    // backup to the first extracted file. The base mount then works on a local
                    // file.
                    string originalLogicalPath = extractedPaths[0].FullPath;
                    this.originalVolumeInfo = new DriveVolumeInfo(originalLogicalPath);
                    this.properties = new SingleVHDBackupProperties(originalLogicalPath);
                }
                catch (ApplicationException)
                {
                    // ApplicationException skips the retry dialog and goes straight to the caller.
                    throw;
                }
                catch (Exception e)
                {
                    //Build an error message from all exceptions
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(lsErrorWhileOpeningBackup);
                    // The message walks the InnerException chain, so that the root cause shows as
                    // well as the outer message. Each message is preceded by a blank line.
                    for (Exception iterate = e; iterate != null; iterate = iterate.InnerException)
                    {
                        sb.AppendLine();
                        sb.AppendLine(iterate.Message);
                    }
                    sb.AppendLine();
                    // The details are built in a separate try block, so a failure there never
                    // replaces the original error report.
                    string msg = sb.ToString() + this.GetBackupDetails();

                    // Notify the user of the error by displaying a MessageBox
                    // over this Form.
                    if (DialogResult.Cancel == MessageBox.Show(Owner, msg, Software.Instance.ProductName,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation))
                    {
                        // Cancel ends the loop by throwing UserCancelledException. Callers must
                        // expect this exception rather than a null result.
                        throw new UserCancelledException();
                    }
                    // Retry runs the whole attempt again with the same accessor and the same
                    // arguments. The loop has no limit and ends only on success, Cancel, or an
                    // ApplicationException.
                    continue;
                }

                //If we reach here, break the loop. If we get an
                //exception, loop again and forgive all errors.
                break;
            }

            return extractedPaths;
        }

        public void EndAccessInBackup()
        {
            if (Accessor != null)
            {
                // The cleanup choice comes from the latest BeginAccessInBackup call. When
                // KeepExtractedFiles is false, the accessor removes what it extracted.
                this.Accessor.EndAccess(this.KeepExtractedFiles);
            }
        }
        #endregion

        #region Mount operation
        /// <summary>
        /// Mounts backup to path on host.
        /// </summary>
        /// <param name="readOnly">Mount volume as read-only</param>
        protected override void PerformMount(Boolean readOnly)
        {
            // Mount with underlying mount method, which may perform
            // the mount differently with readOnly true or false.
            // If there are no virtual disks in the backup, that
            // means the user has cancelled without choosing a file
            // to access.
            Path[] vdisks = BeginAccessInBackup(false, new Path(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)), false);
            // Extraction always targets the desktop and deletes its files at the end. The base
            // mount is skipped when nothing was extracted.
            if ((vdisks != null) && (vdisks.Length > 0))
            {
                base.PerformMount(readOnly);
            }
        }
        #endregion

        #region Unmount operation
        /// <summary>
        /// Unmounts backup. When a subclass is derived from
        /// this class, it can also delete extracted files and
        /// backup info that's stored in a separate location.
        /// </summary>
        /// <param name="force">Try to unmount without mercy</param>
        protected override void PerformUnmount(Boolean force)
        {
            // The base unmount runs first so the volume is released before EndAccessInBackup
            // removes its backing files.
            base.PerformUnmount(force);
            EndAccessInBackup();
        }
        #endregion

        #region Details about backup with historical catalog
        /// <summary>
        /// Builds the "Details:" block for the error dialog. Any failure while reading the
        /// catalogue is appended as text rather than thrown, because this runs inside an error
        /// handler already.
        /// </summary>
        private string GetBackupDetails()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(lsDetails_Title);
            try
            {
                if (this.Catalogue == null)
                {
                    // The catalogue is opened lazily and at most once. It is cached, so retries
                    // reuse it and the password prompt is not repeated.
                    this.Catalogue = new WelmeVio.FileCatalogue.FileCatalogue(this.CatalogueFullPath.LogicalPath, false);
                    this.Catalogue.Open(this.PasswordPrompter);
                }
                sb.AppendLine(string.Format(lsDetails_JobName, this.Catalogue.JobName));
                sb.AppendLine(string.Format(lsDetails_BackupLabel, this.Catalogue.Label));
                sb.AppendLine(string.Format(lsDetails_BackupLocation, DescribeBackupLocation(this.Catalogue)));
                // AppendFormat is used here rather than AppendLine, so this last line has no
                // trailing newline.
                sb.AppendFormat(lsDetails_FileInBackup, this.PathInBackup.LogicalPath);
            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when there is no catalogue or no destination. A container
        /// destination uses its container path. Other destinations are first unwrapped from a
        /// decorator, then described by their concrete type, with ToString as the fallback.
        /// </summary>
        private string DescribeBackupLocation(WelmeVio.FileCatalogue.FileCatalogue catalogue)
        {
            string backupLocation = "";
            if (catalogue != null)
            {
                IBackupDestinationForFileCatalogues backupDestination = null;
                if (catalogue.BackupSummary != null)
                {
                    // The destination recorded in the backup summary takes precedence. The
                    // catalogue's own destination is used only when the summary has none.
                    backupDestination = catalogue.BackupSummary.BackupDestination;
                }

                if (backupDestination == null)
                {
                    backupDestination = catalogue.BackupDestination;
                }

                if (backupDestination != null)
                {
                    if (backupDestination is VHDContainerDestination)
                    {
                        // This (destination) is our container.
                        // Use its path for the backup location.
                        backupLocation = (backupDestination as VHDContainerDestination).ContainerPath;
                    }
                    else
                    {
                        // Take native path to the inner
                        // backup destination:
                        if (backupDestination is DecoratedDestination)
                        {
                            // We need inner-mode destination
                            backupDestination = backupDestination.InnerDestination;
                        }

                        // Default is to call ToString() on
                        // the backup destination.
                        if (backupDestination is RsyncServer)
                        {
                            backupLocation = (backupDestination as RsyncServer).RemotePath.NativePath;
                        }
                        else if (backupDestination is FTPServer)
                        {
                            backupLocation = (backupDestination as FTPServer).URL;
                        }
                        else if (backupDestination is DirectTapeDrive)
                        {
                            backupLocation = (backupDestination as DirectTapeDrive).DriveName;
                        }
                        else if (backupDestination is ISCSI)
                        {
                            backupLocation = (backupDestination as ISCSI).DisplayPath;
                        }
                        else if (backupDestination is IBackupDestinationWithDestinationPath)
                        {
                            backupLocation = (backupDestination as IBackupDestinationWithDestinationPath).DestinationPath;
                        }
                        else
                        {
                            backupLocation = backupDestination.ToString();
                        }
                    }
                }

                if ((catalogue.BackupSummary != null) &&
                    (catalogue.BackupSummary.BackupEngineType == BackupEngineType.VSSStandard))
                {
                    // For VSSStandard backups, the catalogue's BackupLocation is appended directly
                    // to the destination text, with no separator.
                    backupLocation += catalogue.BackupLocation;
                }
            }

            return backupLocation;
        }
        #endregion
    }
}
