using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using WelmeVio.Activities;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Serialization;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator;

/// <summary>
/// One instance holds a list of tasks and the state of a run. Replicate resets the file and error
/// counts, but not the task list, the hard link tracker, the deduplication flag or the record of
/// ownership attempts, so these carry over if Replicate is called again on the same instance.
/// </summary>
[Serializable]
public class TreeReplicator : ICancelManager
{
    /// <summary>
    /// Text returned by DataDeduplicationRoleIsNotInstalledException.Message. The static
    /// constructor loads it through LocalizedSettings, together with any other field of this type
    /// that has the attribute.
    /// </summary>
    [LocalizedSetting]
    public static string lsInstallDataDeduplicationRole =
        "Some deduplicated files were not restored. If needed, install the Data Deduplication role on this machine.";

    /// <summary>
    /// Runs once, before the type is first used, so the localized message is loaded before any
    /// exception can read it.
    /// </summary>
    static TreeReplicator()
    {
        LocalizedSettings.Load(typeof(TreeReplicator));
    }

    // These are kept on a per-Replicate basis because VSS-created paths may contain timestamps that we don't want
    // to preserve between invocations.
    private List<Path> _invalidPaths;
    /// <summary>
    /// Copied from the catalogue builder together with _invalidPaths at the end of a successful
    /// walk in DoReplicate. A run without catalogue instructions leaves both at their earlier
    /// values.
    /// </summary>
    private bool _invalidPathsTruncated;
    /// <summary>
    /// Set only through the BackupSizeChange setter. Whether it is non-null also decides
    /// MonitorDirectorySizeChange, and so whether directory sizes are measured at all.
    /// </summary>
    private Action<long> backupSizeChange;

    /// <summary>
    /// When set, it is passed to CopyManager.Create. Destination paths inside it have error
    /// reporting switched off while directories are created or reparse points deleted, and it
    /// shapes the destination filter for in-place runs.
    /// </summary>
    private Maybe<ClusterSharedVolumeCollection> csvCollection = Maybe<ClusterSharedVolumeCollection>.Nothing;
    /// <summary>
    /// Optional callback that is given a file's size just before each copy. RequestDiskSpace
    /// ignores its boolean result.
    /// </summary>
    private RequestDiskSpaceHandler diskSpaceRequester;
    /// <summary>
    /// ORed with the copy manager's include filter in DoReplicate. With the default False it adds
    /// nothing to the selection.
    /// </summary>
    private Filter extraFilesFilter = Filter.False;

    /// <summary>
    /// Replaced for each task in DoReplicate by the union of the copy manager's and the restore
    /// action manager's always-copy filters. A match makes a file be copied even when it compares
    /// equal to the destination.
    /// </summary>
    private Filter alwaysCopyFilter = Filter.False;

    /// <summary>
    /// The default manager restores every path in place, defers nothing to reboot and forces no
    /// copies, so a run without VSS restore rules behaves as a plain copy.
    /// </summary>
    private IVssRestoreActionManager vssRestoreActionManager = new DummyRestoreActionManager();

    /// <summary>
    /// Handed to copyManager.BackupComplete at the end of DoReplicate; it stays Nothing unless the
    /// VssBackupReporter setter is used.
    /// </summary>
    private Maybe<IVssBackupReporter> mVssBackupReporter = Maybe<IVssBackupReporter>.Nothing;

    /// <summary>
    /// When present, each run rebuilds the file catalogue from scratch, and the catalogue is copied
    /// to its backup locations after a run that ends without cancellation or an unrecoverable
    /// error.
    /// </summary>
    private Maybe<FileCatalogueBuilder.Instructions> mFileCatalogueBuilderInstructions =
        Maybe<FileCatalogueBuilder.Instructions>.Nothing;

    /// <summary>
    /// Holds a builder only while DoReplicate runs; outside that window the fileCatalogueAdd
    /// helpers find nothing to call.
    /// </summary>
    private Maybe<FileCatalogueBuilderForDirectory> mFileCatalogueBuilder =
        Maybe<FileCatalogueBuilderForDirectory>.Nothing;

    /// <summary>
    /// Each path where taking ownership was tried is stored as true on success or false on failure.
    /// Either entry stops any further attempt on that path for as long as this instance lives.
    /// </summary>
    private Dictionary<Path, bool> attemptedTakeOwnership = new();
    /// <summary>
    /// Shared with every task through Add and with each task's DualTraverser, so one cancel request
    /// reaches all of them. Replicate switches CancelEnabled off around the snapshot phase and
    /// after the walk.
    /// </summary>
    private CancelManager cancelManager = new();

    // maintain the size of in-progress directories - the size of a directory is determined
    // after it has been restored completely
    private ConcurrentDictionary<Path, ulong> directorySizes = new();
    private Maybe<IUsageAccumulator> mUsageAccumulator;
    /// <summary>
    /// Checked first by every error handler; while it is true, errors are neither counted nor
    /// reported nor turned into exceptions. doCopyFile and the cluster volume branches set it for a
    /// single operation and put back the saved value.
    /// </summary>
    private bool ignoreErrors;
    /// <summary>
    /// Written by HandleCopySourceError and read after each task's walk in DoReplicate, where a
    /// true value ends the task with an unrecoverable exception. It is not reset between runs.
    /// </summary>
    private bool dedupRoleNotInstalledErrorFound;
    private Options options;

    /// <summary>
    /// Remembers source files already seen, so with PreserveHardLinks a later link to the same file
    /// is recreated as a hard link to the first copy rather than copied again.
    /// </summary>
    private HardLinkTracker hardLinkTracker = new();
    /// <summary>
    /// Decides in compareFiles whether a source and destination file count as equal, which controls
    /// skipping and linking against an earlier backup.
    /// </summary>
    private FileComparer fileComparer;
    /// <summary>
    /// The only LocalFileReplicator; its events are subscribed once in the constructor. doCopyFile
    /// and doCopyDirectory add and remove local handlers on it around single operations.
    /// </summary>
    private LocalFileReplicator fileReplicator;
    /// <summary>
    /// Keyed by source root, so adding a second task with the same source root replaces the first.
    /// DoReplicate runs the tasks in the dictionary's enumeration order.
    /// </summary>
    private Dictionary<Path, ReplicatorTask> tasks;
    private uint fileCount;
    /// <summary>
    /// Counts errors passed through CheckForTooManyErrors. It is reset at the start of Replicate,
    /// so the MaxErrors limit applies to each run.
    /// </summary>
    private uint errorCount;
    /// <summary>
    /// Set for the length of each task in DoReplicate, so translateSnapshotPath can map snapshot
    /// paths in error reports back to the source path.
    /// </summary>
    private Maybe<ReplicatorTask> mCurrentTask = Maybe<ReplicatorTask>.Nothing;

    /// <summary>
    /// Every error event of the file replicator is routed to a handler here, so failures from any
    /// operation share one path for counting, reporting and fatal-code checks. The subscriptions
    /// last as long as the instance.
    /// </summary>
    public TreeReplicator(Options options)
    {
        this.options = options;
        tasks = new Dictionary<Path, ReplicatorTask>();
        fileComparer = new FileComparer(options);
        fileReplicator = new LocalFileReplicator(options);
        fileReplicator.CopySourceError += HandleCopySourceError;
        fileReplicator.CopyDestinationError += HandleCopyDestinationError;
        fileReplicator.CreateHardLinkError += HandleCreateHardLinkError;
        fileReplicator.DeleteFileError += HandleDeleteFileError;
        fileReplicator.DeleteDirectoryError += HandleDeleteDirectoryError;
        fileReplicator.CreateDirectoryError += HandleCreateDirectoryError;
        fileReplicator.CopyDirectoryAttributesError += HandleCopyDirectoryAttributesError;
        fileReplicator.ClearArchiveBitError += HandleClearArchiveBitError;
        fileReplicator.SetDestinationTimesError += HandleSetDestinationTimesError;
        fileReplicator.DeleteReparsePointError += HandleDeleteReparsePointError;
        fileReplicator.DuplicateReparsePointError += HandleDuplicateReparsePointError;
        fileReplicator.BytesWrittenDuringFileCopy += OnBytesCopiedCurrentFile;
        fileReplicator.StreamError += OnStreamError;
        fileReplicator.AuthenticateRequest += OnAuthenticateRequest;

        // Serialising the options can fail; the failure is caught and logged in place of the
        // options, so logging never stops construction.
        try
        {
            this.LogDebug($"TreeReplicator Options: {options.ToJson(false, true)}");
        }
        catch (Exception ex)
        {
            this.LogDebug($"TreeReplicator Options: (serialization failed - {ex.Message})");
        }
    }

    /// <param name='mLinkDestRoot'>A Just holding the root of a tree for hard link detection or
    /// a Nothing if no hard links are wanted</param>
    public TreeReplicator(Options options, Path sourceRoot, Path destinationRoot, Maybe<Path> mLinkDestRoot,
        FileHandler foundSourceFile, TaskStartHandler taskStart, TaskEndHandler taskEnd) : this(options)
    {
        // Registers the first task only after the chained constructor has wired the replicator
        // events.
        Add(sourceRoot, destinationRoot, mLinkDestRoot, foundSourceFile, taskStart, taskEnd);
    }

    /// <summary>
    /// Convenience form with no link root and no callbacks, so files are copied without linking
    /// against an earlier backup.
    /// </summary>
    public TreeReplicator(Options options, Path sourceRoot, Path destinationRoot) : this(options, sourceRoot,
        destinationRoot, Maybe<Path>.Nothing)
    {
    }

    /// <param name='mLinkDestRoot'>A Just holding the root of a tree for hard link detection or
    /// a Nothing if no hard links are wanted</param>
    public TreeReplicator(Options options, Path sourceRoot, Path destinationRoot, Maybe<Path> mLinkDestRoot)
        : this(options, sourceRoot, destinationRoot, mLinkDestRoot, null, null, null)
    {
    }

    /// <param name='mLinkDestRoot'>A Just holding the root of a tree for hard link detection or
    /// a Nothing if no hard links are wanted</param>
    public void Add(Path sourceRoot, Path destinationRoot, Maybe<Path> mLinkDestRoot, FileHandler foundSourceFile,
        TaskStartHandler taskStart, TaskEndHandler taskEnd)
    {
        LoggingHelper.LogVerbose(this, () => $"Restore task: \"{sourceRoot}\" => \"{destinationRoot}\"");
        // Each task keeps its own callbacks and outcome; a link root equal to the destination root
        // is dropped inside the ReplicatorTask constructor.
        var task = new ReplicatorTask(sourceRoot, destinationRoot, mLinkDestRoot, foundSourceFile, taskStart, taskEnd);
        // Linking the task's cancel manager to this instance's manager lets a cancel here be seen
        // inside FoundSourceFile and in the progress delegate during a copy.
        task.RegisterCanceller(cancelManager);
        // The indexer overwrites any earlier task for the same source root without an error.
        tasks[sourceRoot] = task;
    }

    public void Add(Path sourceRoot, Path destinationRoot)
    {
        Add(sourceRoot, destinationRoot, Maybe<Path>.Nothing, null, null, null);
    }

    public ClusterSharedVolumeCollection ClusterSharedVolumeCollection
    {
        set => csvCollection = Maybe<ClusterSharedVolumeCollection>.Just(value);
    }

    /// <summary>
    /// Null until a run with catalogue instructions finishes its walk; afterwards it holds the
    /// builder's list from the most recent such run.
    /// </summary>
    public List<Path> InvalidPaths => _invalidPaths;

    public bool InvalidPathsTruncated => _invalidPathsTruncated;

    /// <summary>  Gives a filter to apply in addition to the backup selection.
    ///   </summary>
    public Filter ExtraFilesFilter
    {
        set => extraFilesFilter = value;
    }

    /// <summary>
    /// The path is split into parent and file name for the filter. alwaysCopyFilter holds the
    /// filter built for the task that is currently running.
    /// </summary>
    private bool alwaysCopyFile(Path path, FileInfo fileInfo)
    {
        return alwaysCopyFilter.FilterFile(path.Parent, path.FileName, fileInfo);
    }

    public IVssRestoreActionManager VssRestoreActionManager
    {
        set => vssRestoreActionManager = value;
    }


    public IVssBackupReporter VssBackupReporter
    {
        set => mVssBackupReporter = Maybe<IVssBackupReporter>.Just(value);
    }

    public FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions
    {
        set => mFileCatalogueBuilderInstructions = value;
    }

    /// <summary>
    /// Goes to ErrorFound on a source copy error and to ErrorRecovered when the next file is
    /// copied, skipped or linked; see CopyErrorState for the transitions.
    /// </summary>
    public CopyErrorState SourceCopyErrorState { get; } = new();
    public CopyErrorState DestinationCopyErrorState { get; } = new();

