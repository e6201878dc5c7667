/*
 * Drives the mount-image wizard's choice of backup source. A drive letter or a typed path is
 * turned into a search through MountToolConfiguration.UIInstance, and listeners are told through
 * events when a search starts, which backups were found and which were corrupted. Drive letters
 * offered to the wizard come from MainFormController minus a local reservation list, and changes
 * from either side are re-published through DriveLettersAvailableChanged. Restore destination type
 * and path are stored values that raise their own change events when set. Reset clears the
 * reservations, the found backups and the selections so a new run starts as a local-drive search.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using WelmeVio.BA.DiscoverBackup;
using WelmeVio.IO;
using WelmeVio.Traverser;

using MountToolLib;
using MountToolLib.Information;
using MountToolUI.MountedDrive;


namespace MountToolUI.MountImageWizard
{
    /// <summary>
    /// Carries one search result to AvailableSnapshotsChanged listeners; it keeps the array
    /// reference as passed, so the getter returns the controller's own array rather than a copy.
    /// </summary>
    public class AvailableSnapshotsChangedEventArgs : EventArgs
    {
        private IBackupInformation[] availableSnapshots;
        private string path;
        private int numBackupsSkipped;

        public AvailableSnapshotsChangedEventArgs(IBackupInformation[] availableSnapshots, string snapshotPath, int numBackupsSkipped)
        {
            this.availableSnapshots = availableSnapshots;
            this.path = snapshotPath;
            this.numBackupsSkipped = numBackupsSkipped;
        }

        public IBackupInformation[] AvailableSnapshots
        {
            get { return this.availableSnapshots; }
        }

        /// <summary>
        /// Holds the drive letter's text after a drive search, the path as given after a path
        /// search, and an empty string after ClearPathSelection.
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }

        public int NumBackupsSkipped
        {
            get { return this.numBackupsSkipped; }
        }
    }

    /// <summary>
    /// Hands the corrupted-backup map from a drive search to CorruptedBackupsDetected listeners;
    /// each key is a backup location and its value the exception recorded for it.
    /// </summary>
    public class CorruptedBackupsEventsArgs : EventArgs
    {
        private Dictionary<IBackupLocationProperties, Exception> corruptedBackups;

        public CorruptedBackupsEventsArgs(Dictionary<IBackupLocationProperties, Exception> corruptedBackups)
        {
            this.corruptedBackups = corruptedBackups;
        }

        public Dictionary<IBackupLocationProperties, Exception> CorruptedBackups
        {
            get { return this.corruptedBackups; }
        }
    }

    public class MountImageWizardController
    {
        #region members
        /// <summary>
        /// Limit written to MaxRestorePoints before each drive-letter search in SetDriveLetter;
        /// SearchAllBackups overwrites it with 0 before repeating a search.
        /// </summary>
        public const int HAMSTRUNG_MAX_RESTORE_POINTS = 15;

        private MainFormController mainFormController;
        private List<IMountableDrive> drivesToMount = new List<IMountableDrive>();
        /// <summary>
        /// Letters this wizard has claimed; ReserveDriveLetter adds without checking, so a letter
        /// can appear twice, and every list handed out as available is filtered against it.
        /// </summary>
        private List<DriveLetter> driveLettersReserved = new List<DriveLetter>();
        private string pathToNetworkVHD;
        private DriveLetter driveLetter;
        /// <summary>
        /// Starts as an empty array; each search and ClearPathSelection replace the whole array.
        /// </summary>
        private IBackupInformation[] availableBackups = new IBackupInformation[0];
        private IBackupInformation hostSnapshot;
        private IBackupInformation selectedSnapshot;
        /// <summary>
        /// Chooses which search SearchAllBackups repeats: specifiedPath reruns SetPathToVHD, and
        /// any other value falls back to the drive letter if one is set.
        /// </summary>
        private SnapshotLocationType snapshotLocationType = SnapshotLocationType.localDrive;
        private RestoreDestinationType restoreDestinationType;
        private List<IMountableDrive> drivesToExport = new List<IMountableDrive>();
        private Path restoreDestinationPath = Path.Empty;
        #endregion

        public event EventHandler BackupSearchStarted;

        public event EventHandler<CorruptedBackupsEventsArgs> CorruptedBackupsDetected;

        public event EventHandler<AvailableSnapshotsChangedEventArgs> AvailableSnapshotsChanged;

        public event EventHandler<DriveLettersAvailableChangedEventArgs> DriveLettersAvailableChanged;

        public event EventHandler RestoreDestinationTypeChanged;

        public event EventHandler restoreDestinationPathChanged;

        #region Constructors
        public MountImageWizardController(MainFormController mountedDriveController)
        {
            this.mainFormController = mountedDriveController;
            // Forwards the main form's drive-letter changes through
            // mountedDriveController_DriveLettersAvailableChanged, which removes local
            // reservations before re-raising.
            this.mainFormController.DriveLettersAvailableChanged += new EventHandler<DriveLettersAvailableChangedEventArgs>(mountedDriveController_DriveLettersAvailableChanged);
        }
        #endregion

        #region Properties
        public string[] ExecutionKeys { get { return this.mainFormController.GetExecutionKeys(); } }

        public RestoreDestinationType RestoreDestinationType
        {
            get { return this.restoreDestinationType; }
            set
            {
                this.restoreDestinationType = value;
                this.OnRestoreDestinationTypeChanged();
            }
        }

        public Path RestoreDestinationPath
        {
            get { return this.restoreDestinationPath; }
            set
            {
                this.restoreDestinationPath = value;
                this.OnRestoreDestinationPathChanged();
            }
        }

        public IBackupInformation[] AvailableSnapshots { get { return this.availableBackups; } }

        public IBackupInformation HostSnapshot
        {
            get { return this.hostSnapshot; }
            set { this.hostSnapshot = value; }
        }

        public IBackupInformation SelectedSnapshot
        {
            get { return this.selectedSnapshot; }
            set { this.selectedSnapshot = value; }
        }

        public MountType mountType
        {
            get { return this.mainFormController.MountType; }
        }

        public SnapshotLocationType SnapshotLocationType { get { return this.snapshotLocationType; } }

        public MainFormController MainFormController
        {
            get { return this.mainFormController; }
            set { this.mainFormController = value; }
        }
        #endregion

        #region Public Methods
        public void AddKnownBackups(KnownBackups knownBackups)
        {
            this.MainFormController.KnownBackups.Add(knownBackups);
        }

        /// <summary>
        /// Drops every subscriber of AvailableSnapshotsChanged and DriveLettersAvailableChanged, so
        /// views must subscribe again after a reset; the other events, driveLetter and the restore
        /// destination are left as they were.
        /// </summary>
        public void Reset()
        {
            this.AvailableSnapshotsChanged = null;
            this.DriveLettersAvailableChanged = null;

            this.driveLettersReserved.Clear();
            this.availableBackups = new IBackupInformation[0];
            this.snapshotLocationType = SnapshotLocationType.localDrive;
            this.hostSnapshot = null;
            this.selectedSnapshot = null;
            this.pathToNetworkVHD = null;
        }

        public bool MountAllDrives(IWin32Window owner, params IMountableDrive[] mountableDrives)
        {
            return this.mainFormController.MountDrives(owner, mountableDrives);
        }

        public List<DriveLetter> GetDrivesWithSnapshots(bool searchRemovableMedia)
        {
            return this.mainFormController.GetDrivesWithSnapshots(searchRemovableMedia);
        }

        /// <summary>
        /// Adds the letter and raises DriveLettersAvailableChanged with the recomputed list;
        /// reserving the same letter twice stores it twice.
        /// </summary>
        public void ReserveDriveLetter(DriveLetter driveLetter)
        {
            this.driveLettersReserved.Add(driveLetter);
            this.OnDriveLettersAvailableChanged(this, this.GetAvailableDriveLetters());
        }

        /// <summary>
        /// Swaps one reservation for another: List.Remove drops only the first matching entry and
        /// does nothing if the letter was not reserved, then the new letter is reserved and the
        /// event is raised once.
        /// </summary>
        public void ReserveDriveLetter(DriveLetter driveLetter, DriveLetter driveLetterToRelease)
        {
            this.driveLettersReserved.Remove(driveLetterToRelease);
            this.ReserveDriveLetter(driveLetter);
        }

        public void ResetReservedDriveLetters()
        {
            this.driveLettersReserved.Clear();
            this.OnDriveLettersAvailableChanged(this, this.GetAvailableDriveLetters());
        }

        /// <summary>
        /// Asks MainFormController for free letters on each call and filters out the reservations;
        /// no result is cached.
        /// </summary>
        public List<DriveLetter> GetAvailableDriveLetters()
        {
            return this.GetUnreservedDriveLetters(this.mainFormController.GetAvailableDriveLetters());
        }

        public DriveLetter GetDriveLetter()
        {
            return this.driveLetter;
        }

        /// <summary>
        /// Selecting a drive switches the location type to localDrive, applies the 15-restore-point
        /// limit and runs the search at once, so listeners receive events during this call.
        /// </summary>
        public void SetDriveLetter(DriveLetter driveLetter)
        {
            this.driveLetter = driveLetter;
            this.snapshotLocationType = SnapshotLocationType.localDrive;

            MountToolConfiguration.UIInstance.MaxRestorePoints = HAMSTRUNG_MAX_RESTORE_POINTS;
            this.SearchForAvailableBackups();
        }

        /// <summary>
        /// Event order is BackupSearchStarted, then CorruptedBackupsDetected only when the map is
        /// non-null and non-empty, then AvailableSnapshotsChanged with the drive letter's text as
        /// path and the skipped count returned by the search.
        /// </summary>
        private void SearchForAvailableBackups()
        {
            this.OnBackupSearchStarted();

            int numBackupsSkipped;
            Dictionary<IBackupLocationProperties, Exception> corruptedBackups;

            this.availableBackups = MountToolConfiguration.UIInstance.GetAvailableBackups(this.driveLetter, this.SnapshotType, out numBackupsSkipped, out corruptedBackups).ToArray();
            if (corruptedBackups != null && corruptedBackups.Count > 0)
                this.OnCorruptedBackupsDetected(corruptedBackups);
            this.OnAvailableSnapshotsChanged(this.availableBackups, this.driveLetter.ToString(), numBackupsSkipped);
        }

        public void SearchAllBackups()
        {
            // Repeats the last search, by path or by drive letter, with a limit of 0; does nothing
            // when no location is selected.
            MountToolConfiguration.UIInstance.MaxRestorePoints = 0;
            // Example: after ClearPathSelection the type is none and driveLetter is null, so
            // neither branch runs and only the limit of 0 is set.
            if (this.snapshotLocationType == SnapshotLocationType.specifiedPath)
                this.SetPathToVHD(this.pathToNetworkVHD);
            else if (this.driveLetter != null)
                this.SearchForAvailableBackups();
        }

        public string GetPathToNetworkVHD()
        {
            return this.pathToNetworkVHD;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Maps the main form's mount type to the search filter: HyperVImage gives VHD, ImageBackup
        /// gives EFS, and every other value gives All.
        /// </summary>
        private SnapshotTypes SnapshotType
        {
            get
            {
                if (this.mountType == MountType.HyperVImage)
                    return SnapshotTypes.VHD;
                if (this.mountType == MountType.ImageBackup)
                    return SnapshotTypes.EFS;
                return SnapshotTypes.All;
            }
        }

        /// <summary>
        /// Stores the path and marks the location as specifiedPath before searching, so a later
        /// SearchAllBackups repeats this path; raises BackupSearchStarted, then
        /// AvailableSnapshotsChanged with the path as given.
        /// </summary>
        public void SetPathToVHD(string path)
        {
            this.pathToNetworkVHD = path;
            this.snapshotLocationType = SnapshotLocationType.specifiedPath;

            this.OnBackupSearchStarted();
            int numBackupsSkipped;
            Dictionary<IBackupLocationProperties, Exception> corruptedBackups;

            this.availableBackups = MountToolConfiguration.UIInstance.GetAvailableBackups(path, this.SnapshotType, out numBackupsSkipped, out corruptedBackups).ToArray();

            this.OnAvailableSnapshotsChanged(this.availableBackups, path, numBackupsSkipped);
        }

        /// <summary>
        /// Leaves no location selected, so the next SearchAllBackups searches nothing; listeners
        /// get an empty array, an empty path and zero skipped.
        /// </summary>
        public void ClearPathSelection()
        {
            this.pathToNetworkVHD = string.Empty;
            this.snapshotLocationType = SnapshotLocationType.none;
            this.driveLetter = null;
            this.availableBackups = new IBackupInformation[0];
            this.OnAvailableSnapshotsChanged(this.availableBackups, string.Empty, 0);
        }

        /// <summary>
        /// Keeps the input order and drops any letter that Contains finds in the reservation list;
        /// for example, available C, E, F with E reserved gives C, F.
        /// </summary>
        private List<DriveLetter> GetUnreservedDriveLetters(List<DriveLetter> allDriveLettersAvailable)
        {
            List<DriveLetter> driveLettersAvailable = new List<DriveLetter>();

            foreach (DriveLetter dl in allDriveLettersAvailable)
            {
                if (!this.driveLettersReserved.Contains(dl))
                    driveLettersAvailable.Add(dl);
            }

            return driveLettersAvailable;
        }

        private void OnBackupSearchStarted()
        {
            if (this.BackupSearchStarted != null)
                this.BackupSearchStarted(this, new EventArgs());
        }

        private void OnCorruptedBackupsDetected(Dictionary<IBackupLocationProperties, Exception> corruptedBackups)
        {
            if (this.CorruptedBackupsDetected != null)
                this.CorruptedBackupsDetected(this, new CorruptedBackupsEventsArgs(corruptedBackups));
        }

        private void OnAvailableSnapshotsChanged(IBackupInformation[] availableSnapshots, string snapshotPath, int numBackupsSkipped)
        {
            if (this.AvailableSnapshotsChanged != null)
                this.AvailableSnapshotsChanged(this, new AvailableSnapshotsChangedEventArgs(availableSnapshots, snapshotPath, numBackupsSkipped));
        }

        private void OnDriveLettersAvailableChanged(object sender, List<DriveLetter> driveLettersAvailable)
        {
            if (this.DriveLettersAvailableChanged != null)
                this.DriveLettersAvailableChanged(sender, new DriveLettersAvailableChangedEventArgs(driveLettersAvailable));
        }

        private void OnRestoreDestinationTypeChanged()
        {
            if (this.RestoreDestinationTypeChanged != null)
                this.RestoreDestinationTypeChanged(this, new EventArgs());
        }

        private void OnRestoreDestinationPathChanged()
        {
            if (this.restoreDestinationPathChanged != null)
                this.restoreDestinationPathChanged(this, new EventArgs());
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Passes the main form's sender through instead of this controller, so handlers see the
        /// original source, while the list they get has this wizard's reservations removed.
        /// </summary>
        private void mountedDriveController_DriveLettersAvailableChanged(object sender, DriveLettersAvailableChangedEventArgs e)
        {
            this.OnDriveLettersAvailableChanged(sender, this.GetUnreservedDriveLetters(e.DriveLettersAvailable));
        }
        #endregion
    }
}
