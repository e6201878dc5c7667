using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Restore.RestoreDestination.Controls;
using WelmeVio.Traverser;
using FileInfo = WelmeVio.Traverser.FileInfo;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// The restore engine of one backup: holds the selections, the tasks made from them, where
    /// they go (RestoreDestination) and how (overwrite, streams, times), runs them with Restore()
    /// and reports every step through its events. Each backup engine has its own kind
    /// (file copy, zip, rsync, mailbox...), made by RestorerFactory.
    /// </summary>
    public abstract class Restorer
    {
        [LocalizedSetting]
        static string lsOriginalLocation = "Original location";
        [LocalizedSetting]
        static string lsAlternatePath = "Alternate path";
        [LocalizedSetting]
        static string lsAlternateServer = "Alternate server";

        static Restorer()
        {
            LocalizedSettings.Load(typeof(Restorer));
        }

        #region Fields
        protected RestoreSelections selections;
        protected RestoreTask[] tasks;
        protected CancelManager cancelManager = new CancelManager();
        protected bool deleteExisting;
        protected bool overwriteExistingFiles = true;
        protected bool restoreNewerFilesOnly;
        IRestoreDestination restoreDestination = new OriginalRestoreDestination();
        Maybe<string> password = Maybe<string>.Nothing;
        bool rebootRequired;
        #endregion

        protected Restorer(RestoreSelections selections)
        {
            this.selections = selections;
            CopyTimeStamps = true;
            CopyAttributes = true;
            ReparsePointAction = Options.ReparsePointActionEnum.SkipAndWarn;
        }

        #region Events
        public event Action<RestoreTask> StartTask;
        public event Action<RestoreTask, TreeReplicator.TaskOutcome> EndTask;
        public event Action RestoreCompleted;
        public event Action<Path, ulong> FileRestoring;
        public event Action<Path, ulong> FileRestored;
        public event Action<IDictionary<Path, ulong>> FilesRestored;
        public event Action<ulong> RestoringOngoing;
        public event Action<ulong> DownloadOngoing;
        public event Action<int, ulong> AddToTotals;
        public event Action<string> LogMessage;
        public event Action<Path, RestoreError> Error;
        public event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStart;
        public event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStop;
        public event EventHandler<RestoreManager.ServiceEventArgs> ServiceStarted;
        public event EventHandler<RestoreManager.ServiceEventArgs> ServiceStopped;
        public event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStartError;
        public event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStopError;
        public event EventHandler<VssComponentVisitorArgs> VssComponentRestore;
        public event ZipRestorer.ChangeMediumHandler ChangeBackupMediumEvent;
        #endregion

        #region Properties
        public RestoreSelections Selections { get { return selections; } }

        public FileCatalogue.FileCatalogue Catalogue { get { return selections.Traverser.FileCatalogue; } }

        public BackupLocationInfo BackupLocationInfo { get { return Catalogue.BackupLocationInfo; } }

        /// <summary>
        /// The backup location itself (a BackupDestination for the checks that test it).
        /// </summary>
        public object DestinationContext { get { return Catalogue.BackupDestination; } }

        public string BackupDescription
        {
            get { return string.Format("{0} ({1})", Catalogue.JobName, Catalogue.Label); }
        }

        /// <summary>
        /// Setting the destination tells every task, so their descriptions follow it.
        /// </summary>
        public IRestoreDestination RestoreDestination
        {
            get { return restoreDestination; }
            set
            {
                restoreDestination = value;
                foreach (RestoreTask task in Tasks)
                {
                    task.UpdateRestorer(this);
                    (task as PathBasedRestoreTask)?.UpdateOriginalToDescription(this);
                }
            }
        }

        /// <summary>
        /// A restorer that runs first and whose output this one works from (the PSTs of a
        /// mailbox restore, the CSV backups in a Windows image).
        /// </summary>
        public Restorer InnerRestorer { get; set; }

        /// <summary>
        /// Renames each restored file name (e.g. to keep an older version beside the current one);
        /// null keeps the names.
        /// </summary>
        public Func<Path.Component, Path.Component> FileRenamer { get; set; }

        /// <summary>
        /// The passwords of an encrypted backup; each one set is added, the last one set is tried
        /// first by the engines that take only one.
        /// </summary>
        public Maybe<string> Password
        {
            get { return password; }
            set { password = value; }
        }

        public string BitLockerPassword { get; set; }

        /// <summary>
        /// Whether the backup lies on a BitLocker volume that is locked, so its password must be
        /// asked for before restoring.
        /// </summary>
        public virtual bool PromptForBitLockerPassword { get { return false; } }

        public bool DeleteExisting { get { return deleteExisting; } set { deleteExisting = value; } }
        public bool OverwriteExistingFiles { get { return overwriteExistingFiles; } set { overwriteExistingFiles = value; } }
        public bool RestoreNewerFilesOnly { get { return restoreNewerFilesOnly; } set { restoreNewerFilesOnly = value; } }
        public bool RestoreNtfsStreams { get; set; }
        public virtual bool CanRestoreNtfsStreams { get { return Catalogue.BackupNtfsStreams; } }
        public bool CopyTimeStamps { get; set; }
        public bool CopyAttributes { get; set; }
        public bool DryRun { get; set; }
        public bool TakeOwnership { get; set; }
        public string NewOwnerName { get; set; }
        public bool IsReconstruction { get; set; }
        public Options.ReparsePointActionEnum ReparsePointAction { get; set; }

        public bool RebootRequired { get { return rebootRequired; } protected set { rebootRequired = value; } }

        public RestoreTask[] Tasks
        {
            get
            {
                if (tasks == null)
                    tasks = GetTasks();
                return tasks;
            }
        }

        /// <summary>
        /// Each file the selections pick in the catalogue, with its catalogued details.
        /// </summary>
        public IEnumerable<KeyValuePair<Path, FileInfo>> SelectedFilesAndFileInfos
        {
            get
            {
                return SelectedItems(x => x.GetAllFilesAndFileInfos(true));
            }
        }

        /// <summary>
        /// Whether the files must be copied out of the backup (false where the engine puts them
        /// back itself, e.g. a mailbox import).
        /// </summary>
        public virtual bool ExtractionRequired { get { return true; } }

        /// <summary>
        /// Whether the selection filter works on paths in the backup rather than original paths.
        /// </summary>
        protected virtual bool FilterRequiresBackupPath { get { return false; } }

        /// <summary>
        /// Whether the backup catalogue the restore reads is a temporary copy.
        /// </summary>
        protected abstract bool backupCataloguePathIsTemporary { get; }

        /// <summary>
        /// Walks the backup itself (the backup folder, archive, remote share...).
        /// </summary>
        public abstract Traverser.Traverser BackupLocationTraverser { get; }

        /// <summary>
        /// What GetRestoreSize counts in each selected catalogue folder.
        /// </summary>
        protected virtual Func<Traverser.Traverser, IEnumerable<KeyValuePair<Path, FileInfo>>> ItemEnumeratorForRestoreSizeCalculator
        {
            get { return x => x.GetAllFilesAndFileInfos(true); }
        }
        #endregion

        #region Abstract and overridable steps
        public abstract bool TestConnection(out IEnumerable<string> errorDetails);

        protected abstract RestoreTask[] GetTasks();

        protected abstract void DoRestore(IVssRestoreManager vssRestoreManager);

        protected virtual void PreRestoreHook()
        {
        }

        protected virtual void PostRestoreHook()
        {
        }

        /// <summary>
        /// The VSS manager of this restore: what the selected writers' components hold, with the
        /// services they name stopped and started around it.
        /// </summary>
        protected virtual IVssRestoreManager CreateVssRestoreManager()
        {
            return new VssRestoreManager(selections.VssSelections, Catalogue);
        }
        #endregion

        #region Restore
        /// <summary>
        /// Runs the restore between its hooks with the selected writers told before and after,
        /// then reports each VSS component's outcome and that the restore completed. The files an
        /// inner restorer brings back first are added to the totals.
        /// </summary>
        public void Restore()
        {
            if (InnerRestorer != null)
            {
                int innerItems;
                ulong innerBytes = InnerRestorer.GetRestoreSize(out innerItems);
                AddToTotals?.Invoke(innerItems, innerBytes);
            }

            IVssRestoreManager vssRestoreManager = CreateVssRestoreManager();
            vssRestoreManager.AttemptingServiceStart += (s, e) => AttemptingServiceStart?.Invoke(this, e);
            vssRestoreManager.AttemptingServiceStop += (s, e) => AttemptingServiceStop?.Invoke(this, e);
            vssRestoreManager.ServiceStarted += (s, e) => ServiceStarted?.Invoke(this, e);
            vssRestoreManager.ServiceStopped += (s, e) => ServiceStopped?.Invoke(this, e);
            vssRestoreManager.ServiceStartError += (s, e) => ServiceStartError?.Invoke(this, e);
            vssRestoreManager.ServiceStopError += (s, e) => ServiceStopError?.Invoke(this, e);

            PreRestoreHook();
            try
            {
                vssRestoreManager.StopServices();
                try
                {
                    DoRestore(vssRestoreManager);
                }
                finally
                {
                    vssRestoreManager.FinaliseRestoreAtRebootActions();
                    if (vssRestoreManager.RebootRequired)
                        RebootRequired = true;
                    vssRestoreManager.StartServices();
                }
                vssRestoreManager.VisitComponents((s, e) => VssComponentRestore?.Invoke(this, e));
            }
            finally
            {
                PostRestoreHook();
            }
            RestoreCompleted?.Invoke();
        }

        /// <summary>
        /// The bytes and the number of items the selections restore.
        /// </summary>
        public virtual ulong GetRestoreSize(out int items)
        {
            items = 0;
            ulong size = 0;
            foreach (var kvp in SelectedItems(ItemEnumeratorForRestoreSizeCalculator))
            {
                items++;
                size += kvp.Value.Size;
            }
            return size;
        }

        /// <summary>
        /// The items of each selected path in the catalogue: what the enumerator gives of a
        /// selected folder, or the selected file itself.
        /// </summary>
        protected IEnumerable<KeyValuePair<Path, FileInfo>> SelectedItems(Func<Traverser.Traverser, IEnumerable<KeyValuePair<Path, FileInfo>>> enumerator)
        {
            foreach (var selection in selections.GetPathSelections())
            {
                bool found = false;
                foreach (var directory in selections.Traverser.LookupDirectory(selection.Path))
                {
                    found = true;
                    foreach (var kvp in enumerator(directory))
                        yield return kvp;
                }
                if (found)
                    continue;
                foreach (var fileInfo in selections.Traverser.LookupFile(selection.Path))
                    yield return new KeyValuePair<Path, FileInfo>(selection.Path, fileInfo);
            }
        }
        #endregion

        #region Destinations and options
        public virtual RestoreDestinationType[] GetRestoreDestinationTypes()
        {
            return new RestoreDestinationType[] { RestoreDestinationType.OriginalLocation, RestoreDestinationType.AlternatePath };
        }

        public virtual string GetRestoreDestinationTypeName(RestoreDestinationType restoreDestinationType)
        {
            switch (restoreDestinationType)
            {
                case RestoreDestinationType.OriginalLocation:
                    return lsOriginalLocation;
                case RestoreDestinationType.AlternatePath:
                    return lsAlternatePath;
                default:
                    return lsAlternateServer;
            }
        }

        public virtual IRestoreDestinationControl GetRestoreDestinationControl(RestoreDestinationType restoreDestinationType)
        {
            switch (restoreDestinationType)
            {
                case RestoreDestinationType.OriginalLocation:
                    return new OriginalRestoreDestinationControl();
                case RestoreDestinationType.AlternatePath:
                    return new SpecificPathDestinationControl();
                default:
                    return new EmptyRestoreDestinationControl();
            }
        }

        public virtual Control GetRestoreOptionsControl()
        {
            return new Control();
        }
        #endregion

        #region Cancelling
        public void RegisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.RegisterCanceller(canceller);
        }

        public void UnregisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.UnregisterCanceller(canceller);
        }

        public bool Cancelled { get { return cancelManager.Cancelled; } }
        #endregion

        #region Raising events
        protected void OnStartTask(RestoreTask task)
        {
            StartTask?.Invoke(task);
        }

        protected void OnEndTask(RestoreTask task, TreeReplicator.TaskOutcome outcome)
        {
            EndTask?.Invoke(task, outcome);
        }

        protected void OnFileRestoring(Path path, ulong size)
        {
            FileRestoring?.Invoke(path, size);
        }

        protected void OnFileRestored(Path path, ulong size)
        {
            FileRestored?.Invoke(path, size);
        }

        protected void OnFilesRestored(IDictionary<Path, ulong> restoredFiles)
        {
            FilesRestored?.Invoke(restoredFiles);
        }

        /// <summary>
        /// An item other than a file (a mailbox, a PST) being restored.
        /// </summary>
        protected void OnItemRestoring(Path path, ulong size)
        {
            OnFileRestoring(path, size);
        }

        protected void OnItemRestored(Path path, ulong size)
        {
            OnFileRestored(path, size);
        }

        protected void OnRestoringOngoing(ulong size)
        {
            RestoringOngoing?.Invoke(size);
        }

        protected void OnDownloadOngoing(ulong size)
        {
            DownloadOngoing?.Invoke(size);
        }

        protected void OnLogMessage(string message)
        {
            LogMessage?.Invoke(message);
        }

        protected void OnError(RestoreError error)
        {
            OnError(Path.Empty, error);
        }

        protected void OnError(Path path, RestoreError error)
        {
            Error?.Invoke(path, error);
        }

        protected void OnChangeBackupMedium(ChangeMediumEventArgs e)
        {
            ChangeBackupMediumEvent?.Invoke(this, e);
        }

        /// <summary>
        /// A replicator error of one path, passed on as a restore error of that path.
        /// </summary>
        protected void HandleErrorEntry(TreeReplicator.ErrorEventType eventType, Path path1, Maybe<Path> mPath2, int errorCode)
        {
            OnError(path1, new RestoreErrors.FileReplicationRestoreError(eventType, errorCode));
        }
        #endregion
    }
}
