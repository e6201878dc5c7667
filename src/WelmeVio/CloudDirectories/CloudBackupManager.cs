/*
 * Backs up one traversed volume to the cloud, and restores deleted items with an optional
 * metadata-only test-restore pass. BackupTraverserItems maps the shadow traverser's root back to
 * its original volume, gathers matching directories from earlier backups, and registers per-volume
 * transfer stats. It then hands these to the uploader and wraps the resulting record with the
 * volume's path under the backup volumes folder. DownloadDeletedItems enables process privileges
 * and runs the downloader under a semaphore sized by the configured file concurrency. In a dry run
 * with metadata-only test restore, it also downloads the backup's root entries and checks volume
 * and root metadata, setting and clearing the shared _prevRetainUntilDates field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Threading;
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    partial class CloudBackupManager : ICloudBackupManager, IDisposable
    {
        #region Internal methods


        internal async Task<CloudFileRecordForVolume> BackupTraverserItems(BackupPhase backupPhase,
            Traverser.Traverser traverser,
            Func<Path, Path> pathReverseTranslator,
            CancellationToken cancellationToken,
            CloudUploader uploader,
            Task<IEnumerable<CloudTraverser>> previousBackupsTask,
            Path backupVolumesPath,
            LazyList<SemaphoreSlim> semaphores,
            IProgressInfo2 backupProgress,
            SemaphoreSlim taskSemaphore)
        {
            var traverserPath = traverser.GetPath();
            // The root ancestor, not the given traverser, is uploaded, so the reverse translator
            // is applied to the root's path to recover the original volume path.
            var originalRoot = ParentTraverser.CreateRootAncestorTraverser(traverser);
            var originalRootPath = originalRoot.GetPath();
            var originalVolumePath = pathReverseTranslator(originalRootPath);
            // This relative path serves twice: to locate the same volume inside each previous
            // backup, and to build the returned record's path.
            var backupVolumeRelativePath = BackupVolumeRelativePath(originalVolumePath);
            Logging.EventLog.LogDebugVerbose("BackupTraverserItems", $"Traverser path: {traverserPath} , Original volume: {originalVolumePath}, shadow volume: {originalRootPath} , backupVolumeRelativePath: {backupVolumeRelativePath}");

            // For every previous backup, this takes the subdirectory at the volume's relative
            // path, flattens the results, and keeps one traverser per DirectoryHash so identical
            // earlier content is offered once. The task is not awaited here; the uploader consumes
            // it.
            var previousBackupsTopLevelTraversersTask = previousBackupsTask.SelectMany(pt => pt.GetSubdirectoryAtPath(backupVolumeRelativePath, true, null).AsTaskEnumerable())
                .DistinctByAsync(pt => pt.DirectoryHash);
            TransferStats2 volumeStats = null;
            volumeStats = backupProgress.NewTransferStats();
            volumeStats.Path = originalVolumePath;
            // The stats are passed by ref, so AddVolumeStats may replace the instance; the later
            // status change and removal act on whatever reference it leaves.
            backupProgress.AddVolumeStats(ref volumeStats);

            // boolean to record weather we abort backup in the middle in the case of VSS failures
            InterlockedOneWayFlag interlockedOneWayFlag = new InterlockedOneWayFlag();

            CloudFileRecord cloudFileRecord;
            try
            {
                // The uploader receives the one-way flag and can set it when it aborts the volume
                // mid-way; the code below reads it only after the upload returns.
                cloudFileRecord =
                    await uploader.UploadDirectory(backupPhase, originalRoot, previousBackupsTopLevelTraversersTask, semaphores, cancellationToken,
                        pathReverseTranslator, backupProgress, taskSemaphore, interlockedOneWayFlag, coordinator.Options.GeneralOptions.CopyNTFSAttributes);
            }
            catch
            {
                throw;
            }

            // Without an abort, the stats are removed. After an abort they are marked VolumeErrors
            // first, except in BackupProtectedRootFoldersContents, where they stay registered
            // unchanged.
            if (!interlockedOneWayFlag.Value)
            {
                backupProgress.RemoveVolumeStats(volumeStats);
            }
            else if (backupPhase != BackupPhase.BackupProtectedRootFoldersContents)
            {
                volumeStats.Status = ProgressStatus.VolumeErrors;
                backupProgress.RemoveVolumeStats(volumeStats);
            }

            // The record path is the backup volumes folder extended by the volume's relative path
            // computed above.
            var result = new CloudFileRecordForVolume(backupVolumesPath.ApplyRelative(backupVolumeRelativePath), cloudFileRecord);

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Restores the given download tasks; with DryRun and metadata-only test restore enabled,
        /// it follows with a test restore of the backup's root entries and metadata checks.
        /// </summary>
        async Task DownloadDeletedItems(CancellationToken cancellationToken, BackupIdentifier backupId, IEnumerable<DownloadTask> downloadTasks, Path tempFolderPath = null)
        {
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"UseBackupStreams: {Options.UseBackupStreams}");
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"TakeOwnership:    {Options.TakeOwnership}");
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"OverWrite:        {Options.OverWrite}");
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"UpdateOnly:       {Options.UpdateOnly}");
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"CopyAttributes:   {Options.CopyAttributes}");
            Logging.EventLog.AlternateLog("CloudBackupManager.Options", $"UseBackupWrite:   {Options.UseBackupWrite}");

            // The retain-until dates are fetched only while the field is null, so repeated calls
            // reuse them until the test path clears the field.
            if (Options.DryRun && CloudProperties.TestingMetadataOnlyOnTestRestore && coordinator.IsImmutabilityEnabled && _prevRetainUntilDates == null)
            {
                _prevRetainUntilDates = (await GetRetainUntilDateArrayForBackup(backupId, cancellationToken, false)).Item1;
                if (_prevRetainUntilDates?.Length > 0)
                {
                    Logging.EventLog.LogDebug("CloudBackupManager", $"RetainUntilDates: {string.Join("; ", _prevRetainUntilDates)}");
                }
            }

            LazyList<DownloadTask> dl = downloadTasks.ToLazyList();
            // The four privileges stay enabled for every download and metadata check below; the
            // using statements dispose them in reverse order on exit.
            using (Privilege.EnablePrivilegeForProcess("SeRestorePrivilege"))
            using (Privilege.EnablePrivilegeForProcess("SeTakeOwnershipPrivilege"))
            using (Privilege.EnablePrivilegeForProcess("SeSecurityPrivilege"))
            using (Privilege.EnablePrivilegeForProcess("SeBackupPrivilege"))
            {
                var downloader = new CloudDownloader(coordinator, Options, tempFolderPath);
                var maxFileConcurrentTasks = coordinator.Options.InternalOptions.MaxFileConcurrentTasks;
                // Initial and maximum counts are equal, so the semaphore allows at most
                // maxFileConcurrentTasks concurrent file tasks, shared by all three Download
                // calls.
                using (var taskSemaphore = new SemaphoreSlim(maxFileConcurrentTasks, maxFileConcurrentTasks))
                {
                    await downloader.Download(dl, cancellationToken, Progress, taskSemaphore);

                    if (Options.DryRun && CloudProperties.TestingMetadataOnlyOnTestRestore)
                    {
                        var testRestoreDownloads = new List<DownloadTask>();

                        var topLevelTraversers = new List<CloudTraverser>();
                        // Traversal is collected into topLevelTraversers; a missing traverser
                        // becomes null through FromMaybe and is rejected just below.
                        var traverserAtPath = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, false, topLevelTraversers)).FromMaybe(null);
                        if (traverserAtPath == null)
                        {
                            throw new InvalidOperationException($"unexpected traverserAtPath");
                        }

                        // Test-restore output goes under this fixed path, with each root entry
                        // placed under the backup's own name.
                        var path = Path.FromString("X:\\Test restore");
                        var virtualPath = path / traverserAtPath.GetName();
                        foreach (var directory in await traverserAtPath.GetCloudDirectories(false))
                        {
                            // Entries named volumesSubdirectory are set aside for the metadata
                            // checks rather than downloaded here; every other entry must be a
                            // directory or the method throws.
                            if (directory.GetName() == volumesSubdirectory)
                            {
                                topLevelTraversers.Add(directory);
                            }
                            else
                            {
                                var fInfo = directory.GetFileInfo();
                                if (!fInfo.IsDirectory)
                                {
                                    throw new InvalidOperationException($"unexpected fInfo");
                                }
                                testRestoreDownloads.Add(new DownloadTask(virtualPath / directory.GetName(), directory));
                            }
                        }
                        // Files lying directly in the backup root are downloaded into the same
                        // virtual folder as the root directories.
                        foreach (var file in await (traverserAtPath.GetCloudFiles()))
                        {
                            testRestoreDownloads.Add(new DownloadTask(virtualPath, traverserAtPath, file));
                        }

                        await downloader.Download(testRestoreDownloads, cancellationToken, Progress, taskSemaphore);
                        // Checked only after the root downloads, so those downloads run even when
                        // no volumes directory exists.
                        if (topLevelTraversers.Count == 0)
                        {
                            throw new InvalidOperationException($"unexpected topLevelTraversers");
                        }

                        foreach (var cloudTraverser in topLevelTraversers)
                        {
                            // The first volume whose metadata test fails ends the method without
                            // an exception, skipping the root-object test and the final download.
                            if (!await coordinator.TestMetadataSimple(path / cloudTraverser.GetName(), FileIdentifier.Default, cloudTraverser.GetChunkId(), cancellationToken, true))
                            {
                                return;
                            }
                        }

                        if (await coordinator.TestMetadataRootObjects(path, cancellationToken))
                        {
                            // reset immutablity requirement for other checks
                            this._prevRetainUntilDates = null;

                            // Only the first volumes traverser is downloaded; the earlier count
                            // check guarantees the list is not empty.
                            await downloader.Download(new[] { new DownloadTask(path, topLevelTraversers[0]) }, cancellationToken, Progress, taskSemaphore);
                        }
                    }
                }

            }
        }

        #endregion

    }
}