    /// <summary>
    /// Replaced only when the copy manager reports at least one invalid volume, so a run with no
    /// invalid volumes keeps whatever an earlier run stored.
    /// </summary>
    public IReadOnlyList<Path> InvalidatedVolumes { get; private set; } = Array.Empty<Path>();

    /// <summary>
    /// Returns Nothing when no instructions are set. Otherwise it creates the catalogue directory,
    /// deletes any earlier catalogue file, and attaches a VSS summary post-processor before
    /// building the builder.
    /// </summary>
    private Maybe<FileCatalogueBuilderForDirectory> getFileCatalogueBuilder(
        IHyperVGuestInfoCollector hyperVGuestInfoCollector)
    {
        return mFileCatalogueBuilderInstructions.Map(instr =>
        {
            // Any old catalogue is deleted so a new one is built from scratch.
            CreateDestinationParents(instr.CatalogueDirectory);
            if (instr.CataloguePath.Exists())
            {
                fileReplicator.DeleteDestinationFile(instr.CataloguePath);
            }

            // The post-processor is attached only when the instructions carry Exchange or Hyper-V
            // snapshot data; DoReplicate sets PostProcessor back to null in its outer finally, so
            // it never outlives the run.
            if (instr.HasExchangeVss || instr.HasHyperVVss)
            {
                instr.PostProcessor =
                    new FileCataloguePostProcessorForVssSummary(instr, hyperVGuestInfoCollector, null, false);
            }

            return new FileCatalogueBuilderForDirectory(instr);
        });
    }

    private void fileCatalogueAddDirectory(Path originalPath, FileInfo fileInfo, Path relativePath)
    {
        foreach (var bldr in mFileCatalogueBuilder)
        {
            bldr.AddDirectory(originalPath, fileInfo, relativePath);
        }
    }


    private void fileCatalogueAddFile(Path originalPath, FileInfo fileInfo, Path relativePath)
    {
        foreach (var bldr in mFileCatalogueBuilder)
        {
            bldr.AddFile(originalPath, fileInfo, relativePath);
        }
    }

    /// <summary>
    /// For each backup catalogue directory, its missing parents are created, and then the finished
    /// catalogue file is copied to each backup path. FileInfo.Empty is passed because no source
    /// metadata is needed for this copy.
    /// </summary>
    private void backupCatalogue()
    {
        foreach (var instructions in mFileCatalogueBuilderInstructions)
        {
            foreach (Path bdp in instructions.BackupCatalogueDirectory)
            {
                CreateDestinationParents(bdp);
            }

            foreach (Path bp in instructions.BackupCataloguePath)
            {
                fileReplicator.CopyFile(instructions.CataloguePath, FileInfo.Empty, bp);
            }
        }
    }

    /// <summary>
    /// Passes a null collector; getFileCatalogueBuilder hands it on to the VSS summary
    /// post-processor only when one is created.
    /// </summary>
    public void Replicate(bool privilegesRequired = true)
    {
        Replicate(null, privilegesRequired);
    }

    public void Replicate(IHyperVGuestInfoCollector hyperVGuestInfoCollector, bool privilegesRequired = true)
    {
        // Both counters start from zero on each run, so MaxErrors is counted per run.
        fileCount = 0;
        errorCount = 0;
        cancelManager.CancelEnabled = false;
        // VssStart is raised before the snapshot is taken. VssEnd is raised with Succeeded once
        // CopyManager.Create returns, and with Failed if a SnapshotException reaches the outer
        // catch, after which the exception is rethrown.
        OnVssStart();
        try
        {
            // The writer failure callback is set on each snapshot option before the copy manager
            // is created, so writer failures during snapshot creation reach the WriterFailure
            // event.
            foreach (var ssOption in options.SnapshotOptions)
            {
                ssOption.WriterFailureFunc = OnWriterFailure;
            }

            // The copy manager is created over the source roots of all tasks at once, and it is
            // disposed when this block ends, after the post-walk volume check.
            using (var copyManager = CopyManager.Create(options, tasks.Keys, csvCollection))
            {
                Console.WriteLine(copyManager.WriterMetadataCollection.PrettyPrint());
                // Path translation failures are forwarded to the public TranslatePathError event.
                copyManager.TranslatePathError += onTranslatePathError;
                // Files and directories that fail during the walk are passed to the copy manager,
                // so it can mark them failed in its own results.
                FileBackupFailed += copyManager.SetFileFailed;
                DirectoryBackupFailed += copyManager.SetDirectoryFailed;

                OnVssEnd(TaskOutcome.Succeeded);
                // Gives VerifySnapshots subscribers the writer metadata, a path mapping into the
                // snapshot and a failure manager before any file is copied.
                copyManager.VerifySnapshots(OnVerifySnapshots);

                // Cancellation is turned off while snapshots are made and turned back on only
                // after they succeed.
                cancelManager.CancelEnabled = true; // Allow cancel from this point since shadows have succeeded
                try
                {
                    // Each privilege is enabled before DoReplicate and released when its using
                    // block ends, so the privileges are held only for the walk.
                    if (privilegesRequired)
                    {
                        EventLog.LogDebug("TreeReplicator", "Requesting privileges");
                        using (var privSeBackup = new Privilege("SeBackupPrivilege"))
                        using (var privSeRestore = new Privilege("SeRestorePrivilege"))
                        using (var privSeTakeOwnership = new Privilege("SeTakeOwnershipPrivilege"))
                        using (var privSeSecurity = new Privilege("SeSecurityPrivilege"))
                        {
                            privSeBackup.Enable();
                            privSeRestore.Enable();
                            privSeTakeOwnership.Enable();
                            privSeSecurity.Enable();
                            DoReplicate(copyManager, hyperVGuestInfoCollector);
                        }
                    }
                    else
                    {
                        EventLog.LogDebug("TreeReplicator", "Not requesting privileges");
                        DoReplicate(copyManager, hyperVGuestInfoCollector);
                    }
                }
                finally
                {
                    // The copy manager subscriptions are removed before it is disposed, so later
                    // failures cannot reach a disposed object.
                    FileBackupFailed -= copyManager.SetFileFailed;
                    DirectoryBackupFailed -= copyManager.SetDirectoryFailed;
                    cancelManager.CancelEnabled = false;
                    try
                    {
                        // Errors from the volume validity check are logged and not thrown, so they
                        // cannot replace the outcome of the walk that ran before them.
                        var invalidVolumes = copyManager.GetInvalidVolumes().ToList();
                        if (invalidVolumes.Count > 0)
                        {
                            InvalidatedVolumes = invalidVolumes;
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, "TreeReplicator", "",
                            "Failed to check VSS snapshot validity", ex);
                    }
                }
            }
        }
        catch (SnapshotException)
        {
            OnVssEnd(TaskOutcome.Failed);
            throw;
        }
        finally
        {
            // Restore-at-reboot actions are finalised even when the snapshot or the copy fails.
            vssRestoreActionManager.FinaliseRestoreAtRebootActions();
        }
    }

    private void DoReplicate(CopyManager copyManager, IHyperVGuestInfoCollector hyperVGuestInfoCollector)
    {
        // Holds the first unrecoverable exception. Once it is set, later tasks are started and
        // ended as failed without a walk, the catalogue backup is skipped, and the exception is
        // rethrown after all cleanup.
        UnrecoverableException unrecoverableException = null;

        // This union becomes the component inclusion filter in buildSourceFilter. When no
        // selections exist, buildSourceFilter replaces it with a filter that accepts everything.
        var sourceFilter = copyManager.IncludeFilter | extraFilesFilter;
        try
        {
            // The using disposes the catalogue builder when the block ends; the finally below
            // clears the field first.
            using (var mFileCatalogueBuilder = getFileCatalogueBuilder(hyperVGuestInfoCollector))
            {
                try
                {
                    // Stored in a field so the traversal handlers can add catalogue entries while
                    // the walk runs.
                    this.mFileCatalogueBuilder = mFileCatalogueBuilder;

                    foreach (var task in tasks.Values)
                    {
                        // Set before TaskStart so that errors raised from here on are translated
                        // against this task's roots.
                        mCurrentTask = task;
                        task.TaskStart();
                        // After an unrecoverable error the rest of the tasks are still started and
                        // ended, but marked failed without running.
                        if (unrecoverableException != null)
                        {
                            task.RecordError();
                            task.TaskEnd();
                        }
                        else
                        {
                            // The walk reads from the snapshot; ShadowRoot is the snapshot path of
                            // the source root, while SourceRoot stays the original path for
                            // reporting.
                            task.ShadowRoot = copyManager.TranslatePath(task.SourceRoot);
                            // Any error the file replicator records during this task lowers the
                            // task outcome to at least MinorWarnings; both subscriptions are
                            // removed after TaskEnd below.
                            fileReplicator.RecordError += task.RecordMinorWarning;
                            fileReplicator.StreamError += task.RecordStreamError;

                            if (options.CreateDestinationParents)
                            {
                                // Failures while creating the parent directories count as major
                                // warnings for this task only.
                                fileReplicator.RecordError += task.RecordMajorWarning;
                                // A volume root has no parent to create, so only deeper
                                // destination roots have their parent touched.
                                if (!task.DestinationRoot.IsVolumeRoot)
                                {
                                    TouchDestination(task.DestinationRoot.Parent);
                                }

                                fileReplicator.RecordError -= task.RecordMajorWarning;
                            }

                            // In move modes the whole shadow root is moved to the destination in
                            // one operation, without any traversal, filtering or catalogue
                            // entries.
                            if (options.Move || options.MoveAtReboot)
                            {
                                doMove(task.ShadowRoot, task.DestinationRoot);
                            }
                            else
                            {
                                // The root's own FileInfo is read here because buildSourceFilter
                                // needs it for the SkipAndWarn reparse point filter. The
                                // selection-based filter is then ANDed with the copy manager's
                                // exclude filter.
                                WelmeVio.Traverser.Traverser sourceTraverser = new FilesystemTraverser(task.ShadowRoot);
                                sourceTraverser = new FilterTraverser(
                                    buildSourceFilter(task, sourceTraverser.GetFileInfo(), sourceFilter) &
                                    copyManager.ExcludeFilter,
                                    sourceTraverser);
                                // A missing source ends this task with a major warning, and the
                                // loop goes on to the next task.
                                if (!sourceTraverser.DirectoryExists() && !sourceTraverser.FileExists())
                                {
                                    error(ErrorEventType.TaskSourceMissing, task.SourceRoot, 3);
                                    task.RecordMajorWarning();
                                    task.TaskEnd();
                                    continue;
                                }

                                // The destination walk is filtered by buildDestinationFilter, so
                                // excluded special files and, in some in-place runs, the cluster
                                // directory are never matched against source entries or deleted.
                                var destinationTraverser = new FilesystemTraverser(task.DestinationRoot);
                                var prunedDestinationTraverser =
                                    new FilterTraverser(buildDestinationFilter(task), destinationTraverser);

                                // With catalogue instructions that name a backup path, the
                                // destination root is expressed relative to that path's local
                                // form; otherwise an empty relative path is used. The result goes
                                // to ReplicatorTraverser.
                                var mAlternate = mFileCatalogueBuilderInstructions.SelectMany(i => i.BackupPath)
                                    .Select(bp => task.DestinationRoot.RelativeTo(bp.LocalPath));
                                var prunedAlternateTraverser =
                                    new ReplicatorTraverser(sourceTraverser, task.SourceRoot, task.DestinationRoot,
                                        mAlternate.FromMaybe(Path.EmptyRelative));

                                // The DualTraverser matches entries of the two walks by relative
                                // position and raises separate events for entries found on both
                                // sides, only in the source (first) or only in the destination
                                // (second); directories get before and after events around their
                                // contents.
                                var dualTraverser = new DualTraverser(prunedAlternateTraverser,
                                    prunedDestinationTraverser);

                                // Recomputed for each task, because the restore action manager and
                                // copy manager filters are read again before each walk.
                                alwaysCopyFilter = copyManager.AlwaysCopyFilter | vssRestoreActionManager.AlwaysCopyFilter;

                                // The handlers are built per task so their closures capture this
                                // task; each task gets a new DualTraverser, so handlers from
                                // earlier tasks are not attached.
                                dualTraverser.FoundBothFiles += HandleFoundBothFiles(task);
                                dualTraverser.FoundFirstFile += HandleFoundFirstFile(task);
                                dualTraverser.FoundSecondFile += HandleFoundSecondFile;

                                dualTraverser.FoundBothDirectoriesBefore += HandleFoundBothDirectoriesBefore(task);
                                dualTraverser.FoundFirstDirectoryBefore += HandleFoundFirstDirectoryBefore(task);
                                dualTraverser.FoundFirstDirectoryAfter += HandleFoundFirstDirectoryAfter(task);

                                dualTraverser.FoundSecondDirectoryAfter += HandleFoundSecondDirectory;
                                dualTraverser.FoundBothDirectoriesAfter += HandleFoundBothDirectoriesAfter;

                                // Lets a cancel request reach the walk itself, in addition to the
                                // checks inside the file handlers.
                                dualTraverser.RegisterCanceller(cancelManager);

                                // Without deleting extras, destination-only subtrees are pruned
                                // instead of walked.
                                dualTraverser.PruneSecond = !options.DeleteFiles;

                                try
                                {
                                    dualTraverser.WalkWithEvents();
                                    // The deduplication flag is checked after the walk so that a
                                    // single last error of that kind still fails the task.
                                    if (dedupRoleNotInstalledErrorFound)
                                    {
                                        throw new DataDeduplicationRoleIsNotInstalledException();
                                    }
                                }
                                catch (UnrecoverableException ex)
                                {
                                    // Stored rather than rethrown, so the loop can still start and
                                    // end every remaining task as failed before the exception
                                    // leaves DoReplicate.
                                    unrecoverableException = ex;
                                    task.RecordError();
                                    foreach (var bldr in mFileCatalogueBuilder)
                                    {
                                        bldr.SetBackupFailed();
                                    }
                                }
                            }

                            // TaskEnd reports the outcome the task has built up through its Record
                            // methods and FoundSourceFile.
                            task.TaskEnd();
                            mCurrentTask = Maybe<ReplicatorTask>.Nothing;
                            fileReplicator.RecordError -= task.RecordMinorWarning;
                            fileReplicator.StreamError -= task.RecordStreamError;

                            // Cancellation is checked only between tasks; the current task ends
                            // first, then the whole backup is marked failed.
                            if (Cancelled)
                            {
                                CancelAcknowledged = true;
                                copyManager.SetAllFailed();
                                foreach (var bldr in mFileCatalogueBuilder)
                                {
                                    bldr.SetBackupFailed();
                                }

                                break;
                            }
                        }
                    }

                    // Copies the builder's invalid path list into the public properties only after
                    // every task has run.
                    foreach (var bldr in mFileCatalogueBuilder)
                    {
                        _invalidPaths = bldr.InvalidPaths;
                        _invalidPathsTruncated = bldr.InvalidPathsTruncated;
                    }
                }
                catch
                {
                    // Any other exception marks every path failed with the copy manager and fails
                    // the catalogue before it is rethrown; the finally below still reports
                    // completion.
                    copyManager.SetAllFailed();
                    foreach (var bldr in mFileCatalogueBuilder)
                    {
                        bldr.SetBackupFailed();
                    }

                    throw;
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the copy manager always
                    // receives the final catalogue builder and reporter.
                    copyManager.BackupComplete(mFileCatalogueBuilder, mVssBackupReporter);
                    // The builder is cleared before disposal so no late callbacks write to a
                    // disposed catalogue.
                    this.mFileCatalogueBuilder = Maybe<FileCatalogueBuilderForDirectory>.Nothing;
                    OnReplicateCompleted();
                }
            }
        }
        finally
        {
            // Detaches the post-processor set in getFileCatalogueBuilder, even when the walk
            // threw.
            foreach (var instructions in mFileCatalogueBuilderInstructions)
            {
                instructions.PostProcessor = null;
            }
        }

        // The catalogue is copied to its backup location only after a complete, successful run.
        if (!Cancelled && unrecoverableException == null)
        {
            backupCatalogue();
        }

        if (unrecoverableException != null)
        {
            throw unrecoverableException;
        }
    }

