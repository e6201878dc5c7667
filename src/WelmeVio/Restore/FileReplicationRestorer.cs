using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// Restores a backup of the file copy engine: the files lie in the backup folder under their
    /// original paths and are copied back with the replicator, task by task.
    /// </summary>
    public class FileReplicationRestorer : PathBasedRestorer
    {
        public FileReplicationRestorer(RestoreSelections selections, bool addVolumeRoots)
            : base(selections, addVolumeRoots)
        {
        }

        public override Traverser.Traverser BackupLocationTraverser
        {
            get { return new FilesystemTraverser(BackupRoot); }
        }

        protected override bool backupCataloguePathIsTemporary
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the VSS backup document says which components were backed up (otherwise every
        /// selected component counts as backed up).
        /// </summary>
        protected virtual bool BackupComponentsDocumentGivesComponentBackupStatus
        {
            get { return false; }
        }

        public override bool TestConnection(out IEnumerable<string> errorDetails)
        {
            errorDetails = Enumerable.Empty<string>();
            return BackupLocationTraverser.DirectoryExists();
        }

        /// <summary>
        /// The replicator options of this restore, from the restorer's own settings.
        /// </summary>
        protected Options GetReplicatorOptions(IVssRestoreManager vssRestoreManager)
        {
            var options = new Options();
            options.OverWrite = overwriteExistingFiles;
            options.UpdateOnly = restoreNewerFilesOnly;
            options.DeleteFiles = deleteExisting;
            options.CopyTimeStamps = CopyTimeStamps;
            options.CopyAttributes = CopyAttributes;
            options.DryRun = DryRun;
            options.ReparsePointAction = ReparsePointAction;
            options.UseBackupStreams = RestoreNtfsStreams;
            options.TakeOwnership = TakeOwnership;
            options.NewOwnerName = NewOwnerName;
            options.UseVSS = false;
            foreach (var ts in TranslatedSelections)
                options.MaybeSelections = Maybe<IPathSelections>.Just(ts);
            return options;
        }

        protected override void DoRestore(IVssRestoreManager vssRestoreManager)
        {
            var replicator = new TreeReplicator(GetReplicatorOptions(vssRestoreManager));
            replicator.VssRestoreActionManager = vssRestoreManager;
            replicator.RegisterCanceller(cancelManager);
            replicator.LogEntryText += OnLogMessage;
            replicator.ErrorEntryText += OnLogMessage;
            replicator.ErrorEntry += HandleErrorEntry;
            replicator.FileBackupStarting += (source, destination, size) => OnFileRestoring(destination, size);
            replicator.FileCopied += (sender, e) => OnFileRestored(e.DestinationPath, e.Size);
            replicator.BytesCopiedCurrentFile += OnRestoringOngoing;

            // The replicator keeps one task per source folder: the files picked in one folder
            // share its task, and each of them starts and ends with it.
            var tasksOfBackupPath = new Dictionary<Path, List<PathBasedRestoreTask>>();
            foreach (PathBasedRestoreTask task in Tasks)
            {
                var originalPath = task.IsDirectory ? task.Path : task.Path.Parent;
                Path backupPath;
                try
                {
                    backupPath = BackupPathFromOriginalPath(originalPath);
                }
                catch (PathNotFoundInBackupException)
                {
                    const int ERROR_PATH_NOT_FOUND = 3;
                    OnStartTask(task);
                    OnError(task.Path, new RestoreErrors.FileReplicationRestoreError(TreeReplicator.ErrorEventType.TaskSourceMissing, ERROR_PATH_NOT_FOUND));
                    OnEndTask(task, TreeReplicator.TaskOutcome.Failed);
                    continue;
                }
                List<PathBasedRestoreTask> sharing;
                if (tasksOfBackupPath.TryGetValue(backupPath, out sharing))
                {
                    sharing.Add(task);
                    continue;
                }
                sharing = new List<PathBasedRestoreTask> { task };
                tasksOfBackupPath.Add(backupPath, sharing);
                var restorePath = task.IsDirectory ? RestorePathFromOriginalPath(task.Path) : RestorePathFromOriginalPath(task.Path).Parent;
                replicator.Add(backupPath, restorePath, Maybe<Path>.Nothing, null,
                    () => sharing.ForEach(OnStartTask),
                    outcome =>
                    {
                        foreach (var thisTask in sharing)
                        {
                            if (outcome != TreeReplicator.TaskOutcome.Succeeded)
                                vssRestoreManager.SetDirectoryFailed(thisTask.Path);
                            OnEndTask(thisTask, outcome);
                        }
                    });
            }
            replicator.Replicate(false);
        }
    }
}
