/*
 * Runs a set of rsync copy tasks, one per source path, against volume snapshots and can then copy
 * a file catalogue to its own destination. Replicate first touches always-backup VSS files and
 * raises VssStart. It then builds a CopyManager over the task source paths and rewrites selections
 * onto snapshot paths. Next it runs each task through the single shared RsyncWrapper under the
 * backup privilege, and finally runs the catalogue task. A task's handlers are attached to the
 * wrapper only while that task synchronises. Several methods save, clear and then restore parts of
 * the shared options around a one-off Synchronise call, so those save and restore steps must stay
 * paired.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Replicator.Privileges;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;
using DiskUsage = WelmeVio.Traverser.DiskUsage;
using JetBrains.Annotations;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Rsync
{
    /// <summary>
    /// Tasks must be added through Add before Replicate, because Replicate builds its CopyManager
    /// from the keys present at that moment.
    /// </summary>
    [Serializable]
	public class RsyncReplicator : ICancelManager
	{
		/// <summary>
		/// Shared with the wrapper built in the constructor, so any flag changed here also changes
		/// the wrapper's next rsync run.
		/// </summary>
		private readonly Options options;
		[NotNull] private readonly RsyncWrapper wrapper;
		/// <summary>
		/// Keyed by source path, so calling Add again with the same source replaces the earlier
		/// task instead of adding a second one.
		/// </summary>
		private readonly Dictionary<Path, Task> tasks = new Dictionary<Path, Task>();
		/// <summary>
		/// Holds at most one task, set by AddFileCatalogueBuilderInstructions and run by
		/// backupFileCatalogue after all the copy tasks.
		/// </summary>
		private Maybe<Task> mBackupFileCatalogue = Maybe<Task>.Nothing;
		/// <summary>
		/// Set only when the catalogue has a password; it names a temporary file that receives the
		/// encrypted catalogue and is deleted after the upload.
		/// </summary>
		private Maybe<Path> mEncryptedCatalogueTmpFile = Maybe<Path>.Nothing;
		private Maybe<IVssBackupReporter> mVssBackupReporter = Maybe<IVssBackupReporter>.Nothing;
		private Maybe<ClusterSharedVolumeCollection> csvCollection = Maybe<ClusterSharedVolumeCollection>.Nothing;
		/// <summary>
		/// The wrapper registers this same manager, so cancellers registered on this class also
		/// reach the running rsync process.
		/// </summary>
		private CancelManager cancelManager = new CancelManager();
		/// <summary>
		/// The PostProcessor of these instructions is set in getFileCatalogueBuilder and cleared
		/// again in Replicate's finally block.
		/// </summary>
		private Maybe<FileCatalogueBuilder.Instructions> mFileCatalogueBuilderInstructions = Maybe<FileCatalogueBuilder.Instructions>.Nothing;

		public RsyncReplicator(Options options)
		{
		    this.options = options;
		    wrapper = new RsyncWrapper(options);
		    // Forwards all wrapper output to this class's OutputEvent; doTask adds each task's own
		    // handler on top of this one.
		    wrapper.OutputEvent += OnOutputEvent;
		    wrapper.RegisterCanceller(cancelManager);
		}

		public IVssBackupReporter VssBackupReporter
		{
			// Kept as a Maybe and handed to CopyManager.BackupComplete; it stays Nothing unless
			// this setter is called.
			set { mVssBackupReporter = Maybe<IVssBackupReporter>.Just(value); }
		}

        public ClusterSharedVolumeCollection ClusterSharedVolumeCollection
        {
            set { csvCollection = Maybe<ClusterSharedVolumeCollection>.Just(value); }
        }

		/// <summary>
		/// Subscribes the task's handlers only for the duration of Synchronise, so one task's
		/// output and file events never reach another task. OrigSourcePath is set to the task's
		/// source root while the snapshot path is being synchronised, and is reset to Path.Empty
		/// afterwards.
		/// </summary>
		private TreeReplicator.TaskOutcome doTask(Task task)
		{
			task.OnTaskStart();
			wrapper.LogEvent += task.OnFoundSourceFile;
			wrapper.OutputEvent += task.OnOutputText;
			wrapper.OrigSourcePath = task.SourceRoot;
			// Reads from ShadowRoot, which Replicate has set to the snapshot copy of SourceRoot,
			// not from the live source.
			var exitCode = wrapper.Synchronise(task.ShadowRoot, task.Destination, task.LinkDest);
			wrapper.OrigSourcePath = Path.Empty;
			wrapper.OutputEvent -= task.OnOutputText;
			wrapper.LogEvent -= task.OnFoundSourceFile;
			// For example, PartialTransferDueToVanishedSourceFiles maps to MinorWarnings, and the
			// task's TaskEnd subscribers receive both that outcome and the raw exit code.
			var taskOutcome = exitCode2TaskOutcome(exitCode);
			task.OnTaskEnd(taskOutcome, exitCode);
		    return taskOutcome;
		}

	    /// <summary>
	    /// For each file that VssApplicationSupport lists for each VSS selection, this sets the
	    /// destination times from the file's current UTC creation time and a single "now" value
	    /// taken once for the whole loop. It runs before any snapshot is created.
	    /// </summary>
	    private void TouchVssFileMetadata()
		{
           FileReplicator fileReplicator = new LocalFileReplicator(options);
           DateTime now = DateTimeEx.Now; 
           foreach (IVssSelections vssSelection in options.VssSelections)
           {
               foreach (var file in VssApplicationSupport.GetFilesToAlwaysBackup(vssSelection))
               {
                   fileReplicator.SetDestinationTimes(file, System.IO.File.GetCreationTimeUtc(file.NormalPath), now);
               }
           }
		}

        public void Replicate()
        {
            // Passes a null collector, which reaches FileCataloguePostProcessorForVssSummary
            // unchanged when Exchange or Hyper-V VSS is present.
            Replicate(null);
        }

		public void Replicate(IHyperVGuestInfoCollector hyperVGuestInfoCollector)
		{
            // Cancelling is switched off before the snapshot phase begins.
            cancelManager.CancelEnabled = false;
		    TouchVssFileMetadata();
            // VssStart is raised before snapshots are created, and VssEnd(Succeeded) once
            // CopyManager.Create returns. A SnapshotException escaping anywhere in the try block
            // raises VssEnd(Failed) and is then rethrown.
            OnVssStart();

            try
		    {
		        // Hooked before creation so that writer failures during snapshotting reach
		        // WriterFailure subscribers.
		        foreach (var snapshotOptions in options.SnapshotOptions)
		            snapshotOptions.WriterFailureFunc = OnWriterFailure;

		        // Disposed at the end of this block, after the catalogue backup has run.
		        using (var copyManager = CopyManager.Create(options, tasks.Keys, csvCollection))
		        {
		            copyManager.TranslatePathError += onTranslatePathError;
		            OnVssEnd(TreeReplicator.TaskOutcome.Succeeded);

		            copyManager.VerifySnapshots(OnVerifySnapshots);
		            // Must come before the task loop, because rsync reads from snapshot paths and
		            // the include and exclude rules have to name those same paths. Exclusions and
		            // inclusions supplied by the copy manager are appended afterwards.
		            translateSelectionsAndExclusions(copyManager);
		            options.AddVssExclusions(copyManager.Exclusions);
		            options.AddVssInclusions(copyManager.Inclusions);

		            // Enabled for both the copy tasks and the catalogue backup, and released when
		            // this block ends.
		            using (var priv = new Privilege("SeBackupPrivilege"))
		            {
		                priv.Enable();
                        try
                        {
		                    // Nothing when no catalogue instructions were given; in that case
		                    // every loop over it below does nothing.
		                    using (var maybeFileCatalogueBuilder = getFileCatalogueBuilder(hyperVGuestInfoCollector))
		                    {
		                        try
		                        {
		                            foreach (var task in tasks.Values)
		                            {
		                                // Replaces the ShadowRoot that the Task constructor set to
		                                // SourceRoot, so OnFoundSourceFile starts reparenting
		                                // snapshot paths back to source paths.
		                                task.ShadowRoot = copyManager.TranslatePath(task.SourceRoot);
		                                task.mFileCatalogueBuilder = maybeFileCatalogueBuilder;
		                                // Any outcome other than Succeeded, including
		                                // MinorWarnings and Cancelled, marks the directory as
		                                // failed.
		                                if (doTask(task) != TreeReplicator.TaskOutcome.Succeeded)
		                                    copyManager.SetDirectoryFailed(task.ShadowRoot);
		                            }

		                            // Checked only after every task has gone through doTask; on
		                            // cancellation all directories and the catalogue builder are
		                            // marked failed.
		                            if (Cancelled)
		                            {
		                                copyManager.SetAllFailed();

		                                foreach (var builder in maybeFileCatalogueBuilder)
		                                    builder.SetBackupFailed();
		                            }
		                        }
		                        catch
		                        {
		                            // Any exception marks everything failed before it is rethrown;
		                            // the finally block still reports BackupComplete.
		                            copyManager.SetAllFailed();

		                            foreach (var builder in maybeFileCatalogueBuilder)
		                                builder.SetBackupFailed();

		                            throw;
		                        }
		                        finally
		                        {
		                            copyManager.BackupComplete(maybeFileCatalogueBuilder, mVssBackupReporter);
		                        }
		                    }
		                }
                        finally
                        {
                            // Runs whether the copy succeeded or threw, so the post processor set
                            // in getFileCatalogueBuilder does not outlive this run.
                            foreach (var instr in mFileCatalogueBuilderInstructions)
                            {
                                instr.PostProcessor = null;
                            }
                        }

		                // Runs after the catalogue builder has been disposed but while the
		                // privilege and snapshots are still held.
		                backupFileCatalogue();
		            }
		        }
		    }
		    catch (SnapshotException)
		    {
		        OnVssEnd(TreeReplicator.TaskOutcome.Failed);
		        throw;
		    }
		}

		/// <summary>
		/// Does nothing after cancellation. With a password, the encrypted catalogue is written
		/// into a temporary file, and that file's directory is the catalogue task's source. Without
		/// a password, the catalogue directory is copied directly and DeleteFiles is forced on.
		/// </summary>
		private void backupFileCatalogue()
		{
		    if (Cancelled)
		        return;

		    var deleteFiles = true;

		    foreach (var tmpFile in mEncryptedCatalogueTmpFile)
		    {
		        // With an encrypted temporary source, destination deletion is turned off for the
		        // catalogue run.
		        deleteFiles = false;
		        new TreeReplicator(options).CreateDestinationParents(tmpFile.Parent);

		        foreach (var instr in mFileCatalogueBuilderInstructions)
		        {
		            FileCatalogue.FileCatalogue.CreateEncryptedCatalogue(instr.CataloguePath, instr.RsyncryptoKeysPassword, tmpFile);
		        }
		    }

		    foreach (var task in mBackupFileCatalogue)
		    {
		        // Clearing the selections and encryption options lets the catalogue directory be
		        // copied whole, without the user's filters or rsync encryption; they are restored
		        // in the reverse order.
		        options.SaveAndClearAllSelections();
		        options.SaveAndClearEncryptionOptions();

		        var delFiles = options.DeleteFiles;
		        // The caller's DeleteFiles value is saved and put back after this single run.
		        options.DeleteFiles = deleteFiles;
		        doTask(task);
		        options.DeleteFiles = delFiles;

		        options.RestoreEncryptionOptions();
		        options.RestoreAllSelections();
		    }

		    // The temporary file and its directory are removed after the upload; a failure is
		    // logged and not rethrown.
		    foreach (var tmpFile in mEncryptedCatalogueTmpFile)
		    {
		        var fileReplicator = new LocalFileReplicator(options);
		        try
		        {
		            fileReplicator.DeleteDestinationFile(tmpFile);
		            fileReplicator.DeleteDestinationDirectory(tmpFile.Parent);
		        }
		        catch (Exception e)
		        {
		            LoggingHelper.LogError(this, string.Format("Cannot delete catalogue '{0}'", tmpFile.FullPath), e,
		                category: "backupFileCatalogue");
		        }
		    }
		}

		public event TreeReplicator.TaskStartHandler VssStart;

        /// <summary>
        /// Each On method raises its event only when there are subscribers.
        /// </summary>
        private void OnVssStart()
        {
            if (VssStart != null)
            {
                VssStart();
            }
        }

        public event TreeReplicator.TaskEndHandler VssEnd;

        private void OnVssEnd(TreeReplicator.TaskOutcome outcome)
        {
            if (VssEnd != null)
            {
                VssEnd(outcome);
            }
        }

        public event SnapshotVerifier VerifySnapshots;

        /// <summary>
        /// Passed to CopyManager.VerifySnapshots so that subscribers can check the writer metadata
        /// against snapshot paths.
        /// </summary>
        private void OnVerifySnapshots(
            WriterMetadataCollection wmc,
            Func<Path, Path> toSnapshotPath,
            IVssFailureManager failureManager)
        {
            if (VerifySnapshots != null)
            {
                VerifySnapshots(wmc, toSnapshotPath, failureManager);
            }
        }

        public event Action<Path, Exception> TranslatePathError; 

        /// <summary>
        /// Forwards translation errors from the CopyManager, giving the volume that failed and the
        /// exception.
        /// </summary>
        private void onTranslatePathError(Path volume, Exception e)
        {
            if (TranslatePathError != null)
                TranslatePathError(volume, e);
        }

        public event RsyncWrapper.OutputTextHandler OutputEvent;

        private void OnOutputEvent(Maybe<string> text, bool detailed)
        {
            if (OutputEvent != null)
                OutputEvent(text, detailed);
        }

        public event WriterFailureHandler WriterFailure;

        /// <summary>
        /// Installed as the WriterFailureFunc of every snapshot option in Replicate.
        /// </summary>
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

        private bool Cancelled
		{
			// Reads the manager that is shared with the wrapper.
			get { return cancelManager.Cancelled; }
		}

		public void RegisterCanceller(IGetCancelProperty canceller)
		{
			cancelManager.RegisterCanceller(canceller);
		}

		public void UnregisterCanceller(IGetCancelProperty canceller)
		{
			cancelManager.UnregisterCanceller(canceller);
		}

		public void Add(Path sourcePath,
			ICygwinPath destPath,
			IEnumerable<Path> linkDestPath,
			RsyncWrapper.LogEventHandler foundSourceFile,
			RsyncWrapper.OutputTextHandler outputTextHandler,
			TreeReplicator.TaskStartHandler taskStart,
			TaskEndHandler taskEnd)
		{
			// The Task constructor skips any null handler, so callers may pass null for events
			// they don't need.
			tasks[sourcePath] = new Task(sourcePath, destPath, linkDestPath, foundSourceFile, outputTextHandler, taskStart, taskEnd);
		}

        /// <summary>
        /// Calling this again replaces the earlier instructions. Only one catalogue task is kept,
        /// so the last BackupCatalogueDirectory value wins.
        /// </summary>
        public void AddFileCatalogueBuilderInstructions(
            FileCatalogueBuilder.Instructions instr,
            RsyncWrapper.LogEventHandler foundSourceFile,
            RsyncWrapper.OutputTextHandler outputTextHandler,
            TreeReplicator.TaskStartHandler taskStart,
            TaskEndHandler taskEnd)
        {
            mFileCatalogueBuilderInstructions = instr;

            foreach (var bpath in instr.BackupCatalogueDirectory)
            {
                Path catalogueDirectory;
                // With no password, the catalogue directory is copied as it is. Otherwise a random
                // temporary directory becomes the source, and the catalogue file name inside it
                // becomes the target of encryption.
                if (string.IsNullOrEmpty(instr.RsyncryptoKeysPassword))
                {
                    catalogueDirectory = instr.CatalogueDirectory;
                }
                else
                {
                    catalogueDirectory = Path.GetRandomTempFilePath("RRp01");
                    mEncryptedCatalogueTmpFile = catalogueDirectory.Construct(instr.CatalogueFileName);
                }

                // The catalogue task has no link-dest paths, and its ShadowRoot stays equal to its
                // source.
                mBackupFileCatalogue = new Task(catalogueDirectory, bpath, Maybe<Path>.Nothing, foundSourceFile,
                    outputTextHandler, taskStart, taskEnd);
            }
        }

	    /// <summary>
	    /// Returns Nothing when there are no instructions. Otherwise it creates the catalogue
	    /// directory's parents, and attaches the VSS summary post processor only for Exchange or
	    /// Hyper-V VSS.
	    /// </summary>
	    private Maybe<FileCatalogueBuilderForDirectory> getFileCatalogueBuilder(
            IHyperVGuestInfoCollector hyperVGuestInfoCollector)
        {
            return mFileCatalogueBuilderInstructions.Map(instr =>
            {
                new TreeReplicator(options).CreateDestinationParents(instr.CatalogueDirectory);

                if (instr.HasExchangeVss || instr.HasHyperVVss)
                {
                    instr.PostProcessor = new FileCataloguePostProcessorForVssSummary(
                        instr,
                        hyperVGuestInfoCollector);
                }

                return new FileCatalogueBuilderForDirectory(instr);
            });
        }

        /// <summary>
        /// A local Path is created directly. A remote path is built as a local temporary tree and
        /// then pushed with rsync; for example, subdirs a and b give temp\a\b, which creates a/b on
        /// the remote. Any other ICygwinPath kind reports Success without doing anything.
        /// </summary>
        public TreeReplicator.TaskOutcome CreateDestinationSubdirectories(
            ICygwinPath destPath, 
            IEnumerable<Path.Component> subdirs,
            RsyncWrapper.OutputTextHandler outputHandler,
            out RsyncExitCode exitCode)
        {
            try
            {
                var treeReplicator = new TreeReplicator(options);
                if (destPath is Path)
                {
                    var localDirectoryPath = destPath as Path;
                    foreach (var subdir in subdirs)
                        localDirectoryPath /= subdir;
		            treeReplicator.TouchDestination(localDirectoryPath);
		            exitCode = RsyncExitCode.Success;
                    return TreeReplicator.TaskOutcome.Succeeded;
                }
                if (destPath is IRemotePath)
                {
                    var remotePath = destPath as IRemotePath;
                    var localShadowPath = Path.GetRandomTempFilePath("RRp02");
                    var remoteDirectoryPath = localShadowPath;
                    foreach (var subdir in subdirs)
                        remoteDirectoryPath /= subdir;
                    treeReplicator.TouchDestination(remoteDirectoryPath);

                    options.SaveAndClearAllSelections();
                    // DeleteFiles is turned off so that the push of the temporary tree never
                    // removes existing remote content; the caller's values are restored
                    // afterwards.
                    var deleteFiles = options.DeleteFiles; options.DeleteFiles = false;
                    var showStats = options.ShowStats; options.ShowStats = false;
                    var verbose = options.Verbose; options.Verbose = false;
                    // Perms is forced on, while statistics and verbose output are turned off for
                    // this internal transfer.
                    var perms = options.Perms; options.Perms = true;
                    options.SaveAndClearEncryptionOptions();
                    
                    if (outputHandler != null)
                        wrapper.OutputEvent += outputHandler;
                    
                    exitCode = wrapper.Synchronise(localShadowPath, remotePath);
                    
                    if (outputHandler != null)
                        wrapper.OutputEvent -= outputHandler;

                    options.RestoreEncryptionOptions();
                    options.RestoreAllSelections();
                    options.DeleteFiles = deleteFiles;
                    options.ShowStats = showStats;
                    options.Verbose = verbose;
                    options.Perms = perms;
                    
                    // The temporary tree is removed only after the options have been restored.
                    DirectoryRemover.RemoveDirectory(localShadowPath);
                    
                    return exitCode2TaskOutcome(exitCode);
                }
                
                exitCode = RsyncExitCode.Success;
                return TreeReplicator.TaskOutcome.Succeeded;
            }
            catch (TreeReplicator.TouchDestinationException)
            {
                exitCode = RsyncExitCode.FileIOError;
                return TreeReplicator.TaskOutcome.Failed;
            }
        }

        /// <summary>
        /// Synchronises an empty temporary directory to the remote with DeleteFiles on, so rsync
        /// removes every remote entry that is absent from the empty source.
        /// </summary>
        public TreeReplicator.TaskOutcome DeleteRemoteDirectoryContents(
            ICygwinPath remotePath, 
            RsyncWrapper.OutputTextHandler outputHandler,
            out RsyncExitCode exitCode)
        {
            try
            {
                var treeReplicator = new TreeReplicator(options);
                var localShadowPath = Path.GetRandomTempFilePath("RRp03");
                treeReplicator.TouchDestination(localShadowPath);

                options.SaveAndClearAllSelections();
                options.SaveAndClearEncryptionOptions();
                var deleteFiles = options.DeleteFiles; options.DeleteFiles = true;
                var showStats = options.ShowStats; options.ShowStats = false;
                var verbose = options.Verbose; options.Verbose = false;
                var perms = options.Perms; options.Perms = true;

                if (outputHandler != null)
                    wrapper.OutputEvent += outputHandler;

                exitCode = wrapper.Synchronise(localShadowPath, remotePath);

                if (outputHandler != null)
                    wrapper.OutputEvent -= outputHandler;

                // Selections and encryption are restored here in the opposite order to
                // CreateDestinationSubdirectories, because they were also saved in the opposite
                // order.
                options.RestoreAllSelections();
                options.RestoreEncryptionOptions();
                options.DeleteFiles = deleteFiles;
                options.ShowStats = showStats;
                options.Verbose = verbose;
                options.Perms = perms;

                DirectoryRemover.RemoveDirectory(localShadowPath);

                return exitCode2TaskOutcome(exitCode);
            }
            catch (TreeReplicator.TouchDestinationException)
            {
                exitCode = RsyncExitCode.FileIOError;
                return TreeReplicator.TaskOutcome.Failed;
            }
        }

        /// <summary>
        /// A path with an empty LocalPath is only listed. Any other path is probed by creating it
        /// with no subdirectories and returning the exit code of that attempt.
        /// </summary>
        public RsyncExitCode TestConnection(ICygwinPath path)
        {
            if (path.LocalPath == Path.Empty)
            {
                return wrapper.ListOnly(path);
            }
            else
            {
                RsyncExitCode exitCode;
                CreateDestinationSubdirectories(path, new Path.Component[0], null, out exitCode);
                return exitCode;
            }
        }

        public RsyncTraverser GetTraverser(ICygwinPath path)
        {
            return wrapper.GetTraverser(path);
        }

        [Serializable]
        public class MediaUsageException : Exception
        {
            /// <summary>
            /// Carries the non-Success rsync exit code from GetMediaUsage to the caller.
            /// </summary>
            private RsyncExitCode exitCode;

            public MediaUsageException(RsyncExitCode exitCode)
            {
                this.exitCode = exitCode;
            }

            public RsyncExitCode ExitCode
            {
                get { return exitCode; }
            }
        }

	    /// <summary>
        /// For media backup
        /// </summary>
        /// <returns>enumerable of media name with backup usage results</returns>
        public IEnumerable<KeyValuePair<Path.Component, DiskUsage.Result>> GetMediaUsage(
            ICygwinPath path,
            IEnumerable<RsyncWrapper.OutputTextHandler> handlers,
            bool isMirror)
        {
            // The caller's handlers see the raw output while the parse handler fills the
            // dictionary. All handlers are detached before a non-Success exit code is thrown as
            // MediaUsageException.
            var dict = new Dictionary<Path.Component, DiskUsage.Result>();

            foreach(var handler in handlers)
            {
                if (handler != null)
                    wrapper.OutputEvent += handler;
            }

            var parseHandler = parseMediaUsageLine(dict);

            wrapper.OutputEvent += parseHandler;
            var exitCode = wrapper.GetMediaUsage(path, isMirror);
            wrapper.OutputEvent -= parseHandler;

            foreach(var handler in handlers)
            {
                if (handler != null)
                    wrapper.OutputEvent -= handler;
            }

            if (exitCode != RsyncExitCode.Success)
                throw new MediaUsageException(exitCode);

            return dict;
        }

        private RsyncWrapper.OutputTextHandler parseMediaUsageLine(
            Dictionary<Path.Component, DiskUsage.Result> dict)
        {
            // Four decimal numbers separated by single spaces, then a name that does not start
            // with a dot. For example, "12 3 4096 8192 disk1" gives 12 files, 3 directories, Total
            // 4096, Actual 8192 and Compressed 8192 under disk1.
            string pattern = @"^(?<files>\d+) (?<dirs>\d+) (?<size>\d+) (?<actual>\d+) (?<name>[^\.].*)$";
            Regex re = new Regex(pattern);
            return (mText, detailed) =>
            {
                // Detailed output lines are never parsed.
                if (detailed)
                    return;
                
                foreach (var text in mText)
                {
                    MatchCollection matches = re.Matches(text);
                    try
                    {
                        foreach (Match m in matches)
                        {
                            GroupCollection groups = m.Groups;
                            var usage = new DiskUsage.Result();
                            // A number too large for ulong throws, and the empty catch drops the
                            // rest of that line's matches. A later line with the same name
                            // overwrites the earlier entry.
                            usage.NumFiles = ulong.Parse(groups["files"].Value);
                            usage.NumDirectories = ulong.Parse(groups["dirs"].Value);
                            usage.Total = ulong.Parse(groups["size"].Value);
                            usage.Actual = ulong.Parse(groups["actual"].Value);
                            usage.Compressed = usage.Actual;
                            var name = new Path.Component(groups["name"].Value);
                            dict[name] = usage;
                        }
                    }
                    catch
                    {
                    }
                }
            };
        }

        public TreeReplicator.TaskOutcome CreateDestinationSubdirectory(
            ICygwinPath destPath, 
            Path.Component subdir,
            RsyncWrapper.OutputTextHandler outputHandler,
            out RsyncExitCode exitCode)
        {
            // A single-directory form of CreateDestinationSubdirectories.
            return CreateDestinationSubdirectories(destPath, new[] {subdir}, outputHandler, out exitCode);
        }

        public RsyncWrapper Wrapper { get { return wrapper; } }

        /// <summary>
        /// Success maps to Succeeded, the five partial or diagnostic codes to MinorWarnings, and
        /// the two signals and Killed to Cancelled.
        /// </summary>
        public static TreeReplicator.TaskOutcome exitCode2TaskOutcome(RsyncExitCode exitCode)
        {
            switch (exitCode)
            {
                case RsyncExitCode.Success:
                    return TreeReplicator.TaskOutcome.Succeeded;
                case RsyncExitCode.UnableToAppendToLogFile:
                case RsyncExitCode.ProgramDiagnosticsError:
                case RsyncExitCode.PartialTransferDueToError:
                case RsyncExitCode.PartialTransferDueToVanishedSourceFiles:
                case RsyncExitCode.MaxDeleteLimitStoppedDeletions:
                    return TreeReplicator.TaskOutcome.MinorWarnings;
                case RsyncExitCode.ReceivedSiguser1:
                case RsyncExitCode.ReceivedSigint:
                case RsyncExitCode.Killed:
                    return TreeReplicator.TaskOutcome.Cancelled;
                // Any exit code not listed above, including ones added later, is treated as
                // Failed.
                default:
                    return TreeReplicator.TaskOutcome.Failed;
            }
        }

        /// <summary>
        /// A selection with no base folder is copied once per task, rooted at the snapshot path of
        /// that task's volume root. Two tasks on the same volume therefore give two identical
        /// selections, and both are kept.
        /// </summary>
        private IEnumerable<WildcardSelection> translateWildcardSelections(
            IEnumerable<WildcardSelection> selections,
            CopyManager copyManager)
        {
            var newSelections = new List<WildcardSelection>();
            foreach (var selection in selections)
            {
                // no base folder, for all volumes
                if (selection.BaseFolder == Path.Empty)
                {
                    foreach (Path path in tasks.Keys)
                    {
                        newSelections.Add(new WildcardSelection(
                            selection.Mask,
                            copyManager.TranslatePath(path.VolumeRoot),
                            selection.ApplyToSubFolders,
                            selection.ApplicableTo));
                    }
                }
                else
                {
                    newSelections.Add(new WildcardSelection(
                        selection.Mask,
                        copyManager.TranslatePath(selection.BaseFolder),
                        selection.ApplyToSubFolders,
                        selection.ApplicableTo));
                }
            }
            return newSelections;
        }

        /// <summary>
        /// These snapshot-based replacements stay in options; nothing in this class restores the
        /// original paths.
        /// </summary>
        private void translateSelectionsAndExclusions(CopyManager copyManager)
        {
            options.MaybeSelections = options.MaybeSelections.Map(selections =>
            {
                var translated = new List<IPathSelection>();
                foreach (var selection in selections)
                {
                    // Each path selection keeps its include and directory flags, and only its path
                    // is translated.
                    translated.Add(new PathSelection(selection.IsInclude, selection.IsDirectory, copyManager.TranslatePath(selection.Path)));
                }

                return (IPathSelections)new PathSelections(translated);
            });
            options.Exclusions = translateWildcardSelections(options.Exclusions, copyManager);
            options.Inclusions = translateWildcardSelections(options.Inclusions, copyManager);
        }

	    [Serializable]
		private class Task
		{
			public Path SourceRoot;
			public Path ShadowRoot;
			public ICygwinPath Destination;
			public IEnumerable<Path> LinkDest;
			/// <summary>
			/// Set by Replicate just before doTask; it stays Nothing for the catalogue task.
			/// </summary>
			public Maybe<FileCatalogueBuilderForDirectory> mFileCatalogueBuilder = Maybe<FileCatalogueBuilderForDirectory>.Nothing;
            
		    public Task(Path sourceRoot, ICygwinPath destination, IEnumerable<Path> linkDest, RsyncWrapper.LogEventHandler foundSourceFile, RsyncWrapper.OutputTextHandler outputTextHandler, TreeReplicator.TaskStartHandler taskStart, TaskEndHandler taskEnd)
		    {
		        SourceRoot = sourceRoot;
		        // Starts equal to SourceRoot, so paths are reparented only after Replicate sets a
		        // snapshot root.
		        ShadowRoot = sourceRoot;
		        Destination = destination;
		        LinkDest = linkDest;

		        if (foundSourceFile != null)
		            FoundSourceFile += foundSourceFile;
		        if (outputTextHandler != null)
		            OutputTextHandler += outputTextHandler;
		        if (taskStart != null)
		            TaskStart += taskStart;
						if (taskEnd != null)
							TaskEnd += taskEnd;
		    }

		    public event RsyncWrapper.LogEventHandler FoundSourceFile;

		    public void OnFoundSourceFile(RsyncWrapper.LogEventType eventType, Path path, ulong fileSize, ulong bytesTransferred, Maybe<string> message)
		    {
		        // With ShadowRoot S\data, SourceRoot C:\data and a destination LocalPath of D:\bk,
		        // the path S\data\x.txt is reported as C:\data\x.txt and catalogued against
		        // D:\bk\x.txt.
		        var origSourcePath = SourceRoot == ShadowRoot ? path : path.Reparent(ShadowRoot, SourceRoot);
		        var destPath = path.Reparent(ShadowRoot, Destination.LocalPath);

		        if (FoundSourceFile != null)
		            FoundSourceFile(eventType, origSourcePath, fileSize, bytesTransferred, message);

                // Only Send and Receive events add catalogue entries; other log events are only
                // forwarded.
                if (eventType == RsyncWrapper.LogEventType.Send || eventType == RsyncWrapper.LogEventType.Receive)
                    AddToFileCatalogue(path, origSourcePath, destPath);
		    }

            private void AddToFileCatalogue(Path shadowPath, Path sourcePath, Path destPath)
            {
                foreach (var builder in mFileCatalogueBuilder)
                {
                    Traverser.Traverser traverser = new FilesystemTraverser(shadowPath);
                    FileInfo fileInfo = traverser.GetFileInfo();
                    // Catalogue paths are made relative to the builder's BackupPath when it has
                    // one, and otherwise to this task's destination.
                    Path cataloguePath = destPath.RelativeTo(builder.BackupPath.Select(bp => bp.LocalPath).FromMaybe(Destination.LocalPath));
                    // The snapshot path is inspected. An existing file is added as a file;
                    // anything else is added as a directory unless it is a reparse point.
                    if (traverser.FileExists())
                        builder.AddFile(sourcePath, fileInfo, cataloguePath);
                    else if (!fileInfo.IsReparsePoint)
                        builder.AddDirectory(sourcePath, fileInfo, cataloguePath);
                }
            }

		    public event RsyncWrapper.OutputTextHandler OutputTextHandler;

		    public void OnOutputText(Maybe<string> text, bool detailed)
		    {
		        if (OutputTextHandler != null)
		            OutputTextHandler(text, detailed);
		    }

		    public event TreeReplicator.TaskStartHandler TaskStart;

		    public void OnTaskStart()
		    {
		        if (TaskStart != null)
		            TaskStart();
		    }

		    public event TaskEndHandler TaskEnd;

		    public void OnTaskEnd(TreeReplicator.TaskOutcome outcome, RsyncExitCode exitCode)
		    {
				if (TaskEnd != null)
					TaskEnd(outcome, exitCode);
		    }
		}

		/// <summary>
		/// Also carries the raw rsync exit code, unlike TreeReplicator's end handler used for
		/// VssEnd.
		/// </summary>
		public delegate void TaskEndHandler(TreeReplicator.TaskOutcome outcome, RsyncExitCode exitCode);
    }
}
