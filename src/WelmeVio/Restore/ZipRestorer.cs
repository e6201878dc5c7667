using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupVerification;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// Restores from a zip archive of the zip engine: the archive is opened from wherever it lies
    /// (file, tape, FTP...) and each selected folder or file is found through the catalogue and
    /// unzipped to its restore path.
    /// </summary>
    public abstract class ZipRestorer : PathBasedRestorer
    {
        public delegate void ChangeMediumHandler(object sender, ChangeMediumEventArgs e);

        [LocalizedSetting]
        static string lsInsertMedium = "Please attach {0} holding the backup '{1}'.";

        static ZipRestorer()
        {
            LocalizedSettings.Load(typeof(ZipRestorer));
        }

        protected IPasswordPrompter<CatalogueID> passwordPrompter;
        protected FileCatalogueTraverser backupTraverser;
        protected bool auxZipDetected;
        protected AuxiliaryZipRead auxZip;
        IVssRestoreManager currentVssRestoreManager;

        protected ZipRestorer(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
            : base(selections, false)
        {
            this.passwordPrompter = passwordPrompter;
            this.backupTraverser = selections.Traverser;
        }

        /// <summary>
        /// An item the archive could not give back (a verification or restore failure).
        /// </summary>
        public event Action<ZipFile.UnzipErrorInfo> OnUnzipError;

        /// <summary>
        /// The catalogue traverser the archive's items are found through.
        /// </summary>
        public virtual void SetBackupLocation(FileCatalogueTraverser fcTrav)
        {
            backupTraverser = fcTrav;
        }

        public override Traverser.Traverser BackupLocationTraverser
        {
            get { return new FilesystemTraverser(BackupRoot); }
        }

        protected override bool backupCataloguePathIsTemporary
        {
            get { return false; }
        }

        protected abstract Stream OpenStream();

        protected abstract ZipFile OpenZipFile(Stream stream);

        /// <summary>
        /// The medium (drive, cartridge, tape) the backup was written to, to ask for it by name.
        /// </summary>
        protected abstract GenericMedium getExpectedMedium(BackupLocationInfo backupLocationInfo, string label);

        /// <summary>
        /// Whether the archive can be reached where the catalogue says it is.
        /// </summary>
        protected virtual bool CheckIsBackupAttached(BackupLocationInfo backupLocationInfo, string label)
        {
            var traverser = BackupLocationTraverser;
            return traverser.FileExists() || traverser.DirectoryExists();
        }

        #region Unzip events
        protected virtual void HandleStartFile(Path path, UInt64 size)
        {
            OnFileRestoring(RestorePathFromOriginalPath(path), size);
        }

        protected virtual void HandleEndFile(ZipFile.EndUnzipFileInfo info)
        {
            HandleEnd(info.OriginalPath, info.Success);
            if (info.Success)
                OnFileRestored(info.DestinationPath, info.FileSize);
            else
                HandleUnzipError(info.OriginalPath, info.OptionalErrorDetails);
        }

        /// <summary>
        /// A file that failed fails the VSS component holding it.
        /// </summary>
        protected void HandleEnd(Path originalPath, bool success)
        {
            if (!success && currentVssRestoreManager != null)
                currentVssRestoreManager.SetFileFailed(originalPath);
        }

        protected void HandleUnzipError(Path originalPath, Exception error)
        {
            OnError(originalPath, new UnzipError(error));
        }

        void HandleUnzipError(ZipFile.UnzipErrorInfo info)
        {
            OnUnzipError?.Invoke(info);
            if (!info.IsFile)
                OnError(info.OriginalPath, new UnzipError(info.InnerException));
        }
        #endregion

        protected override void DoRestore(IVssRestoreManager vssRestoreManager)
        {
            currentVssRestoreManager = vssRestoreManager;
            if (!CheckIsBackupAttached(BackupLocationInfo, Catalogue.Label))
            {
                var medium = getExpectedMedium(BackupLocationInfo, Catalogue.Label);
                var args = new ChangeMediumEventArgs(Catalogue.Label, string.Format(lsInsertMedium, medium, Catalogue.Label));
                OnChangeBackupMedium(args);
                if (args.Ignore)
                {
                    foreach (RestoreTask task in Tasks)
                    {
                        OnStartTask(task);
                        OnEndTask(task, TreeReplicator.TaskOutcome.Cancelled);
                    }
                    return;
                }
            }

            using (Stream stream = OpenStream())
            using (ZipFile zipFile = OpenZipFile(stream))
            {
                foreach (string password in Password)
                    zipFile.Password = password;
                zipFile.DryRun = DryRun;
                zipFile.RegisterCanceller(cancelManager);
                // The zip raises StartUnzipFile twice for each file: with its original path as it
                // takes the entry, then with its restore path as it writes it; the first one is
                // passed on, as the original path HandleStartFile maps.
                Path startedFile = null;
                zipFile.StartUnzipFile += path =>
                {
                    if (startedFile == null)
                        HandleStartFile(startedFile = path, 0);
                };
                // A file the overwrite options skip ends without a path: it is not restored.
                zipFile.EndUnzipFile += info =>
                {
                    startedFile = null;
                    if (!info.Success || !info.DestinationPath.IsEmpty)
                        HandleEndFile(info);
                };
                zipFile.OnUnzipError += HandleUnzipError;

                var extractInfo = new ExtractInfo(RestorePathFromOriginalPath, vssRestoreManager);
                extractInfo.OverwriteExisting = overwriteExistingFiles;
                extractInfo.UpdateOnly = restoreNewerFilesOnly;
                extractInfo.RestoreNTFSStreams = RestoreNtfsStreams;
                extractInfo.TakeOwnership = TakeOwnership;

                foreach (PathBasedRestoreTask task in Tasks)
                {
                    OnStartTask(task);
                    var outcome = TreeReplicator.TaskOutcome.Succeeded;
                    try
                    {
                        // A file is taken from its folder's entries, filtered down to itself.
                        var taskPath = task.Path;
                        var lookupPath = task.IsDirectory ? taskPath : taskPath.Parent;
                        bool found = false;
                        foreach (var directory in backupTraverser.LookupDirectory(lookupPath))
                        {
                            found = true;
                            var traverser = task.IsDirectory ? directory
                                : new FilterTraverser(new FilePathFilter(p => p == taskPath), directory);
                            zipFile.UnzipUsingCatalogue(new[] { traverser }, extractInfo);
                        }
                        if (!found)
                        {
                            OnError(task.Path, new UnzipError(new PathNotFoundInBackupException(task.Path)));
                            outcome = TreeReplicator.TaskOutcome.Failed;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnError(task.Path, new UnzipError(ex));
                        outcome = TreeReplicator.TaskOutcome.Failed;
                    }
                    if (cancelManager.Cancelled)
                        outcome = TreeReplicator.TaskOutcome.Cancelled;
                    if (outcome != TreeReplicator.TaskOutcome.Succeeded)
                        vssRestoreManager.SetDirectoryFailed(task.Path);
                    OnEndTask(task, outcome);
                }
            }
            currentVssRestoreManager = null;
        }

        /// <summary>
        /// A test restore (dry run): each entry of the selected paths is read out of the archive
        /// and checked, nothing is written. Without a verification selection, every path the
        /// restorer was given.
        /// </summary>
        public void Verify(VerificationSelections verificationSelections)
        {
            DryRun = true;
            var selected = verificationSelections?.FileSelections?.Where(s => s.IsInclude).ToList();
            if (selected != null && selected.Count > 0)
            {
                var verifyTasks = new List<RestoreTask>();
                foreach (var selection in selected)
                {
                    var task = new PathBasedRestoreTask(Path.FromString(selection.Path), selection.IsDirectory, this);
                    task.UpdateOriginalToDescription(this);
                    verifyTasks.Add(task);
                }
                tasks = verifyTasks.ToArray();
            }
            Restore();
        }

        public override bool TestConnection(out IEnumerable<string> errorDetails)
        {
            errorDetails = new string[0];
            return CheckIsBackupAttached(BackupLocationInfo, Catalogue.Label);
        }
    }
}