    /// <summary>
    /// Carries the failed path and wraps the error code in a Win32Exception as the inner exception;
    /// its message is the path's logical form.
    /// </summary>
    [Serializable]
    public class TouchDestinationException : Exception
    {
        public Path Path;

        public TouchDestinationException(Path path, int errorCode) : base(path.LogicalPath,
            new Win32Exception(errorCode))
        {
            Path = path;
        }

        public TouchDestinationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Its parameters match the one-path error handler signature, so it can be attached
        /// directly to CreateDirectoryError as a method group.
        /// </summary>
        public static void Throw(Path path, int errorCode)
        {
            throw new TouchDestinationException(path, errorCode);
        }
    }

    /// <summary>
    /// Creates the destination directory with any missing parents, turning a creation failure into
    /// a TouchDestinationException, and then stamps it with the current time when timestamps are
    /// copied. An empty path does nothing.
    /// </summary>
    public void TouchDestination(Path dest)
    {
        if (dest.IsEmpty)
        {
            return;
        }

        // Here failing to create a directory throws instead of being counted, so a missing
        // destination parent stops the task.
        fileReplicator.CreateDirectoryError += TouchDestinationException.Throw;
        CreateDestinationParents(dest);
        fileReplicator.CreateDirectoryError -= TouchDestinationException.Throw;

        // One UTC value is used for both creation and modification time, so both stamps match
        // exactly.
        var nowUtc = DateTime.UtcNow;
        if (options.CopyTimeStamps)
        {
            fileReplicator.SetDestinationTimes(dest, nowUtc, nowUtc);
        }
    }

    /// <summary>
    /// For example, if only the first directory of a three-level path exists, the call recurses up
    /// to that existing directory, then creates the second level and finally the third, one
    /// directory per return.
    /// </summary>
    public void CreateDestinationParents(Path dest)
    {
        if (dest.IsEmpty)
        {
            return;
        }

        if (dest.IsVolumeRoot)
        {
            return;
        }

        // The function recurses to the nearest existing ancestor and creates directories downward
        // from it; empty paths and volume roots end the recursion.
        if (!new FilesystemTraverser(dest).DirectoryExists())
        {
            CreateDestinationParents(dest.Parent);
            fileReplicator.CreateDestinationDirectory(dest);
        }
    }

    /// <summary>
    /// Any subclass that escapes the walk is caught in DoReplicate. It fails the current task,
    /// fails the catalogue and stops later tasks from running, and it is rethrown at the end.
    /// </summary>
    [Serializable]
    public abstract class UnrecoverableException : ApplicationException
    {
        public UnrecoverableException()
        {
        }

        public UnrecoverableException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for error code 112, and so also for the code reported
    /// when the disk space check fails, though that report does not throw.
    /// </summary>
    [Serializable]
    public class DiskFullException : UnrecoverableException
    {
        public DiskFullException()
        {
        }

        public DiskFullException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for error code 55.
    /// </summary>
    [Serializable]
    public class DeviceNotExistException : UnrecoverableException
    {
        public DeviceNotExistException()
        {
        }

