using System;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Forms;
using MountToolLib;
using MountToolLib.Mountables;
using MountToolLib.Providers.Network;
using MountToolLib.Providers.VHD;
using WelmeVio.Traverser;
using WelmeVio.Software;
using WelmeVio.Win32;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Restore.Passwords;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.Restore.MountInBackup {
    /// <summary>
    /// Implements a Mountable. Customized to Restore.
    /// Facilitates mounting/browsing of contents from within a backup set.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DefaultsOnly)]
    public class MountableDriveInBackup : MountableDrive, IGuestMountableDriveInBackup {

        #region Strings
        [LocalizedSetting]
        static string lsErrorWhileOpeningBackup = "The following error occurred during an attempt to access the backup:";

        [LocalizedSetting]
        static string lsDetails_Title = "Details:";

        [LocalizedSetting]
        [WelmeVio.Globalization.LocalizedSettingVerification(1, new string[] { })]
        static string lsDetails_BackupLocation = " Backup location:\t{0}";

        [LocalizedSetting]
        [WelmeVio.Globalization.LocalizedSettingVerification(1, new string[] { })]
        static string lsDetails_JobName = " Job name:\t{0}";

        [LocalizedSetting]
        [WelmeVio.Globalization.LocalizedSettingVerification(1, new string[] { })]
        static string lsDetails_BackupLabel = " Backup label:\t{0}";

        [LocalizedSetting]
        [WelmeVio.Globalization.LocalizedSettingVerification(1, new string[] { })]
        static string lsDetails_FileInBackup = " File in the backup:\t{0}";

        [LocalizedSetting]
        static string lsChangeBackupLocation = "Please specify an alternate backup location or select Cancel to retry using the current location.";

        [LocalizedSetting]
        static string lsAboutRetryOption = "\n\nRetrying will allow you to specify an alternate backup location.";

        #endregion

        /// <summary>
        /// Loads the localized strings once, before any instance uses them.
        /// </summary>
        static MountableDriveInBackup() {
            LocalizedSettings.Load(typeof(MountableDriveInBackup));
        }


        #region Public Properties

        public Path CatalogueFullPath {
            get { return this.catalogueFullPath; }
            protected set { this.catalogueFullPath = value; }
        }

        public IWin32Window Owner {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public Path[] VirtualDisks {
            get { return this.virtualDisks; }
            protected set { this.virtualDisks = value; }
        }

        public DriveVolumeInfo[] HostVolumes {
            get { return this.hostVolumes; }
            protected set { this.hostVolumes = value; }
        }

        public HyperVGuest Guest {
            get { return this.guest; }
            protected set { this.guest = value; }
        }

        public IGetCancelProperty ICancelUI {
            get { return this.iCancelUI; }
            set { this.iCancelUI = value; }
        }

        public BackupEngineType BackupType {
            get { return this.backupType; }
            protected set { this.backupType = value; }
        }

        AccessFileInBackup Accessor {
            get { return this.accessor; }
            set { this.accessor = value; }
        }

        CataloguePasswordPrompter PasswordPrompter {
            get { return this.passwordPrompter; }
            set { this.passwordPrompter = value; }
        }

        ISaveFileAsPrompter SaveFilePrompter {
            get { return this.saveFilePrompter; }
            set { this.saveFilePrompter = value; }
        }

        Path PathInBackup {
            get { return this.pathInBackup; }
            set { this.pathInBackup = value; }
        }

        bool KeepExtractedFiles {
            get { return this.keepExtractedFiles; }
            set { this.keepExtractedFiles = value; }
        }   

        #endregion

        #region IGuestMountableDriveInBackup Members

        /// <summary>
        /// Gets or sets the backup location properties.
        /// </summary>
        /// <value>The backup location properties.</value>
        public IBackupLocationProperties BackupLocationProperties {
            get { return this.properties; }
        }

        /// <summary>
        /// Gets information about the original volume.
        /// </summary>
        /// <value>Information about the original volume.</value>
        public DriveVolumeInfo OriginalVolumeInfo {
            get { return this.originalVolumeInfo; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// .Net Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public MountableDriveInBackup(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public MountableDriveInBackup(
            BackupEngineType backupType,
            HyperVGuest guest,
            Path[] vhdChain,
            DriveVolumeInfo[] hostVolumes,
            DriveVolumeInfo originalVolumeInfo,
            IBackupLocationProperties properties,
            Path cataloguePath,
            IWin32Window owner,
            IGetCancelProperty iGetCancelUI)
            : base(originalVolumeInfo, properties) {
            this.BackupType = backupType;
            this.Guest = guest;
            this.VirtualDisks = vhdChain;
            this.HostVolumes = hostVolumes;
            this.CatalogueFullPath = cataloguePath;
            this.Owner = owner;
            this.ICancelUI = iGetCancelUI;
            // Relies on the base constructor having stored originalVolumeInfo, which is the same
            // object as the constructor argument.
            this.PathInBackup =
                Path.FromString(
                    this.originalVolumeInfo.LogicalPath);
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Makes the current part of the backup accessible by extracting the contents from the backup.
        /// </summary>
        /// <param name="extractAllVirtualDisks"></param>
        /// <param name="pathExtractTo">The path the libvirt files will be extracted to.</param>
        /// <param name="keepExtractedFiles"></param>
        /// <returns>The paths to the extracted media files.</returns>
        public Path[] BeginAccessInBackup(bool extractAllVirtualDisks, Path pathExtractTo, bool keepExtractedFiles) {

            // Create an accessor to use to read the backup contents.
            Path[] extractedPaths = null;

            // if this has been called previously, end it first
            if (this.Accessor != null) {
                // also perform the unmount from the drive, and unlock the drive since it's a new backup.
                this.PerformUnmount(true);
            }

            // The save prompter falls back to a random temp path with this prefix when no extract
            // path is usable.
            this.SaveFilePrompter = new SimpleSaveFileAsPrompter(this.Owner, true, pathExtractTo, WelmeVio.Traverser.Path.GetRandomTempFilePath("MDIB01"));
            this.PasswordPrompter = new CataloguePasswordPrompter(this.Owner);
            // The accessor gets its own prompter instance, separate from the PasswordPrompter
            // property that GetBackupDetails uses, so a password entered here is not shared with
            // the other one.
            this.Accessor = new AccessFileInBackup(this.CatalogueFullPath, this.SaveFilePrompter, new CataloguePasswordPrompter(this.Owner), true);
            this.KeepExtractedFiles = keepExtractedFiles;

            // access loop
            while (true) {
                // Repeats until extraction succeeds or the user cancels; each Retry starts the
                // extraction again with the same accessor.
                try {

                    // CAMP case - libvirt
                    if ((extractAllVirtualDisks) ||
                        ((this.BackupType == BackupEngineType.LibvirtPlugin) ||
                        (this.BackupType == BackupEngineType.Bra))) {

                        // A setup error and not a backup access error, so it is raised as
                        // ApplicationException, which is rethrown below without the retry dialog.
                        if (this.VirtualDisks == null ||
                            this.VirtualDisks.Length < 1) {
                            throw new System.ApplicationException(
                                string.Format(
                                    "Instance of {0} class is created with an empty chain of virtual disks!",
                                    this.GetType().Name));
                        }

                        // BeginAccess will return null, if the item being extracted to already exists, and the user chooses to ignore
                        // and continue without it.
                        extractedPaths =
                            this.Accessor.BeginAccess(this.VirtualDisks);

                    }
                    else {

                        // Mounts only the single volume file named by the original logical path.
                        extractedPaths = new Path[] {
                            this.Accessor.BeginAccess(this.PathInBackup)
                        };
                    }

                    // The first extracted disk becomes the mounted volume. Per the comment above,
                    // BeginAccess may return null when the user skips, so nothing is returned.
                    if (extractedPaths == null || extractedPaths[0] == null) {
                        return null;
                    }
                    string vhdPath = extractedPaths[0].FullPath;
                    this.originalVolumeInfo = new DriveVolumeInfo(vhdPath);
                    // The properties now point at the extracted VHD, so a later base mount works
                    // on the local copy and not on the backup.
                    this.properties = new SingleVHDBackupProperties(vhdPath);

                    break;  // out of while loop

                }
                catch (System.ApplicationException) {
                    // Rethrown to skip the retry dialog, since retrying cannot fix a construction
                    // error.
                    throw;
                }
                catch (Exception exc) {
                    // Display the info, then retry or quit.
                    // Prepare to display error info, then show the retry dialog.
                    // Iterate through the exceptions to catch any inner details.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(MountableDriveInBackup.lsErrorWhileOpeningBackup);

                    // Walks the inner exceptions so the root cause reaches the user. Example: an
                    // IO error wrapped twice gives three message lines.
                    while (exc != null) {  // show outside exception info and any inner exceptions
                        sb.AppendLine();
                        sb.AppendLine(exc.Message);
                        exc = exc.InnerException;
                    }
                    sb.AppendLine();

                    // add backup details info
                    string msg = sb.ToString() + this.GetBackupDetails();

                    // prepare single message to display to user
                    if (DialogResult.Cancel == MessageBox.Show(this.Owner,
                        msg,
                        Software.Software.Instance.ProductName,
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Exclamation)) {
                        // use cancelled
                        throw new UserCancelledException();
                    }
                }
            }

            // Non-null here, because the loop exits only by break after a successful extraction.
            return extractedPaths;
        }

        /// <summary>
        /// Ends access to the backup and cleans up any created/extracted resources.
        /// </summary>
        public void EndAccessInBackup() {
            if (this.Accessor != null) {
                this.Accessor.EndAccess(this.KeepExtractedFiles);
            }
        }

        #endregion

        #region Protected Methods (overrides to guest absraction)

        protected override void PerformMount(bool readOnly, bool allowNoPartitions) {

            // Extracts to the desktop and always deletes the extracted files when access ends.
            Path[] extractedPaths =
                this.BeginAccessInBackup(
                    false,
                    Path.FromString(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)),
                    false
                );

            // do not continue to mount in these cases: nothing was extracted (reinstate will not yield anything)
            if (extractedPaths == null || extractedPaths.Length == 0) {
                return;
            }

            // now just run the mounting process
            base.PerformMount(readOnly, allowNoPartitions);
        }

        /// <summary>
        /// Unmount comes before cleanup, because a mounted extracted file cannot be deleted.
        /// </summary>
        protected override void PerformUnmount(bool force) {

            // Perform the actual unmount of the consumed volume.
            base.PerformUnmount(force);

            // Clean up the extracted file (if we can since the drive may be held by Explorer).
            this.EndAccessInBackup();
        }
        #endregion

        /// <summary>
        /// The catalogue is read only the first time; the job fields are then cached for later
        /// retries. Any failure is added to the message instead of being thrown, so the error
        /// dialog still shows.
        /// </summary>
        private string GetBackupDetails() {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(MountableDriveInBackup.lsDetails_Title);
            try {
                // Assume any issues preparing the catalogue would be resolved by the user supplying an alternate backup location.
                if (this.jobName == null) {
                    using (FileCatalogue.FileCatalogue catalogue = new WelmeVio.FileCatalogue.FileCatalogue(this.CatalogueFullPath.LogicalPath, false)) {
                        // Opening may prompt for the catalogue password again while the error is
                        // being reported.
                        catalogue.Open(this.PasswordPrompter);
                        this.jobName = catalogue.JobName;
                        this.jobLabel = catalogue.Label;
                        this.jobLocationDesc = this.DescribeBackupLocation(catalogue);
                    }
                }

                sb.AppendLine(string.Format(MountableDriveInBackup.lsDetails_JobName, this.jobName));
                sb.AppendLine(string.Format(MountableDriveInBackup.lsDetails_BackupLabel, this.jobLabel));
                sb.AppendLine(string.Format(MountableDriveInBackup.lsDetails_BackupLocation, this.jobLocationDesc));
                sb.AppendFormat(MountableDriveInBackup.lsDetails_FileInBackup, this.PathInBackup.LogicalPath);

            }
            catch (Exception exc) {
                // (Some of) this information could not be gathered
                sb.AppendLine(exc.Message);
            }

            return sb.ToString();
        }

        private string DescribeBackupLocation(FileCatalogue.FileCatalogue catalogue) {
            string locDesc = "";

            if (catalogue != null) {
                WelmeVio.FileCatalogue.IBackupDestinationForFileCatalogues backupDestination = catalogue.BackupDestination;
                if (backupDestination != null) {
                    if (backupDestination is IContainerDestination) {
                        locDesc = (backupDestination as IContainerDestination).ContainerPath;
                    }
                    else {

                        // A wrapper hides the real destination type, so it is unwrapped one level
                        // before the type checks.
                        if (backupDestination is DecoratedDestination) {  // the catalogue api implementation may present the destination with other interfaces, like ECASD
                            backupDestination = backupDestination.InnerDestination;
                        }

                        if (backupDestination is RsyncServer) {
                            locDesc = (backupDestination as RsyncServer).RemotePath.NativePath;
                        }
                        else if (backupDestination is FTPServer) {
                            locDesc = (backupDestination as FTPServer).URL;
                        }
                        else if (backupDestination is DirectTapeDrive) {
                            locDesc = (backupDestination as DirectTapeDrive).DriveName;
                        }
                        else if (backupDestination is ISCSI) {
                            locDesc = (backupDestination as ISCSI).DisplayPath;
                        }
                        else if (backupDestination is IBackupDestinationWithDestinationPath) {
                            locDesc = (backupDestination as IBackupDestinationWithDestinationPath).DestinationPath;
                        }
                        else {
                            locDesc = backupDestination.ToString();
                        }

                    }
                }

                // For libvirt backups the catalogue location is appended to the destination
                // description.
                if (catalogue.BackupSummary != null &&
                    catalogue.BackupSummary.BackupEngineType == BackupEngineType.LibvirtPlugin) {
                    locDesc += catalogue.BackupLocation;
                }
            }
            return locDesc;
        }

        #region inner members
        [NonSetting]
        private Path catalogueFullPath;

        [NonSetting]
        private IWin32Window owner;

        [NonSetting]
        private Path[] virtualDisks;

        [NonSetting]
        private DriveVolumeInfo[] hostVolumes;

        [NonSetting]
        private HyperVGuest guest;

        [NonSetting]
        private IGetCancelProperty iCancelUI;

        [NonSetting]
        private BackupEngineType backupType;

        [NonSetting]
        AccessFileInBackup accessor;

        [NonSetting]
        CataloguePasswordPrompter passwordPrompter;

        [NonSetting]
        ISaveFileAsPrompter saveFilePrompter;

        [NonSetting]
        private string jobName;

        [NonSetting]
        private string jobLabel;

        [NonSetting]
        private string jobLocationDesc;

        [NonSetting]
        Path pathInBackup;

        [NonSetting]
        bool keepExtractedFiles;
        #endregion //inner members
    }
}