        public DeviceNotExistException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class PrivilegeNotHeldException : UnrecoverableException
    {
        public PrivilegeNotHeldException()
        {
        }

        public PrivilegeNotHeldException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for error code 6.
    /// </summary>
    [Serializable]
    public class InvalidHandleException : UnrecoverableException
    {
        public InvalidHandleException()
        {
        }

        public InvalidHandleException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for error code 53.
    /// </summary>
    [Serializable]
    public class BadNetpathException : UnrecoverableException
    {
        public BadNetpathException()
        {
        }

        public BadNetpathException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for error code 64.
    /// </summary>
    [Serializable]
    public class NetnameDeletedException : UnrecoverableException
    {
        public NetnameDeletedException()
        {
        }

        public NetnameDeletedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for ERROR_NETWORK_ACCESS_DENIED.
    /// </summary>
    [Serializable]
    public class NetworkAccessDeniedException : UnrecoverableException
    {
        public NetworkAccessDeniedException()
        {
        }

        public NetworkAccessDeniedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckForTooManyErrors once the run's error count goes past MaxErrors.
    /// </summary>
    [Serializable]
    public class TooManyErrorsException : UnrecoverableException
    {
        public TooManyErrorsException()
        {
        }

        public TooManyErrorsException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown after a walk that ended with the deduplication flag set, or in place of
    /// TooManyErrorsException when that flag is set as the error limit is reached.
    /// </summary>
    [Serializable]
    public class DataDeduplicationRoleIsNotInstalledException : UnrecoverableException
    {
        public DataDeduplicationRoleIsNotInstalledException()
        {
        }

        public DataDeduplicationRoleIsNotInstalledException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The message is the localized setting, whichever constructor created the exception.
        /// </summary>
        public override string Message => lsInstallDataDeduplicationRole;
    }

    /// <summary>
    /// Thrown by CheckForUnrecoverableError for ERROR_CRC.
    /// </summary>
    [Serializable]
    public class CrcException : UnrecoverableException
    {
        public CrcException()
        {
        }

        public CrcException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Tracks whether copying has hit an error and later recovered. For example, error then success
    /// gives ErrorRecovered, and a new error moves it back to ErrorFound.
    /// </summary>
    [Serializable]
    public class CopyErrorState
    {
        public enum Value
        {
            Default,
            ErrorFound,
            ErrorRecovered
        }

        public Value State { get; private set; } = Value.Default;

        public void RecordError()
        {
            State = Value.ErrorFound;
        }

        public void RecordSuccess()
        {
            // An error stays found until a later success, which marks it as recovered; with no
            // prior error the state stays at Default.
            if (State == Value.ErrorFound)
            {
                State = Value.ErrorRecovered;
            }
        }
    }

    public delegate void AuthenticationRequestEventHandler(AuthenticationRequestEventArgs a);

    /// <summary>
    /// Carries one access-denied path and its error code to AuthenticateRequest subscribers.
    /// OnAuthenticateRequest reads Retry and AuthResultMessage back to avoid replacing a result an
    /// earlier handler already set.
    /// </summary>
    public class AuthenticationRequestEventArgs : EventArgs
    {
        private bool retry;
        private Path accessDeniedPath = Path.Empty;
        private int errorCode;
        private string authResultMessage;

        public bool Retry => retry;

        public Path AccessDeniedPath => accessDeniedPath;

        public int ErrorCode => errorCode;

        public string AuthResultMessage => authResultMessage;

        public AuthenticationRequestEventArgs(Path accessDeniedPath, int errorCode)
        {
            this.accessDeniedPath = accessDeniedPath;
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Both values are replaced together, so the last handler to call this decides the result.
        /// </summary>
        public void SetAuthenticationResult(bool retry, string authResultMessage)
        {
            this.retry = retry;
            this.authResultMessage = authResultMessage;
        }
    }

    /// <summary>
    /// Thrown by HandleCreateHardLinkError. The in-tree link step catches it to fall back to a full
    /// copy, and the link-root branch catches it through its catch-all.
    /// </summary>
    private class CreateHardLinkException : Exception
    {
        public CreateHardLinkException()
        {
        }
    }

    /// <summary>
    /// One source-to-destination pair with its own outcome, callbacks, error switch and cancel
    /// manager. The cancel manager is linked to the replicator's manager through RegisterCanceller
    /// in Add.
    /// </summary>
    private class ReplicatorTask : ICancelManager
    {
        private Path sourceRoot;
        private Path shadowRoot;
        private Path destinationRoot;
        private Maybe<Path> mLinkDestRoot;

        private TaskOutcome outcome;
        private CancelManager cancelManager = new();
        private bool ignoreErrors;

        /// <summary>
        /// The shadow root starts equal to the source root and is replaced by the snapshot path in
        /// DoReplicate before the walk.
        /// </summary>
        public ReplicatorTask(Path sourceRoot, Path destinationRoot)
        {
            this.sourceRoot = sourceRoot;
            shadowRoot = sourceRoot;
            this.destinationRoot = destinationRoot;
            mLinkDestRoot = Maybe<Path>.Nothing;
            outcome = TaskOutcome.Succeeded;

            foundSourceFile = null;
            taskStart = null;
            taskEnd = null;
        }

        /// <param name='mLinkDestRoot'>A Just holding the root of a tree for hard link detection or
        /// a Nothing if no hard links are wanted</param>
        public ReplicatorTask(Path sourceRoot, Path destinationRoot, Maybe<Path> mLinkDestRoot, FileHandler foundSourceFile,
            TaskStartHandler taskStart, TaskEndHandler taskEnd) : this(sourceRoot, destinationRoot)
        {
            // A link root equal to the destination is dropped, so files are never linked against
            // themselves.
            this.mLinkDestRoot = mLinkDestRoot.Filter(p => p != destinationRoot);

            // Each callback is subscribed only when given, so the null defaults from the short
            // TreeReplicator constructors leave the events empty.
            if (foundSourceFile != null)
                this.foundSourceFile += foundSourceFile;

            if (taskStart != null)
                this.taskStart += taskStart;

            if (taskEnd != null)
                this.taskEnd += taskEnd;
        }

        public Path SourceRoot => sourceRoot;

        public Path ShadowRoot { get => shadowRoot; set => shadowRoot = value; }

        public Path DestinationRoot => destinationRoot;

        private event FileHandler foundSourceFile;

        /// <summary>
        /// Raises the caller's callback for each file found. If a cancel is pending, it
        /// acknowledges it and sets the outcome to Cancelled, which as the highest value is never
        /// lowered by the Record methods.
        /// </summary>
        public void FoundSourceFile(Path filePath)
        {
            if (foundSourceFile != null)
            {
                foundSourceFile(filePath);
            }

            if (Cancelled)
            {
                CancelAcknowledged = true;
                outcome = TaskOutcome.Cancelled;
            }
        }

        /// <summary>
        /// Used as the copy progress callback: the byte count is ignored and each report raises the
        /// found-file callback. A pending cancel throws TaskCancelledException, which stops the
        /// copy and is caught by the file handlers that called doCopyFile.
        /// </summary>
        public Action<ulong> FoundSourceFileDelegate(Path filePath)
        {
            return delegate (ulong size)
            {
                FoundSourceFile(filePath);
                if (Cancelled)
                {
                    CancelAcknowledged = true;
                    throw new TaskCancelledException();
                }
            };
        }

        /// <summary>  The root of a tree for hard link detection. </summary>
        public Maybe<Path> MLinkDestRoot => mLinkDestRoot;

        private event TaskStartHandler taskStart;

        /// <summary>
        /// TaskStart and TaskEnd do nothing when no callback was supplied.
        /// </summary>
        public void TaskStart()
        {
            if (taskStart != null)
            {
                taskStart();
            }
        }

        private event TaskEndHandler taskEnd;

        public void TaskEnd()
        {
            if (taskEnd != null)
            {
                taskEnd(outcome);
            }
        }

        public class TaskCancelledException : Exception
        {
            public TaskCancelledException()
            {
            }
        }

        /// <summary>
        /// The outcome only ever rises in severity, in enum order, and does not change while errors
        /// are ignored.
        /// </summary>
        public void RecordError()
        {
            // For example, after RecordMinorWarning and then RecordMajorWarning the outcome is
            // MajorWarnings, and a later RecordMinorWarning leaves it unchanged because
            // MinorWarnings is lower.
            if (!ignoreErrors && outcome < TaskOutcome.Failed)
            {
                outcome = TaskOutcome.Failed;
            }
        }

        public void RecordMinorWarning()
        {
            if (!ignoreErrors && outcome < TaskOutcome.MinorWarnings)
            {
                outcome = TaskOutcome.MinorWarnings;
            }
        }

        public void RecordMajorWarning()
        {
            if (!ignoreErrors && outcome < TaskOutcome.MajorWarnings)
            {
                outcome = TaskOutcome.MajorWarnings;
            }
        }

        /// <summary>
        /// Any stream error counts as a minor warning; its paths and exception are not used.
        /// </summary>
        public void RecordStreamError(Path source, Path destination, StreamException exception)
        {
            RecordMinorWarning();
        }

        /// <summary>
        /// Follows every canceller registered with this task, including the replicator's own cancel
        /// manager.
        /// </summary>
        private bool Cancelled => cancelManager.Cancelled;

        private bool CancelAcknowledged
        {
            set => cancelManager.CancelAcknowledged = value;
        }

        public void RegisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.RegisterCanceller(canceller);
        }

        public void UnregisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.UnregisterCanceller(canceller);
        }

        /// <summary>
        /// Set by the replicator around single operations whose failure is allowed, and restored to
        /// its saved value afterwards.
        /// </summary>
        public bool IgnoreErrors
        {
            get => ignoreErrors;
            set => ignoreErrors = value;
        }
    }

    /// <summary>
    /// Default restore action manager: the temporary restore path is the target itself,
    /// restore-at-reboot calls do nothing, and no file is forced to be copied.
    /// </summary>
    private class DummyRestoreActionManager : IVssRestoreActionManager, IRestoreAtRebootManager, IVssFileAlwaysCopyManager
    {
        public Path GetTempRestorePath(RestoreAction restoreAction)
        {
            return restoreAction.RestorePath;
        }

        public void AddRestoreAtReboot(Path tempPath, RestoreAction restoreAction)
        {
        }

        public void FinaliseRestoreAtRebootActions()
        {
        }

        public RestoreAction GetRestoreAction(Path filePath)
        {
            return new RestoreAction(filePath);
        }

        public Filter AlwaysCopyFilter => Filter.False;
    }

    /// <summary>
    /// The Record methods compare outcomes with &lt;, so this declaration order is the severity
    /// order; reordering the members would change which outcome wins.
    /// </summary>
    public enum TaskOutcome
    {
        Succeeded,
        MinorWarnings,
        MajorWarnings,
        Failed,
        Cancelled
    }

    public delegate void TaskStartHandler();

    public delegate void TaskEndHandler(TaskOutcome outcome);

    public delegate void FileHandler(Path filePath);

    public enum LogEventType
    {
        Overlinking,
        Overwriting,
        NotCopying,
        Copying,
        Linking,
        DeletingFile,
        Keeping,
        CreatingDirectory,
        DeletingDirectory,
        ClearingArchiveBit,
        SettingTimes,
        DuplicatingReparsePoint,
        DeletingReparsePoint,
        Moving,
        MovingAtReboot
    }

    public enum ErrorEventType
    {
        CopyingSource,
        CopyingDestination,
        Linking,
        DeletingFile,
        DeletingFileReadonly,
        DeletingDirectory,
        CreatingDirectory,
        CopyingDirectoryAttributes,
        ClearingArchiveBit,
        SettingTimes,
        DuplicatingReparsePoint,
        SkippingReparsePoint,
        DeletingReparsePoint,
        TaskSourceMissing,
        CopyingSourceEncrypted,
    }

    public delegate void LogMessageHandler(LogEventType eventType, Path path1, FileInfo fileInfo, string logMessage);

    /// <summary>
    /// The verbose diagnostic line is built lazily in a lambda, so the JSON serialisation of the
    /// file info only happens when verbose logging runs.
    /// </summary>
    private void log(LogEventType eventType, Path sourcePath, FileInfo fileInfo, string logMessage, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        LoggingHelper.LogVerbose(this, () =>
            $"{GetType().Name + "." + (callerName ?? "log")} : LogEventType.{eventType},\n{ logMessage} \nsourcePath: '{sourcePath.FullPath}',\nfileInfo: {fileInfo.ToJson(true, true)}\n",
            $"{nameof(TreeReplicator)}.{nameof(log)}", lineNumber);

        // Entries reach listeners only in verbose mode; the diagnostic log is always written.
        if (LogEntry != null && options.Verbose)
        {
            LogEntry(eventType, sourcePath, fileInfo, logMessage);
        }

        if (LogEntryText != null && options.Verbose)
        {
            LogEntryText(eventType + ": " + logMessage);
        }
    }

    public delegate void ErrorMessageHandler(ErrorEventType eventType, Path path1, Maybe<Path> mPath2, int errorCode);

    [CoverageExclude]
    private void error(ErrorEventType eventType, Path path1, int errorCode, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "", [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        // Caller details are passed on explicitly so the error log names the original call site,
        // not this overload.
        error(eventType, path1, Maybe<Path>.Nothing, errorCode, callerName, callerFilePath, lineNumber);
    }

    [CoverageExclude]
    private void error(ErrorEventType eventType, Path translatedPath1, Maybe<Path> mPath2, int errorCode, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "", [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)

    {
        // Only the optional second path is translated back from the snapshot here; the first path
        // is reported as given.
        Maybe<Path> translatedMPath2 = mPath2.Map(translateSnapshotPath);
        // Quiet mode silences listeners but still writes the error log.
        if (ErrorEntry != null && !options.Quiet)
        {
            ErrorEntry(eventType, translatedPath1, translatedMPath2, errorCode);
        }

        if (ErrorEntryText != null && !options.Quiet)
        {
            // The listener text has the form "EventType: system message (path1, path2)", with the
            // second path and its comma only when one was given.
            var message = new StringBuilder();
            message.Append(eventType + ": ");
            message.Append(new Win32Exception(errorCode).Message);
            message.Append(" (" + translatedPath1);
            foreach (var path in translatedMPath2)
            {
                message.Append(", " + path);
            }

            message.Append(")");
            ErrorEntryText(message.ToString());
        }

        // The diagnostic log shows the second path before translation, next to the first path.
        LoggingHelper.LogError(this,
                $"ErrorEventType.{eventType} translatedPath1: '{translatedPath1.FullPath}', mPath2: '{mPath2.FromMaybe(null)?.FullPath}', errorCode: {errorCode}",
                null, ErrorLevel.Error, "", callerName, callerFilePath, lineNumber);
    }

    public event LogMessageHandler LogEntry;
    public event ErrorMessageHandler ErrorEntry;
    public event Action<string> LogEntryText;
    public event Action<string> ErrorEntryText;

    public event TaskStartHandler VssStart;

    private void OnVssStart()
    {
        if (VssStart != null)
        {
            VssStart();
        }
    }

    public event TaskEndHandler VssEnd;

    private void OnVssEnd(TaskOutcome outcome)
    {
        if (VssEnd != null)
        {
            VssEnd(outcome);
        }
    }

    public event SnapshotVerifier VerifySnapshots;

    private void OnVerifySnapshots(WriterMetadataCollection wmc, Func<Path, Path> toSnapshotPath,
        IVssFailureManager failureManager)
    {
        if (VerifySnapshots != null)
        {
            VerifySnapshots(wmc, toSnapshotPath, failureManager);
        }
    }

    public event Action<Path, Exception> TranslatePathError;

    private void onTranslatePathError(Path volume, Exception e)
    {
        if (TranslatePathError != null)
        {
            TranslatePathError(volume, e);
        }
    }

    public event AuthenticationRequestEventHandler AuthenticateRequest;

    /// <summary>
    /// External handlers run first. The take-ownership step then runs once per path, only when
    /// backup writes and attribute copying are on and the path is not a volume root. On success it
    /// sets Retry, replacing any earlier handler's result.
    /// </summary>
    protected virtual void OnAuthenticateRequest(AuthenticationRequestEventArgs a)
    {
        if (AuthenticateRequest != null)
        {
            AuthenticateRequest(a);
        }

        var accessDeniedPath = a.AccessDeniedPath;

        // At the moment we'll only try to take ownership if directory taken
        // to avoid problems with failing on a locked file.

        if (!attemptedTakeOwnership.ContainsKey(accessDeniedPath)
            && options.UseBackupWrite && options.CopyAttributes && !accessDeniedPath.IsVolumeRoot)
        {
            try
            {
                // The true argument is passed on to Security.TakeOwnership together with the
                // configured new owner name.
                Security.TakeOwnership(accessDeniedPath, true, options.NewOwnerName);
                a.SetAuthenticationResult(true, "Take ownership of directory and clear ACLs");
                attemptedTakeOwnership[accessDeniedPath] = true;
            }
            catch (Security.SecurityException e)
            {
                // A failure result is set only if no earlier handler already set a retry or a
                // message.
                if (!a.Retry && string.IsNullOrEmpty(a.AuthResultMessage))
                {
                    // The failure is recorded as well, so the same path is not attempted again.
                    a.SetAuthenticationResult(false, "TakeOwnership failed: " + e.Message);
                }

                attemptedTakeOwnership[accessDeniedPath] = false;
            }
        }
    }

    /// <summary>
    /// The handler returns a bool, but RequestDiskSpace discards it; only
    /// CheckDiskSpaceOnDestination decides whether the copy goes ahead.
    /// </summary>
    public delegate bool RequestDiskSpaceHandler(ulong diskSpaceRequired);

    public RequestDiskSpaceHandler DiskSpaceRequester
    {
        set => diskSpaceRequester = value;
    }

    public event EventHandler<FileEventArgs> FileCopied;

    /// <summary>
    /// A copy counts as recovery for both the source and the destination error states; the hash is
    /// null when none was supplied.
    /// </summary>
    private void OnFileCopied(Path source, Path destination, ulong size, Hash hash = null)
    {
        SourceCopyErrorState.RecordSuccess();
        DestinationCopyErrorState.RecordSuccess();
        FileCopied?.Invoke(this, new FileEventArgs(source, destination, size, hash));
    }
    public event Action<Path, Path, ulong> FileBackupSucceeded;

    private void OnFileBackupSucceeded(Path source, Path destination, ulong fileSize)
    {
        if (FileBackupSucceeded != null)
        {
            FileBackupSucceeded(source, destination, fileSize);
        }
    }

    public event Action<Path, Path, ulong> FileBackupStarting;

    private void OnFileBackupStarting(Path source, Path destination, ulong fileSize)
    {
        if (FileBackupStarting != null)
        {
            FileBackupStarting(source, destination, fileSize);
        }
    }

    public event EventHandler<FileNotCopiedEventArgs> FileNotCopied;

    /// <summary>
    /// Skipped, linked and moved files also count as recovery, so a file that is not copied can
    /// move an ErrorFound state to ErrorRecovered.
    /// </summary>
    private void OnFileNotCopied(Path destinationPath, Path actualPath, bool actualPathIsHardLink,
        FileInfo fileInfo)
    {
        SourceCopyErrorState.RecordSuccess();
        DestinationCopyErrorState.RecordSuccess();
        FileNotCopied?.Invoke(this, new FileNotCopiedEventArgs(destinationPath, actualPath, actualPathIsHardLink, fileInfo,
                options));
    }

    public event Action<ulong> BytesCopiedCurrentFile;

    private void OnBytesCopiedCurrentFile(ulong size)
    {
        if (BytesCopiedCurrentFile != null)
            BytesCopiedCurrentFile(size);
    }

    public event LocalFileReplicator.StreamErrorHandler StreamError;

    private void OnStreamError(Path source, Path destination, StreamException exception)
    {
        if (StreamError != null)
            StreamError(source, destination, exception);
    }

    public event WriterFailureHandler WriterFailure;

    private void OnWriterFailure(VssWriterFailure vssWriterFailure)
    {
        if (WriterFailure != null)
            WriterFailure(vssWriterFailure);
    }

    public event WriterComponentFailureHandler WriterComponentFailure;

    private void OnWriterComponentFailure(Guid writerId, string componentName, ComponentError componentError)
    {
        if (WriterComponentFailure != null)
            WriterComponentFailure(writerId, componentName, componentError);
    }

    /// <summary>
    /// Private; Replicate subscribes the copy manager only for the length of the walk. With no
    /// subscriber, OnFileBackupFailed returns false.
    /// </summary>
    private event Func<Path, bool> FileBackupFailed;

    private bool OnFileBackupFailed(Path p)
    {
        var failed = false;
        if (FileBackupFailed != null)
        {
            failed = FileBackupFailed(p);
        }

        return failed;
    }

    private event Func<Path, bool> DirectoryBackupFailed;

    private bool OnDirectoryBackupFailed(Path p)
    {
        var failed = false;
        if (DirectoryBackupFailed != null)
        {
            failed = DirectoryBackupFailed(p);
        }

        return failed;
    }

    public event EventHandler<EventArgs> ReplicateCompleted;

    private void OnReplicateCompleted()
    {
        ReplicateCompleted?.Invoke(this, new EventArgs());
    }

    private bool Cancelled => cancelManager.Cancelled;

    private bool CancelAcknowledged
    {
        set => cancelManager.CancelAcknowledged = value;
    }

    public void RegisterCanceller(IGetCancelProperty canceller)
    {
        cancelManager.RegisterCanceller(canceller);
    }

    public void UnregisterCanceller(IGetCancelProperty canceller)
    {
        cancelManager.UnregisterCanceller(canceller);
    }

    public IUsageAccumulator UsageAccumulator
    {
        set => mUsageAccumulator = Maybe<IUsageAccumulator>.Just(value);
    }

    private void UsageAccumulatorUpdateDirectory(Path path, FileInfo fileInfo)
    {
        foreach (var accumulator in mUsageAccumulator)
        {
            accumulator.UpdateDirectory(
                path,
                fileInfo);
        }
    }

    private void UsageAccumulatorUpdateFile(Path path, FileInfo fileInfo, bool isLink)
    {
        foreach (var accumulator in mUsageAccumulator)
        {
            accumulator.UpdateFile(
                path,
                fileInfo,
                isLink);
        }
    }

    /// <summary>
    /// When the path has cached extended file info, that info is used with the reparse point
    /// metadata copied in from the traverser's info; otherwise the traverser's info is returned as
    /// it is.
    /// </summary>
    private FileInfo UpdateFileInfoReparsePointMetadata(Path path, FileInfo fiWithReparsePointMetadata)
    {
        return path.ExtendedFileInfo.Select(eFi => eFi.FileInfo.WithReparsePointMetadataFrom(fiWithReparsePointMetadata)).FromMaybe(fiWithReparsePointMetadata);
    }
    /// <summary>
    /// Handles a file present on both sides. It counts the file, notifies the task, and then either
    /// skips it or copies it over the destination. After a cancel it acknowledges and does nothing
    /// further for this file.
    /// </summary>
    private EventHandler<DualTraverser.FoundBothFilesEventArgs> HandleFoundBothFiles(ReplicatorTask task)
    {
        return delegate (object sender, DualTraverser.FoundBothFilesEventArgs args)
        {
            var realFileInfo1 = UpdateFileInfoReparsePointMetadata(args.Path1, args.FileInfo1);
            fileCount++;
            task.FoundSourceFile(args.OriginalPath);
            if (Cancelled)
            {
                CancelAcknowledged = true;
            }
            else
            {
                // The restore action is looked up by the destination path, so restore rules are
                // keyed on where the file lands.
                var restoreAction = vssRestoreActionManager.GetRestoreAction(args.Path2);
                // For example, with OverWrite set, AlwaysCopy off and no filter match, equal files
                // are skipped; a match on the always-copy filter copies them anyway.
                var forceCopy = alwaysCopyFile(args.Path1, realFileInfo1);
                // The copy is skipped when the restore action only restores missing files, when
                // neither overwrite nor update-only is set, or when the files compare equal and
                // neither always-copy option applies.
                if (restoreAction.RestoreIfNotThere || (!options.OverWrite && !options.UpdateOnly) || (!options.AlwaysCopy && !forceCopy &&
                                                 compareFiles(realFileInfo1, args.FileInfo2)))
                {
                    log(LogEventType.NotCopying, args.Path1, realFileInfo1,
                            args.Path1 + " == " + args.Path2);
                    OnFileNotCopied(args.Path2, args.Path1, false, realFileInfo1);
                    fileCatalogueAddFile(args.OriginalPath, realFileInfo1,
                            args.RelativePath);
                    // A skipped file is counted as a link in usage, since its existing destination
                    // data is kept.
                    UsageAccumulatorUpdateFile(args.Path2, args.FileInfo2, true);
                }
                else
                {
                    try
                    {
                        // destinationExists is true here, so doCopyFile may delete the existing
                        // destination before writing.
                        doCopyFile(args.Path1, args.Path2, args.OriginalPath, args.RelativePath,
                            restoreAction, true, task, realFileInfo1, forceCopy);
                    }
                    catch (ReplicatorTask.TaskCancelledException)
                    {
                    }
                }
            }
        };
    }

    private const int ERROR_CRC = 23;
    public const int ERROR_NETWORK_ACCESS_DENIED = 65;
    public const int ERROR_PRIVILEGE_NOT_HELD = 1314;
    public const int x80070035_NetworkPathNotFound = unchecked((int)0x80070035);
    public const int ERROR_ACCOUNT_DISABLED = 1331;


    /// <summary>
    /// Handles a file found only in the source: it counts the file, notifies the task, and copies
    /// or links it to the matching destination path.
    /// </summary>
    private EventHandler<DualTraverser.FoundFileEventArgs> HandleFoundFirstFile(ReplicatorTask task)
    {
        return delegate (object sender, DualTraverser.FoundFileEventArgs args)
        {
            var realFileInfo1 = UpdateFileInfoReparsePointMetadata(args.Path, args.FileInfo);
            fileCount++;
            task.FoundSourceFile(args.OriginalPath);
            if (Cancelled)
            {
                CancelAcknowledged = true;
            }
            else
            {
                // For example, a snapshot file at the shadow root's a\b.txt maps to a\b.txt under
                // the destination root.
                var path2 = args.Path.Reparent(task.ShadowRoot, task.DestinationRoot);
                var restoreAction = vssRestoreActionManager.GetRestoreAction(path2);
                try
                {
                    // Here forceCopy also stops in-tree hard linking, because its value is passed
                    // as the noHardLink argument.
                    var forceCopy = options.AlwaysCopy || alwaysCopyFile(args.Path, realFileInfo1);
                    doCopyFile(args.Path, path2, args.OriginalPath, args.RelativePath, restoreAction,
                        false, task, realFileInfo1, forceCopy);
                }
                catch (ReplicatorTask.TaskCancelledException)
                {
                }
            }
        };
    }

    /// <summary>
    /// Handles a file found only at the destination: it is deleted only with DeleteFiles outside a
    /// dry run, and otherwise logged as kept.
    /// </summary>
    private void HandleFoundSecondFile(object sender, DualTraverser.FoundFileEventArgs args)
    {
        if (options.DeleteFiles)
        {
            log(LogEventType.DeletingFile, args.Path, args.FileInfo, args.Path.ToString());
            if (!options.DryRun)
            {
                fileReplicator.DeleteDestinationFile(args.Path);
            }
        }
        else
        {
            log(LogEventType.Keeping, args.Path, args.FileInfo, args.Path.ToString());
        }
    }

    /// <summary>
    /// Returns the size of a destination directory: either from the path's cached extended info or
    /// read fresh from disk.
    /// </summary>
    private ulong getDirectorySize(Path dirPath, bool usePathCache)
    {
        // Sizes are only measured when someone listens for size changes; otherwise every directory
        // counts as zero and no deltas are raised.
        if (!MonitorDirectorySizeChange)
            return 0;

        // The cached value falls back to the default when the path has no extended info.
        if (usePathCache)
        {
            return dirPath.ExtendedFileInfo
                .Select(efi => efi.FileSize)
                .OrDefault();
        }
        try
        {
            return ExtendedFileInfo.FromPath(dirPath).FileSize;
        }
        catch
        {
            // An unreadable directory counts as zero so that size tracking never stops the walk.
            return 0UL;
        }
    }

    /// <summary>
    /// Handles a directory present on both sides before its contents. Plain directories are updated
    /// in place. If either side is a reparse point, the destination entry is removed outside
    /// Synchronize mode and the directory is then copied as new.
    /// </summary>
    private EventHandler<DualTraverser.FoundBothFilesEventArgs> HandleFoundBothDirectoriesBefore(ReplicatorTask task)
    {
        return delegate (object sender, DualTraverser.FoundBothFilesEventArgs args)
        {
            if (!args.FileInfo1.IsReparsePoint && !args.FileInfo2.IsReparsePoint)
            {
                var directoryAlreadyExists = true;
                doCreateDestinationDirectory(args.Path1, args.FileInfo1, args.Path2, args.OriginalPath,
                    args.RelativePath, directoryAlreadyExists, task);
            }
            else
            {
                // In Synchronize mode the destination entry is left in place and doCopyDirectory
                // runs directly over it.
                if (options.OperationType != OperationType.Synchronize)
                {
                    if (args.FileInfo2.IsReparsePoint)
                    {
                        log(LogEventType.DeletingReparsePoint, args.Path2, args.FileInfo2,
                            args.Path2.ToString());
                        if (!options.DryRun)
                        {
                            // Errors under a cluster shared volume path are suppressed only for
                            // this delete, then the saved flags are restored.
                            var savedIgnoreErrors = ignoreErrors;
                            var savedTaskIgnoreErrors = task.IgnoreErrors;
                            foreach (var collection in csvCollection)
                            {
                                if (collection.ContainsCSVPath(args.Path2))
                                {
                                    ignoreErrors = true;
                                    task.IgnoreErrors = true;
                                }
                            }

                            fileReplicator.DeleteDestinationReparsePoint(args.Path2);

                            // Restore ignoreError settings
                            ignoreErrors = savedIgnoreErrors;
                            task.IgnoreErrors = savedTaskIgnoreErrors;
                        }
                    }
                    else
                    {
                        log(LogEventType.DeletingDirectory, args.Path2, args.FileInfo2,
                                args.Path2.ToString());
                        if (!options.DryRun && fileReplicator.DeleteDestinationDirectory(args.Path2))
                        {
                            // the issue is that asynchronous operations, such as recycling, can delay
                            var deleted = false;

                            var totalSleepTime = 0;
                            // A successful delete call may leave the directory visible for a short
                            // while, so its absence is polled before the directory is recreated in
                            // its place.
                            for (var attempt = 0; attempt < 5; attempt++)
                            {
                                var proposedTime = 50 * attempt;
                                totalSleepTime += proposedTime;
                                if (!System.IO.Directory.Exists(args.Path2.FullPath))
                                {
                                    deleted = true;
                                    break;
                                }

                                // The wait grows with each attempt because totalSleepTime
                                // accumulates: the sleeps are 0, 50, 150, 300 and 600 ms, so at
                                // most about 1.1 s is spent before the deletion is reported as
                                // unconfirmed.
                                System.Threading.Thread.Sleep(totalSleepTime);
                            }

                            if (!deleted)
                            {
                                log(LogEventType.DeletingDirectory, args.Path2, args.FileInfo2,
                                    $"Unable to confirm that directory {args.Path2} was successfully deleted");
                            }
                        }
                    }
                }

                // Save directory size before creating the new directory, in case we need to retry
                directorySizes[args.Path2] = getDirectorySize(args.Path2, true);

                doCopyDirectory(args.Path1, args.FileInfo1, args.Path2, args.OriginalPath, args.RelativePath, task);
            }
        };
    }

    /// <summary>
    /// Handles a directory found only in the source, before its contents. The destination path is
    /// derived by reparenting from the shadow root to the destination root.
    /// </summary>
    private EventHandler<DualTraverser.FoundFileEventArgs> HandleFoundFirstDirectoryBefore(ReplicatorTask task)
    {
        return delegate (object sender, DualTraverser.FoundFileEventArgs args)
        {
            var path2 = args.Path.Reparent(task.ShadowRoot, task.DestinationRoot);
            // A directory that is new at the destination starts from zero, so its whole size is
            // reported as growth.
            directorySizes[path2] = 0;

            doCopyDirectory(args.Path, args.FileInfo, path2, args.OriginalPath, args.RelativePath, task);
        };
    }

    /// <summary>
    /// Chooses by reparse point action: Duplicate recreates the reparse point itself, SkipAndWarn
    /// reports it and creates nothing, and any other case, including plain directories, creates the
    /// directory.
    /// </summary>
    private void doCopyDirectory(Path path1, FileInfo fileInfo, Path path2, Path originalPath, Path relativePath,
        ReplicatorTask task)
    {
        if (fileInfo.IsReparsePoint && options.ReparsePointAction == Options.ReparsePointActionEnum.Duplicate)
        {
            log(LogEventType.DuplicatingReparsePoint, path1, fileInfo, path2.ToString());
            if (!options.DryRun)
            {
                var success = true;
                // This local handler runs alongside the class-wide one and only records that this
                // one duplication failed, so the catalogue entry is skipped.
                FileReplicator.TwoPathErrorHandler errorHandler = (p1, p2, errorCode) => success = false;
                fileReplicator.DuplicateReparsePointError += errorHandler;
                fileReplicator.DuplicateReparsePoint(path1, path2);
                fileReplicator.DuplicateReparsePointError -= errorHandler;
                if (success)
                {
                    fileCatalogueAddDirectory(originalPath, fileInfo, relativePath);
                }
            }
        }
        else if (fileInfo.IsReparsePoint
                && options.ReparsePointAction == Options.ReparsePointActionEnum.SkipAndWarn)
        {
            // Code 0 is passed because no system error occurred; the entry is only a warning that
            // the reparse point was skipped.
            error(ErrorEventType.SkippingReparsePoint, path1, 0);
        }
        else
        {
            log(LogEventType.CreatingDirectory, path1, fileInfo, path2.ToString());
            if (!options.DryRun)
            {
                // Existence is checked on disk rather than assumed, since the directory may
                // already be there even though it was not reported by the destination walk.
                var directoryAlreadyExists = path2.IsDirectory();
                doCreateDestinationDirectory(path1, fileInfo, path2, originalPath, relativePath,
                        directoryAlreadyExists, task);
            }
        }
    }

    /// <summary>
    /// Creates or updates one destination directory. A catalogue entry is added only when no
    /// creation error was raised.
    /// </summary>
    private void doCreateDestinationDirectory(Path path1, FileInfo fileInfo, Path path2, Path originalPath,
        Path relativePath, bool destinationExists, ReplicatorTask task)
    {
        var success = true;
        // Even when ignoreErrors suppresses reporting on a cluster volume path, this local handler
        // still sees the failure, so the directory is left out of the catalogue.
        FileReplicator.OnePathErrorHandler errorHandler = (p1, errorCode) => success = false;
        var savedIgnoreErrors = ignoreErrors;
        var savedTaskIgnoreErrors = task.IgnoreErrors;
        foreach (var collection in csvCollection)
        {
            if (collection.ContainsCSVPath(path2))
            {
                ignoreErrors = true;
                task.IgnoreErrors = true;
            }
        }

        fileReplicator.CreateDirectoryError += errorHandler;
        fileReplicator.CreateDestinationDirectory(path1, path2, destinationExists);
        fileReplicator.CreateDirectoryError -= errorHandler;

        // Restore ignoreError settings
        ignoreErrors = savedIgnoreErrors;
        task.IgnoreErrors = savedTaskIgnoreErrors;

        if (success)
        {
            fileCatalogueAddDirectory(originalPath, fileInfo, relativePath);
        }
    }

    /// <summary>
    /// Reuses the both-directories handler, so directories found only in the source get the same
    /// attribute, time and size processing once their contents are done.
    /// </summary>
    private EventHandler<DualTraverser.FoundFileEventArgs> HandleFoundFirstDirectoryAfter(ReplicatorTask task)
    {
        return delegate (object sender, DualTraverser.FoundFileEventArgs args)
        {
            // The result of Reparent is discarded, so the handler below receives the source path
            // as it stands.
            args.Path.Reparent(task.ShadowRoot, task.DestinationRoot);
            HandleFoundBothDirectoriesAfter(sender, new DualTraverser.FoundBothFilesEventArgs(args));
        };
    }

    /// <summary>
    /// Runs after a directory's contents. Attributes, ownership and times are applied last so that
    /// creating the children does not change them again afterwards, and then the directory's size
    /// change is reported.
    /// </summary>
    private void HandleFoundBothDirectoriesAfter(object sender, DualTraverser.FoundBothFilesEventArgs args)
    {
        // Attributes and times are applied to a reparse point only when reparse points are
        // followed.
        if (args.FileInfo1.IsReparsePoint
            && options.ReparsePointAction != Options.ReparsePointActionEnum.Follow)
        {
            return;
        }

        // Volume roots are left untouched.
        if (args.Path1.IsVolumeRoot || args.Path2.IsVolumeRoot)
        {
            return;
        }

        if (options.CopyAttributes)
        {
            fileReplicator.CopyDirectoryAttributes(args.Path1, args.Path2);
        }

        if (options.TakeOwnership)
        {
            Security.TakeOwnership(args.Path2, false, options.NewOwnerName);
        }

        if (options.CopyTimeStamps)
        {
            log(LogEventType.SettingTimes, args.Path1, args.FileInfo1, args.Path2.ToString());
            if (!options.DryRun)
            {
                fileReplicator.SetDestinationTimes(args.Path2,
                    args.FileInfo1.CreationTime,
                    args.FileInfo1.ModificationTime);
            }
        }

        // Measured fresh from disk rather than from the cached info, so the size includes what the
        // walk just wrote.
        var currentDirectorySize = getDirectorySize(args.Path2, false);

        // determine any size difference
        if (directorySizes.TryRemove(args.Path2,
                out var oldDirectorySize))
        {
            // Both sizes are cast to long so a shrinking directory gives a negative delta instead
            // of wrapping around.
            var deltaSize = (long)currentDirectorySize - (long)oldDirectorySize;

            // For example, with 1000 stored before and 1500 measured now, +500 is reported. The
            // stored entry was removed by TryRemove, so each directory reports once, and a
            // directory with no stored size reports nothing.
            if (deltaSize != 0)
            {
                OnBackupSizeChange(deltaSize);
            }
        }

        // The usage entry carries the measured size with the destination's times and attributes.
        var fileInfo = new FileInfo(currentDirectorySize, args.FileInfo2.ModificationTime,
            args.FileInfo2.CreationTime, args.FileInfo2.FileAttributes);

        UsageAccumulatorUpdateDirectory(args.Path2, fileInfo);
    }

    /// <summary>
    /// Handles a directory found only at the destination: with DeleteFiles it is removed, as a
    /// reparse point or as a directory; otherwise it is logged as kept.
    /// </summary>
    private void HandleFoundSecondDirectory(object sender, DualTraverser.FoundFileEventArgs args)
    {
        if (options.DeleteFiles)
        {
            if (args.FileInfo.IsReparsePoint)
            {
                log(LogEventType.DeletingReparsePoint, args.Path, args.FileInfo, args.Path.ToString());
                if (!options.DryRun)
                {
                    fileReplicator.DeleteDestinationReparsePoint(args.Path);
                }
            }
            else
            {
                log(LogEventType.DeletingDirectory, args.Path, args.FileInfo, args.Path.ToString());
                if (!options.DryRun)
                {
                    fileReplicator.DeleteDestinationDirectory(args.Path);
                }
            }
        }
        else
        {
            log(LogEventType.Keeping, args.Path, args.FileInfo, args.Path.ToString());
        }
    }

    /// <summary>
    /// Acts on the source path, and only when ClearArchiveBit is set and the run is not a dry run.
    /// </summary>
    private void maybeClearArchiveBit(Path path, FileInfo fileInfo)
    {
        if (options.ClearArchiveBit)
        {
            log(LogEventType.ClearingArchiveBit, path, fileInfo, path.ToString());
            if (!options.DryRun)
            {
                fileReplicator.ClearArchiveBit(path);
            }
        }
    }

    /// <summary>
    /// Writes one file to its destination. It sets the error switch from the restore action,
    /// removes an existing destination when needed, then hard links, moves or copies by option.
    /// Afterwards it clears the source archive bit, schedules any restore at reboot, and restores
    /// the error switch.
    /// </summary>
    private void doCopyFile(Path path1, Path path2, Path originalPath, Path relativePath, RestoreAction restoreAction,
        bool destinationExists, ReplicatorTask task, FileInfo fileInfo, bool noHardLink)
    {
        LoggingHelper.LogVerbose(this, () => $"restoreAction: {restoreAction}, path1: '{path1}', path2: '{path2}', originalPath: '{originalPath}', relativePath: '{relativePath}'");
        var savedIgnoreErrors = ignoreErrors;
        // Errors are suppressed for files the restore action allows to fail; the previous setting
        // is restored at the end of the method, but only on a normal return.
        task.IgnoreErrors = ignoreErrors = restoreAction.IgnoreIfCantRestore;
        // The restore manager may redirect the write to a temporary path; in that case the
        // existing target is not deleted, and the temporary path is registered for restore at
        // reboot below.
        var destinationPath = vssRestoreActionManager.GetTempRestorePath(restoreAction);
        // An existing destination is removed before writing, unless the write goes to a temporary
        // restore path, the run is a dry run, the main data stream is skipped, or the update is in
        // place.
        if (destinationExists && destinationPath == path2 && !options.DryRun && !options.DontCopyMainDataStream && !options.InPlace)
        {
            fileReplicator.DeleteDestinationFile(path2);
        }

        if (fileInfo.IsReparsePoint && !ReparsePoint.DoTreatReparsePointAsFile(fileInfo) &&
            options.ReparsePointAction == Options.ReparsePointActionEnum.SkipAndWarn)
        {
            error(ErrorEventType.SkippingReparsePoint, path1, 0);
            // Returns before the archive bit is cleared and before any restore at reboot is
            // registered for this file.
            return;
        }

        // The HardLink option links the destination to the source file itself instead of copying
        // any data.
        if (options.HardLink)
        {
            log(destinationExists ? LogEventType.Overlinking : LogEventType.Linking, path1, fileInfo,
                path1 + " -> " + destinationPath);
            if (!options.DryRun)
            {
                fileReplicator.CreateHardLink(path1, destinationPath);
            }

            OnFileNotCopied(destinationPath, path1, false, fileInfo);
            fileCatalogueAddFile(originalPath, fileInfo, relativePath);
            UsageAccumulatorUpdateFile(destinationPath, fileInfo, true);
        }
        else if (options.Move)
        {
            log(LogEventType.Moving, path1, fileInfo, path1 + " -> " + destinationPath);
            if (!options.DryRun)
            {
                fileReplicator.MoveFile(path1, destinationPath);
            }

            // An empty actual path is reported because after a move the source no longer holds the
            // file.
            OnFileNotCopied(destinationPath, Path.Empty, false, fileInfo);
            fileCatalogueAddFile(originalPath, fileInfo, relativePath);
            UsageAccumulatorUpdateFile(destinationPath, fileInfo, true);
        }
        else if (options.MoveAtReboot)
        {
            log(LogEventType.MovingAtReboot, path1, fileInfo, path1 + " -> " + destinationPath);
            if (!options.DryRun)
            {
                fileReplicator.MoveFileAtReboot(path1, destinationPath);
            }

            OnFileNotCopied(destinationPath, Path.Empty, false, fileInfo);
            fileCatalogueAddFile(originalPath, fileInfo, relativePath);
            UsageAccumulatorUpdateFile(destinationPath, fileInfo, true);
        }
        else
        {
            // With PreserveHardLinks, the tracker reports whether another link to this file was
            // seen earlier and gives that earlier path; otherwise the info covers this path alone.
            HardLinkTracker.HardLinkInfo hardLinkInfo =
                options.PreserveHardLinks ? hardLinkTracker.AddFile(path1) : new HardLinkTracker.HardLinkInfo(path1);

            // Copies the file data, with a disk space check first and local handlers that catch
            // only this copy's errors. On success it raises the copy events, adds catalogue and
            // usage entries, and sets times and ownership.
            Action copyFile = () =>
            {
                CopyFileResult copyFileResult = null;
                var copySucceeded = true;

                // These local handlers run alongside the class-wide error handlers and only record
                // that this one copy failed.
                FileReplicator.OnePathErrorHandler sourceCopyErrorHandler = (p1, e) => copySucceeded = false;
                FileReplicator.TwoPathErrorHandler destinationCopyErrorHandler = (p1, p2, e) => copySucceeded = false;

                fileReplicator.CopySourceError += sourceCopyErrorHandler;
                fileReplicator.CopyDestinationError += destinationCopyErrorHandler;
                // A reparse point duplication error marks this copy as failed too.
                fileReplicator.DuplicateReparsePointError += destinationCopyErrorHandler;

                log(destinationExists ? LogEventType.Overwriting : LogEventType.Copying, path1,
                        fileInfo, path1 + " -> " + destinationPath);

                // The delegate is attached to the shared replicator only for this copy, so
                // progress reports are raised for the current task's file.
                Action<ulong> progressFunc = task.FoundSourceFileDelegate(originalPath);

                fileReplicator.BytesWrittenDuringFileCopy += progressFunc;

                //  Just before copying a file reveal the backup path
                //  this fires before RequestDiskSpace frees up any space to allow a copy
                OnFileBackupStarting(path1, path2, fileInfo.Size);
                // Space is requested before the check so the requester can free room first;
                // FileBackupStarting fires earlier still, before any space is released.
                RequestDiskSpace(fileInfo.Size);
                // When the space check fails, CopyFile is not called at all and the copy counts as
                // failed.
                if (CheckDiskSpaceOnDestination(path1, fileInfo, destinationPath))
                {
                    copyFileResult = fileReplicator.CopyFile(path1, fileInfo, destinationPath);
                }
                else
                {
                    copySucceeded = false;
                }

                // The progress and error handlers are attached to the shared replicator for just
                // this copy and must be detached before the next file, or every later copy would
                // report into this task.
                fileReplicator.BytesWrittenDuringFileCopy -= progressFunc;

                fileReplicator.CopySourceError -= sourceCopyErrorHandler;
                fileReplicator.CopyDestinationError -= destinationCopyErrorHandler;
                fileReplicator.DuplicateReparsePointError -= destinationCopyErrorHandler;

                // copyFileResult is only assigned when the disk space check passes, and
                // copySucceeded is cleared otherwise, so the dereference below is reached only
                // after a real copy.
                if (copySucceeded)
                {
                    OnFileCopied(path1, destinationPath, fileInfo.Size, copyFileResult.CopiedDataHash);
                    fileCatalogueAddFile(originalPath, fileInfo, relativePath);
                    UsageAccumulatorUpdateFile(destinationPath, fileInfo, false);
                    if (options.CopyTimeStamps)
                    {
                        log(LogEventType.SettingTimes, path1, fileInfo, destinationPath.ToString());
                        if (!options.DryRun)
                        {
                            fileReplicator.SetDestinationTimes(destinationPath,
                                fileInfo.CreationTime, fileInfo.ModificationTime);
                        }
                    }

                    if (options.TakeOwnership)
                    {
                        Security.TakeOwnership(destinationPath, false);
                    }

                    // FileBackupSucceeded is given path2, the requested destination, while
                    // FileCopied above is given the path actually written.
                    OnFileBackupSucceeded(path1, path2, fileInfo.Size);
                }
                else
                {
                    // Files whose restore action allows failure are not marked failed with the
                    // copy manager.
                    if (!restoreAction.IgnoreIfCantRestore)
                    {
                        OnFileBackupFailed(path1);
                    }
                }
            };

            Action copyOrLinkFile = () =>
            {
                // A file already seen under another hard link is linked to the earlier copy
                // instead of copied again; if linking fails the error handler throws
                // CreateHardLinkException and the code falls back to a full copy.
                if (!noHardLink && hardLinkInfo.PreviouslySeen)
                {
                    // The earlier link's source path is mapped to the destination tree, which is
                    // where its copy was written. The new destination becomes another link to that
                    // copy.
                    var hardLinkSource = hardLinkInfo.Path.Reparent(task.ShadowRoot, task.DestinationRoot);
                    log(LogEventType.Linking, path1, fileInfo,
                        hardLinkSource + " -> " + destinationPath);
                    try
                    {
                        if (!options.DryRun)
                        {
                            fileReplicator.CreateHardLink(hardLinkSource, destinationPath);
                        }

                        OnFileNotCopied(destinationPath, hardLinkSource, true, fileInfo);
                        fileCatalogueAddFile(originalPath, fileInfo, relativePath);
                        UsageAccumulatorUpdateFile(destinationPath, fileInfo, true);
                    }
                    catch (CreateHardLinkException)
                    {
                        copyFile();
                    }
                }
                else
                {
                    copyFile();
                }
            };
            // Without a link root the file is copied or linked within this tree; with one, the
            // matching path in the earlier backup is tried first.
            task.MLinkDestRoot.Match(
                copyOrLinkFile,
                linkDestRoot =>
                {
                    // The same relative path under the link root. For example, destination
                    // root/x/f maps to link root/x/f.
                    var linkDestPath = path2.Reparent(task.DestinationRoot, linkDestRoot);
                    // When no file exists at that path in the earlier backup, the file is copied
                    // or linked within this tree instead.
                    FileInfo.MaybeFromPath(linkDestPath).Match(
                        copyOrLinkFile,
                        linkDestFileInfo =>
                        {
                            try
                            {
                                // Linking against the earlier backup happens only when the files
                                // compare equal and the link count leaves room. A MaxLinkCount of
                                // zero or less, or of 1024 or more, disables the count check; for
                                // example, with a limit of 10, a target already holding 10 links
                                // is copied instead.
                                if (!noHardLink &&
                                    compareFiles(fileInfo, linkDestFileInfo) &&
                                    (options.MaxLinkCount <= 0 || options.MaxLinkCount >= 1024 ||
                                     (long)ExtendedFileInfo.FromPath(linkDestPath).NumberOfLinks <
                                     options.MaxLinkCount))
                                {
                                    log(LogEventType.Linking, path1, fileInfo,
                                        linkDestPath + " -> " + destinationPath);
                                    if (!options.DryRun)
                                    {
                                        fileReplicator.CreateHardLink(linkDestPath, destinationPath);
                                    }

                                    OnFileNotCopied(destinationPath, linkDestPath, true, fileInfo);
                                    fileCatalogueAddFile(originalPath, fileInfo, relativePath);
                                    UsageAccumulatorUpdateFile(destinationPath, fileInfo, true);
                                }
                                else
                                {
                                    copyOrLinkFile();
                                }
                            }
                            catch
                            {
                                // Any failure while comparing, reading the link count or linking,
                                // including CreateHardLinkException, falls back to copying or
                                // linking within this tree.
                                copyOrLinkFile();
                            }
                        });
                });
        }

        // Set this *after* copying the file, or it prevents the file from being copied
        maybeClearArchiveBit(path1, fileInfo);

        if (restoreAction.RestoreAtReboot)
        {
            vssRestoreActionManager.AddRestoreAtReboot(destinationPath, restoreAction);
        }

        // Restores the saved switch on both the task and the instance, so the next file starts
        // from the value that was in force before this call.
        task.IgnoreErrors = ignoreErrors = savedIgnoreErrors;
    }

    /// <summary>
    /// Used for whole-root moves; the source's file info is read only for the log entry and stays
    /// Empty when the source cannot be read.
    /// </summary>
    private void doMove(Path source, Path destination)
    {
        var fileInfo = FileInfo.Empty;

        {
            foreach (var fi in FileInfo.MaybeFromPath(source))
            {
                fileInfo = fi;
            }
        }

        if (options.Move)
        {
            log(LogEventType.Moving, source, fileInfo, destination.ToString());
            if (!options.DryRun)
            {
                fileReplicator.MoveFile(source, destination);
            }
        }
        else if (options.MoveAtReboot)
        {
            log(LogEventType.MovingAtReboot, source, fileInfo, destination.ToString());
            if (!options.DryRun)
            {
                fileReplicator.MoveFileAtReboot(source, destination);
            }
        }
    }

    /// <summary>
    /// Handles a source read failure: counts it against MaxErrors, reports it as an encrypted or
    /// plain source error, throws for fatal codes, and otherwise marks the source error state.
    /// </summary>
    [CoverageExclude]
    private void HandleCopySourceError(Path path1, int errorCode)
    {
        if (!ignoreErrors)
        {
            // The flag is overwritten on every source error rather than latched, so only the most
            // recent error decides it; it is later checked once the walk ends, to turn that last
            // error into a fatal one.
            dedupRoleNotInstalledErrorFound = errorCode == 0x20000001;

            try
            {
                CheckForTooManyErrors();
            }
            catch (TooManyErrorsException)
            {
                // When the error limit is reached and the last error was the deduplication one,
                // the more specific unrecoverable exception replaces the generic one so the caller
                // sees the role message.
                if (dedupRoleNotInstalledErrorFound)
                {
                    //  Replace the TooManyErrorsException with our new exception. This will terminate the task since it is "Unrecoverable"
                    throw new DataDeduplicationRoleIsNotInstalledException();

                }

                throw;
            }

            ErrorEventType errorType;
            // The error type depends on whether the source file is NTFS-encrypted, so listeners
            // can report that case separately.
            if (FileRoutines.IsEncryptedByNTFS(path1.LogicalPath))
            {
                errorType = ErrorEventType.CopyingSourceEncrypted;
            }
            else
            {
                errorType = ErrorEventType.CopyingSource;
            }

            error(errorType, path1, errorCode);

            CheckForUnrecoverableError(errorCode);

            // Reached only when CheckForUnrecoverableError returns, so a fatal code throws before
            // the source error state changes.
            SourceCopyErrorState.RecordError();
        }
    }

    [CoverageExclude]
    private void HandleCopyDestinationError(Path sourcePath, Path destPath, int errorCode)
    {
        // Counted and reported like source errors, and then the destination error state is marked
        // once the fatal check passes.
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();

            // Depending on the option, the message shows the source path next to the destination
            // path, or the destination path alone.
            error(ErrorEventType.CopyingDestination, destPath,
                options.ShowFullDestPathInErrorMessage ? Maybe<Path>.Nothing : Maybe<Path>.Just(sourcePath), errorCode);
            CheckForUnrecoverableError(errorCode);
            DestinationCopyErrorState.RecordError();
        }
    }

    /// <summary>
    /// Link failures are reported but not counted against MaxErrors and not checked for fatal
    /// codes, since the copy path falls back to a full copy.
    /// </summary>
    [CoverageExclude]
    private void HandleCreateHardLinkError(Path path1, Path path2, int errorCode)
    {
        // The throw is caught in the copy path, which then falls back to a normal copy.
        if (!ignoreErrors)
        {
            error(ErrorEventType.Linking, path1, path2, errorCode);
            throw new CreateHardLinkException();
        }
    }

    [CoverageExclude]
    private void HandleDuplicateReparsePointError(Path path1, Path path2, int errorCode)
    {
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();
            error(ErrorEventType.DuplicatingReparsePoint, path1, path2, errorCode);

            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleDeleteFileError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();
            // Code 5 is access denied; a read-only target is reported separately so the cause is
            // clear.
            var errorType = errorCode == 5 && fileReplicator.IsReadOnly(path)
                ? ErrorEventType.DeletingFileReadonly
                : ErrorEventType.DeletingFile;
            error(errorType, path, errorCode);

            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleDeleteDirectoryError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();
            error(ErrorEventType.DeletingDirectory, path, errorCode);

            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleDeleteReparsePointError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();
            error(ErrorEventType.DeletingReparsePoint, path, errorCode);

            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleCreateDirectoryError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            CheckForTooManyErrors();
            error(ErrorEventType.CreatingDirectory, path, errorCode);
            // The directory is marked as failed before the fatal check, so the failure is recorded
            // even if the run then stops.
            OnDirectoryBackupFailed(path);
            CheckForUnrecoverableError(errorCode);
        }
    }

    /// <summary>
    /// Attribute copy failures are reported and checked for fatal codes, but not counted against
    /// MaxErrors.
    /// </summary>
    [CoverageExclude]
    private void HandleCopyDirectoryAttributesError(Path source, Path destination, int errorCode)
    {
        if (!ignoreErrors)
        {
            error(ErrorEventType.CopyingDirectoryAttributes, source, destination, errorCode);

            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleClearArchiveBitError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            error(ErrorEventType.ClearingArchiveBit, path, errorCode);
            CheckForUnrecoverableError(errorCode);
        }
    }

    [CoverageExclude]
    private void HandleSetDestinationTimesError(Path path, int errorCode)
    {
        if (!ignoreErrors)
        {
            error(ErrorEventType.SettingTimes, path, errorCode);
            CheckForUnrecoverableError(errorCode);
        }
    }

    /// <summary>
    /// Combines selections parsed from the selection file with inline selections from the options.
    /// It is called once per task, so the file is parsed again for each task.
    /// </summary>
    private Maybe<SelectionInfo> getSelectionInfo()
    {
        var mSelections = options.MaybeBackupSelectionFile.Map(p => new BackupSelectionsParser(p.LogicalPath).Parse())
            .MPlus(options.MaybeSelections);

        // Nothing when neither source gives selections; buildSourceFilter then includes
        // everything.
        return mSelections.Map(selections => SelectionInfo.FromSelections(selections));
    }

    /// <summary>
    /// Starts from a filter that accepts everything, hides the cluster directory in some in-place
    /// runs, and always ANDs in the special-files exclusion.
    /// </summary>
    private Filter buildDestinationFilter(ReplicatorTask task)
    {
        var filter = Filter.True;
        foreach (var collection in csvCollection)
        {
            // In-place runs on a source outside the cluster volumes hide the fixed cluster
            // directory name at the destination.
            if (options.InPlace && !collection.ContainsCSVPath(task.SourceRoot))
            {
                filter = new IgnoreDirectoryNameFilter(
                        new Path.Component(ClusterSharedVolume.ClusterSharedVolume.CSVFixedDirName));
            }
        }

        // Special backup mode files should always be excluded
        // Otherwise we will not be able to update them properly and problems arise when we restore on top of an existing backup
        filter &= options.SpecialFilesExcludeFilter;

        return filter;
    }

    /// <summary>
    /// Builds the source filter for one task by ANDing time limits, depth, the System Volume
    /// Information exclusion, reparse point handling, selections with wildcard exclusions, and the
    /// special-files exclusion.
    /// </summary>
    private Filter buildSourceFilter(ReplicatorTask task, FileInfo fileInfo, Filter componentInclusionsExclusionsFilter)
    {
        var filter = Filter.True;

        var anyTimeFilters = false;
        var timeFilters = Filter.False;
        if (options.ModifiedSince != null)
        {
            anyTimeFilters = true;
            // For example, with ModifiedSince and UseArchiveBit both set, a file passes if it was
            // modified since that time or has its archive bit set.
            timeFilters |= new ModificationTimeFilter(options.ModifiedSince.Value);
        }

        if (options.CreatedSince != null)
        {
            anyTimeFilters = true;
            timeFilters |= new CreationTimeFilter(options.CreatedSince.Value);
        }

        if (options.ModifiedRecent != null)
        {
            anyTimeFilters = true;
            timeFilters |= new ModificationTimeFilter(options.ModifiedRecent.Value);
        }

        if (options.CreatedRecent != null)
        {
            anyTimeFilters = true;
            timeFilters |= new CreationTimeFilter(options.CreatedRecent.Value);
        }

        if (options.UseArchiveBit)
        {
            anyTimeFilters = true;
            timeFilters |= new ArchiveBitFilter();
        }

        // The time and archive bit filters are ORed together, so one match is enough; without any
        // of them no time filter is applied.
        if (anyTimeFilters)
        {
            filter &= timeFilters;
        }

        if (options.MaxDepth != null)
        {
            // The depth limit is cast to int when the filter is built.
            filter &= new DepthBoundedFilter((int)options.MaxDepth);
        }

        if (options.IgnoreSystemVolumeInformationFolder)
        {
            filter &= new IgnoreSystemVolumeInformationFolderFilter();
        }

        switch (options.ReparsePointAction)
        {
            case Options.ReparsePointActionEnum.Ignore:
                filter &= new IgnoreReparsePointsFilter();
                break;
            case Options.ReparsePointActionEnum.SkipAndWarn:
                // The filter is created from the task root's own file info, read in DoReplicate
                // before filtering.
                filter &= StopAtReparsePointFilter.Create(fileInfo);
                break;
        }

        // include exclusions for this top-level object
        var fileInclusionsExclusionsFilter = componentInclusionsExclusionsFilter;
        // With no selections, inclusions reset to everything; with selections, the component
        // filter is widened by the selection filter of this root.
        getSelectionInfo().Match(
            () => { fileInclusionsExclusionsFilter = Filter.True; },
            info =>
            {
                // combine filters
                var includeFilter = new SelectionFilter(info.LookupDirectory(task.SourceRoot));

                // These start as False so that ORing in matching wildcards builds up each group,
                // and an empty group excludes nothing once negated.
                var exclFileWc = Filter.False;
                var exclFolderWc = Filter.False;
                var exclAllWc = Filter.False;

                // add wildcards only if they are applicable to our root folder
                foreach (var wcs in options.WildcardExclusions)
                {
                    // Wildcards only apply when they are relative or based at or under this task's
                    // root, and they are moved onto the shadow root because the walk runs there.
                    if (wcs.BaseFolder.IsRelativePath || wcs.BaseFolder == task.SourceRoot ||
                        wcs.BaseFolder.IsSubPath(task.SourceRoot))
                    {
                        // change path to point to shadow copy

                        var wildCardExclusionFilter = wcs.ReparentPath(task.SourceRoot, task.ShadowRoot).Filter;

                        if (wcs.IsApplicableToFilesAndFolders)
                        {
                            exclAllWc |= wildCardExclusionFilter;
                        }
                        else if (wcs.IsApplicableToFiles)
                        {
                            exclFileWc |= wildCardExclusionFilter;
                        }
                        else
                        {
                            exclFolderWc |= wildCardExclusionFilter;
                        }
                    }
                }

                // File wildcards never exclude directories and folder wildcards never exclude
                // files; combined wildcards exclude both.
                var selFilter = includeFilter &   //  Wildcards match files in selected folders
                                (new IsDirectoryFilter() | !exclFileWc) & (!new IsDirectoryFilter() | !exclFolderWc) &
                                !exclAllWc;
                // exclusions applicable to this tree


                // add other rules that only apply to this tree
                fileInclusionsExclusionsFilter |= selFilter;
            });

        // The selection result is ANDed with the earlier limits, so a file must pass both the
        // selection and every time, depth and reparse rule.
        filter &= fileInclusionsExclusionsFilter;
        filter &= options.SpecialFilesExcludeFilter;

        return filter;
    }

    private void CheckForTooManyErrors()
    {
        errorCount++;
        // Every counted error raises the total, and the limit is exceeded strictly; with MaxErrors
        // set to 3, the fourth counted error throws.
        if (errorCount > options.MaxErrors)
        {
            throw new TooManyErrorsException();
        }
    }

    /// <summary>
    /// These error codes end the whole run instead of one file; any other code is reported and the
    /// walk continues.
    /// </summary>
    private static void CheckForUnrecoverableError(int errorCode)
    {
        switch (errorCode)
        {
            case 6:
                throw new InvalidHandleException();
            case ERROR_CRC:
                throw new CrcException();
            case 53:
                throw new BadNetpathException();
            case ERROR_NETWORK_ACCESS_DENIED:
                throw new NetworkAccessDeniedException();
            case 64:
                throw new NetnameDeletedException();
            case 112:
                throw new DiskFullException();
            case 55:
                throw new DeviceNotExistException();
            default:
                break;
        }
    }

    /// <summary>
    /// The same code list decides the answer here, so this result always agrees with what the error
    /// handlers treat as fatal.
    /// </summary>
    public static bool IsUnrecoverablError(int errorCode)
    {
        try
        {
            CheckForUnrecoverableError(errorCode);
            return false;
        }
        catch (UnrecoverableException)
        {
            return true;
        }
    }

    /// <summary>
    /// Paths inside the shadow copy are mapped back to the source path while a task is running;
    /// outside a task the path is returned as it is.
    /// </summary>
    private Path translateSnapshotPath(Path path)
    {
        // convert errorMessage paths to logical paths

        foreach (var task in mCurrentTask)
        {
            return path.Reparent(task.ShadowRoot, task.SourceRoot);
        }

        return path;
    }

    private bool compareFiles(FileInfo fileInfo1, FileInfo fileInfo2)
    {
        return fileComparer.CompareFiles(fileInfo1, fileInfo2);
    }

    /// <summary>
    /// Raised with the signed change in a directory's size; nothing happens when no handler is set.
    /// </summary>
    private void OnBackupSizeChange(long delta)
    {
        backupSizeChange?.Invoke(delta);
    }

    public Action<long> BackupSizeChange
    {
        set
        {
            // Stored so MonitorDirectorySizeChange turns on directory measurement here, and also
            // subscribed on the file replicator for changes it reports itself.
            backupSizeChange = value;
            // The setter also subscribes the replicator; setting it twice leaves the earlier
            // handler subscribed.
            fileReplicator.BackupSizeChange += value;
        }
    }

    private bool MonitorDirectorySizeChange => backupSizeChange != null;

    /// <summary>
    /// The requester's result is discarded; CheckDiskSpaceOnDestination runs next and decides on
    /// its own whether the copy may go ahead.
    /// </summary>
    private void RequestDiskSpace(ulong diskSpaceRequried)
    {
        if (diskSpaceRequester != null)
        {
            diskSpaceRequester(diskSpaceRequried);
        }
    }

    /// <summary>
    /// Returns true when checking is off or when inputs are null. Otherwise it compares the source
    /// size with the destination volume's free space plus the size of any file that will be
    /// replaced.
    /// </summary>
    private bool CheckDiskSpaceOnDestination(Path sourceFilePath, FileInfo sourceFileInfo, Path destinationPath)
    {
        if (!options.CheckDestinationDiskSpace)
            return true;

        if (sourceFileInfo == null || destinationPath == null)
            return true;

        var hasSpace = true;
        // If no branch can query a drive, free space stays at the maximum and the copy is allowed;
        // the same holds when the query throws, because hasSpace stays true.
        var freeSpace = ulong.MaxValue;
        ulong existingFileSize = 0;

        try
        {
            // An existing file is measured on its parent's volume and its own size counts as
            // reclaimable. A directory is queried directly. A path that does not exist yet is
            // queried through its parent, or through itself when it has no parent.
            if (destinationPath.IsFile())
            {
                freeSpace = Drive.GetDiskFreeSpace(destinationPath.Parent.FullPath);
                existingFileSize = ExtendedFileInfo.FromPath(destinationPath).FileSize;
            }
            else if (destinationPath.IsDirectory())
            {
                freeSpace = Drive.GetDiskFreeSpace(destinationPath.FullPath);
            }
            else if (!destinationPath.Parent.IsEmpty)
            {
                freeSpace = Drive.GetDiskFreeSpace(destinationPath.Parent.FullPath);
            }
            else if (!destinationPath.IsEmpty)
            {
                freeSpace = Drive.GetDiskFreeSpace(destinationPath.FullPath);
            }

            // The size of the file being replaced is added to the free space because overwriting
            // releases it. For example, 100 bytes free plus an existing 50-byte file allows a
            // source of up to 149 bytes.
            hasSpace = (freeSpace + existingFileSize) > sourceFileInfo.Size;
        }
        catch (Exception ex)
        {
            LoggingHelper.LogError(this, $"Failed getting disk free space for '{destinationPath.FullPath}'", ex);
        }

        // Out-of-space is reported through error(), which neither counts it against MaxErrors nor
        // throws; the caller treats the copy as failed and marks the file failed unless its
        // restore action allows that.
        if (!hasSpace)
        {
            var message
                = $"Insufficient disk space to copy file '{sourceFilePath?.FullPath}' ({sourceFileInfo.Size} b) to '{destinationPath.FullPath}'. freeSpace: {freeSpace} b, existingFileSize: {existingFileSize} b";

            LoggingHelper.LogError(this, message);

            log(LogEventType.Copying, sourceFilePath, sourceFileInfo, message);
            // The error code given is the same disk-full code that CheckForUnrecoverableError maps
            // to DiskFullException, but it is only reported here, not thrown.
            error(ErrorEventType.CopyingDestination, sourceFilePath, destinationPath, 112);
        }

        return hasSpace;
    }
}
