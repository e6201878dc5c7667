using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Core;
using WelmeVio.Config;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.BA.BackupJobs;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Preferences;
using WelmeVio.Restore;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// The engine's steps around the upload itself: the snapshot, the traversers over the
    /// selected volumes, the backup into the container, and which stored backups go.
    /// </summary>
    public partial class CloudCityEngine
    {
        [NonSerialized, WelmeVio.Settings.NonSetting]
        private string _protectionTypeName;

        [NonSerialized, WelmeVio.Settings.NonSetting]
        private System.Drawing.Image _titleImage;

        /// <summary>
        /// The job's storage is its container.
        /// </summary>
        public string StorageName
        {
            get { return _destination == null ? null : ((ICloudDestinationBase)_destination).ContainerName; }
        }

        /// <summary>
        /// The engine's name unless the job names its protection otherwise.
        /// </summary>
        public string ProtectionTypeName
        {
            get { return _protectionTypeName ?? UI_GetName(); }
            set { _protectionTypeName = value; }
        }

        public System.Drawing.Image TitleImage
        {
            get { return _titleImage ?? UI_GetMediumImage(); }
            set { _titleImage = value; }
        }

        /// <summary>
        /// The cloud destinations this engine writes to.
        /// </summary>
        public ICollection<Type> SupportedDestinationTypes
        {
            get
            {
                return new[]
                {
                    typeof(AmazonS3Destination), typeof(AmazonS3CompatibleDestination), typeof(CustomizedS3CompatibleDestination),
                    typeof(AzureBlobStorageDestination), typeof(WebDAVDestination), typeof(RackspaceCloudFilesDestination), typeof(LocalDirectoryDestination),
                };
            }
        }

        /// <summary>
        /// The job is over: the watchdog stops and the cancellation monitor is let go.
        /// </summary>
        public void OnFinalizingExecution()
        {
            _watchdog?.Stop();
            FinalizeCancellationMonitoring();
        }

        /// <summary>
        /// The transfer figures of the running backup manager, shown by UpdateCloudProgress.
        /// </summary>
        [NonSerialized, WelmeVio.Settings.NonSetting]
        private IProgressInfo2 _cloudProgress;

        /// <summary>
        /// Shows the latest transfer figures (none before the upload starts) on the cloud status.
        /// </summary>
        private void UpdateCloudProgress()
        {
            if (_cloudEngineStatus == null || _myActivities == null)
            {
                return;
            }
            var progress = _cloudProgress;
            var currentFiles = progress == null ? new string[0] : progress.FileStats.Select(f => f.Path?.LogicalPath).Where(p => p != null).ToArray();
            _cloudEngineStatus.Progress(_myActivities, currentFiles, progress?.Stats ?? new TransferStats2(), progress?.RequestsStatsFunc?.Invoke());
        }

        /// <summary>
        /// Removes the backups the retention policy let go (or found broken) and records when this
        /// backup ended. A failure is reported; the backup itself stays in the container.
        /// </summary>
        private async Task FinalizeBackup(ICloudBackupManager cbm, CancellationToken cancellationToken, CloudCitySection reportSection,
            ICloudFileContainerAsync container, List<BackupIdentifier> backupsToDelete)
        {
            _watchdog.Heartbeat();
            Activity activity = _myActivities[FinalizeKey];
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                StartActivity(activity);
                UpdateCloudProgress();
                foreach (var backupId in backupsToDelete)
                {
                    LoggingHelper.LogDebug(this, $"Deleting backup {backupId}", "FinalizeBackup");
                    await cbm.DeleteBackup(backupId, cancellationToken);
                    _watchdog.Heartbeat();
                }
                await cbm.FinalizeBackupEndTimeAsync(BackupIdentifier, DateTimeEx.UtcNow, cancellationToken);
                container.LogStatistics();
                activity.End(ActivityStatus.Success);
            }
            catch (Exception ex)
            {
                EndActivityOnException(activity);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                LoggingHelper.LogError(ex, "Finalizing the backup failed");
                reportSection.AddCachedBackupException(ex,
                    new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.CLOUD_CITY_ERROR_FINALIZING_BACKUP, ex.Message, string.Empty));
            }
        }

        /// <summary>
        /// Removes the chunks no backup uses any more, within what is left of the job's time for
        /// it (CCGarbageCollectionMaxMinutes, counted from the start of the backup). Skipped when
        /// garbage collection is off.
        /// </summary>
        private async Task PerformCleanup(ICloudBackupManager cbm, CancellationToken cancellationToken, CloudCitySection reportSection, TimeSpan elapsed)
        {
            _watchdog.Heartbeat();
            Activity activity = _myActivities[PerformCleanupKey];
            if (!CloudHelper.IsGCEnabled)
            {
                activity.End(ActivityStatus.Skipped);
                return;
            }
            try
            {
                StartActivity(activity);
                UpdateCloudProgress();
                var limit = TimeSpan.FromMinutes(ConfigHelper.GetPropertyAsInt("", "CCGarbageCollectionMaxMinutes", 240));
                var timeout = limit > elapsed ? limit - elapsed : TimeSpan.FromMinutes(1);
                await cbm.GarbageCollect(cancellationToken, timeout, (total, unused, seconds, deleted) =>
                    reportSection.AddLineToLog($"Cleanup: {total} chunks, {unused} unused, {deleted} deleted in {seconds:F0} s"));
                activity.End(ActivityStatus.Success);
            }
            catch (Exception ex)
            {
                EndActivityOnException(activity);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                LoggingHelper.LogError(ex, "Cleanup failed");
                reportSection.AddCachedBackupException(ex,
                    new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.CLOUD_CITY_GARBAGE_COLLECTOR_ERROR, ex.Message, string.Empty));
            }
        }
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsBackupVolume = "Back up {0}";

        /// <summary>
        /// The selected volumes, as volume root paths.
        /// </summary>
        private List<string> GetSelectedVolumes()
        {
            return SelectedVolumes.ToList();
        }

        /// <summary>
        /// One activity per volume, keyed by the prefix and the volume root; RunBackupStep runs them.
        /// </summary>
        private void AddVisibleVolumesActivities(IEnumerable<string> volumes, ActivityCollection root, string keyPrefix, ProgressType progressType)
        {
            foreach (var volume in volumes)
            {
                AddBackupActivity(root.AddActivityProgressive(keyPrefix + volume, string.Format(lsBackupVolume, volume), progressType));
            }
        }

        /// <summary>
        /// What the file catalogue of this run records: the job, the machine, the run's time and
        /// execution key, the selected paths; the catalogue is kept in the job's local catalogue
        /// folder and describes a cloud backup.
        /// </summary>
        private FileCatalogueBuilder.Instructions GetFileCatalogueBuilderInstructions()
        {
            var instructions = new FileCatalogueBuilder.Instructions();
            instructions.CatalogueName = CatalogueName;
            instructions.CatalogueDirectory = CatalogueDirectory;
            instructions.Medium = FileCatalogue.FileCatalogue.MediumType.CloudCity;
            instructions.IsDestinationCatalogueIgnored = true;
            instructions.JobId = JobKey;
            instructions.Label = _runtimeInstance.BackupLabel;
            instructions.JobName = JobName;
            instructions.ComputerName = Helpers.MachineNameHelper.GetComputerName(MachineName);
            instructions.MachineName = MachineName;
            instructions.JobRunTime = _runtimeInstance.StartTime;
            instructions.JobScheduleTime = _runtimeInstance.ScheduleTime;
            instructions.BackupIsEncrypted = true;
            instructions.HasSystemStateBackup = VssSelections != null && VssSelections.SystemStateSelected;
            instructions.HasNtfsStreams = CopyNTFSAttrs;
            instructions.SelectedPaths = Functional.Maybe<IEnumerable<Path>>.Just(FileSelections.CurrentSelections
                .Cast<WelmeVio.BA.BackupSelections.FileSelection>()
                .Select(s => Path.FromString(s.Path.EndsWith(":") ? s.Path + "\\" : s.Path))
                .ToList());
            instructions.ExecutionKey = ExecutionKey;
            instructions.IsBareMetalBackup = IsVSSAndBMRSelected;
            return instructions;
        }

        /// <summary>
        /// Uploads the run's file catalogue next to the backup (and the forensic data, when it was
        /// collected), so a restore on another machine finds them in the container.
        /// </summary>
        private async Task UploadMetadataFiles(ICloudBackupManager cbm, CancellationToken cancellationToken)
        {
            Activity catalogueActivity = _myActivities[BackupCatalogueKey];
            foreach (var cataloguePath in _cataloguePath)
            {
                StartActivity(catalogueActivity);
                try
                {
                    await cbm.UploadFile(cataloguePath, cancellationToken, CloudBackupManagerFactory.CataloguePath(BackupIdentifier));
                    catalogueActivity.End(ActivityStatus.Success);
                }
                catch
                {
                    EndActivityOnException(catalogueActivity);
                    throw;
                }
            }
            var forensicsZip = ForensicsZipFilePath;
            if (IsForensicDataCollectionEnabled && !string.IsNullOrEmpty(forensicsZip) && System.IO.File.Exists(forensicsZip))
            {
                await cbm.UploadFile(Path.FromString(forensicsZip), cancellationToken, ForensicsZipFileVirtualPath);
            }
        }

        /// <summary>
        /// Opens the newest file catalogue of the parent job's last successful run and reads
        /// which volumes it holds; persistent, it also makes the backup's files readable and maps
        /// each volume to where its files are read now. Errors are left to the caller: the
        /// fields stay unset.
        /// </summary>
        private void BeginAccessParentJobBackup(bool persistent)
        {
            if (_parentJobBackupCatalogue == null)
            {
                var lastSuccessful = BackupHistory.GetInstance().FetchLatestSummaries(_parentJob.Key, 10)
                    .FirstOrDefault(s => s.Status >= BackupReportStatus.Success && s.Status <= BackupReportStatus.MajorWarnings);
                if (lastSuccessful == null)
                {
                    return;
                }
                var cataloguePath = Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)_parentJob.Key / (Path.Component)(lastSuccessful.ExecutionKey + ".bac");
                if (!System.IO.File.Exists(cataloguePath.NormalPath))
                {
                    return;
                }
                _parentJobBackupCatalogue = new FileCatalogue.FileCatalogue(cataloguePath.NormalPath, false);
                _parentJobVolumePaths = _parentJobBackupCatalogue.BackupSummary?.Volumes.Select(v => v.FullPath).ToList();
            }
            if (persistent && _parentJobBackupAccessor == null && _parentJobVolumePaths != null)
            {
                var accessor = new AccessFileInBackup(_parentJobBackupCatalogue, null, new NullPasswordPrompter<CatalogueID>(), true);
                var context = accessor.BeginBackupAccess(_parentJobVolumePaths);
                _parentJobBackupAccessor = accessor;
                var accessed = context.AccessedPaths.Where(p => p.Value != null).ToList();
                SetupParentJobPathTranslators(accessed.Select(p => p.Key), accessed.Select(p => p.Value));
            }
        }

        /// <summary>
        /// A job that builds on a parent job's backup opens that backup before it runs: the run
        /// stops with the reason in the report when the parent never ran, its catalogue is
        /// missing or its backup can't be read. The bare-metal data of the parent's backup is read
        /// with it. Other jobs go on at once.
        /// </summary>
        private bool TryAccessParentJobBackup()
        {
            if (!IsJobDependent)
            {
                return true;
            }
            var activity = _myActivities[AccessLocalBackup];
            StartActivity(activity);
            BackupConditionEnum? problem = null;
            try
            {
                if (BackupHistory.GetInstance().FetchLatestSummaries(_parentJob.Key, 1).Length == 0)
                {
                    problem = BackupConditionEnum.PARENT_BACKUP_NEVER_BEEN_RUN;
                }
                else
                {
                    BeginAccessParentJobBackup(persistent: true);
                    if (_parentJobBackupCatalogue == null)
                    {
                        problem = BackupConditionEnum.PARENT_BACKUP_CATALOGUE_NOT_FOUND;
                    }
                    else if (_parentJobBackupAccessor == null)
                    {
                        problem = BackupConditionEnum.PARENT_BACKUP_CATALOGUE_ACCESS_FAILURE;
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e, "Cannot access the parent job's backup");
                problem = BackupConditionEnum.PARENT_BACKUP_ACCESS_FAILURE;
            }
            if (problem != null)
            {
                BackupReportSection.AddCachedBackupCondition(new BackupCondition(BackupConditionSeverity.Critical, problem.Value, _parentJob.Name, string.Empty));
                activity?.End(ActivityStatus.Error);
                return false;
            }
            PrepareBackupArtefacts(BackupMethod.Full, -1, _parentJobBackupCatalogue.JobRunTime);
            activity?.End(ActivityStatus.Success);
            return true;
        }

        /// <summary>
        /// A job that builds on a parent job's backup uploads it again only when the parent has
        /// backed up since this job's last run, or that run didn't succeed; else the run is
        /// skipped with a warning.
        /// </summary>
        private bool CheckIfPreviousCloudJobIsNotSuccessfulOrParentJobIsChanged()
        {
            if (!IsJobDependent)
            {
                return true;
            }
            var previous = BackupHistory.GetInstance().FetchLatestSummaries(JobKey, 2)
                .FirstOrDefault(s => s.ExecutionKey != ExecutionKey);
            if (previous == null || previous.Status < BackupReportStatus.Success || previous.Status > BackupReportStatus.MajorWarnings)
            {
                return true;
            }
            if (_parentJobBackupCatalogue.JobRunTime > previous.StartDateTime)
            {
                return true;
            }
            BackupReportSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.PARENT_BACKUP_NOT_CHANGED_SINCE_LAST_CLOUD_JOB_WARNING, string.Empty, string.Empty));
            return false;
        }

        /// <summary>
        /// The volumes of a bare-metal job are prepared for imaging when the job is set up.
        /// </summary>
        private void SetupLazarus()
        {
            if (!PrepareBackupVolumeInfos())
            {
                LoggingHelper.LogError(this, "Not every selected volume can be imaged", null);
            }
        }

        /// <summary>
        /// The report's restore section, from the summary of the run's catalogue.
        /// </summary>
        private void GenerateRestoreSectionFromCatalogue(Path cataloguePath)
        {
            foreach (var summary in BackupSummary.FromFileCatalogue(cataloguePath))
            {
                BackupReports.Restore = new RestoreSection(summary);
            }
        }

        /// <summary>
        /// The files the backup skipped that selected VSS applications need are reported, one
        /// warning per application component.
        /// </summary>
        private void LogMoreDetailsForVssApplications()
        {
            if (!UseVss || _skippedVssFilesAndDirectories == null || _skippedVssFilesAndDirectories.IsEmpty)
            {
                return;
            }
            CheckAndWarnThatSpecificVssAppSkippedFiles(_skippedVssFilesAndDirectories, _copyManager.Value.WhoIncludesThis, BackupReports.CloudReport);
        }

        /// <summary>
        /// Closes the parent job's backup if this run opened it; its extracted files go with it.
        /// </summary>
        private void EndAccessParentJobBackup()
        {
            if (_parentJobBackupAccessor != null)
            {
                _parentJobBackupAccessor.EndAccess(false);
                _parentJobBackupAccessor = null;
            }
        }

        /// <summary>
        /// Writes the process's threads (id, state, processor time) to the log when the job is
        /// taken as hung.
        /// </summary>
        private void LogThreadsInfo()
        {
            var process = System.Diagnostics.Process.GetCurrentProcess();
            LoggingHelper.AlternateLog(this, $"Job {ExecutionKey}: {process.Threads.Count} threads");
            foreach (System.Diagnostics.ProcessThread thread in process.Threads)
            {
                LoggingHelper.AlternateLog(this, $"Thread {thread.Id}: {thread.ThreadState}, processor time {thread.TotalProcessorTime}");
            }
        }

        /// <summary>
        /// Lets go of the snapshots once the backup no longer reads them.
        /// </summary>
        private void FinalizeVolumeSnapshots()
        {
            if (_copyManager != null && _copyManager.IsValueCreated)
            {
                _copyManager.Value.Dispose();
            }
        }

        /// <summary>
        /// The files that are always copied, whatever their dates (the copy manager's choice).
        /// </summary>
        private Filter CreateFilter()
        {
            return _copyManager.Value.AlwaysCopyFilter;
        }

        /// <summary>
        /// Takes the snapshot (when the job uses VSS) by making the copy manager. A failure is
        /// reported and ends the job.
        /// </summary>
        private bool RunVssStep(CloudCitySection reportSection, CancellationToken cancellationToken)
        {
            _watchdog.Heartbeat();
            Activity activity = UseVss ? _myActivities["VSSSNAPSHOT"] : null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (activity != null)
                {
                    StartActivity(activity);
                }
                var copyManager = _copyManager.Value;
                SetupPathTranslators(copyManager);
                foreach (var volume in copyManager.GetInvalidVolumes())
                {
                    LoggingHelper.LogDebug(this, $"Volume not supported for the snapshot: {volume}", "RunVssStep");
                }
                activity?.End(ActivityStatus.Success);
                return true;
            }
            catch (Exception ex)
            {
                EndActivityOnException(activity);
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                LoggingHelper.LogError(ex, "Snapshot failed");
                reportSection.AddCachedBackupException(ex,
                    new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION, ex.Message, string.Empty));
                return false;
            }
        }

        /// <summary>
        /// One traverser per selected volume, reading the snapshot (or the live volume), limited
        /// to the job's selections and the copy manager's include and exclude filters.
        /// </summary>
        private IEnumerable<Traverser.Traverser> GetTraversers(CopyManager copyManager, Dictionary<string, IFileUpdateIdProvider> fileUpdateIdProviders)
        {
            var selectionInfo = SelectionInfo.FromSelections(new PathSelections(FileSelections));
            foreach (var volume in SelectedVolumes)
            {
                var path = Path.FromString(volume);
                Traverser.Traverser traverser = new FilesystemTraverser(copyManager.TranslatePath(path));
                if (!traverser.DirectoryExists())
                {
                    LoggingHelper.LogDebug(this, $"Volume not found: {path}", "GetTraversers");
                    continue;
                }
                yield return new FilterTraverser(
                    (new SelectionFilter(selectionInfo.LookupDirectory(path)) | copyManager.IncludeFilter) & copyManager.ExcludeFilter,
                    traverser);
            }
        }

        /// <summary>
        /// Uploads the volumes as this run's backup. The volume activities run while it goes.
        /// </summary>
        private async Task RunBackupStep(ICloudBackupManager cbm, List<Traverser.Traverser> traversers, Dictionary<string, IFileUpdateIdProvider> fileUpdateIdProviders,
            CloudCitySection reportSection, CancellationToken cancellationToken)
        {
            _watchdog.Heartbeat();
            var volumeActivities = SelectedVolumes
                .Select(v => _myActivities[BACKUP_KEY_PREFIX_CLOUD + v])
                .Where(a => a != null)
                .ToList();
            foreach (var activity in volumeActivities)
            {
                StartActivity(activity);
            }
            _cloudProgress = cbm.Progress;
            EventHandler<EventArgs> progressChanged = (sender, e) =>
            {
                UpdateBackupProgress(cbm.Progress);
                UpdateCloudProgress();
            };
            cbm.Progress.Changed += progressChanged;
            try
            {
                var copyManager = _copyManager.Value;
                var properties = new Dictionary<string, string>
                {
                    { CloudProperties.BackupLabelKey, _runtimeInstance.BackupLabel ?? string.Empty },
                };
                await cbm.CreateBackup(BackupIdentifier, traversers, fileUpdateIdProviders,
                    copyManager.TranslatePath, copyManager.ReverseTranslatePath, properties, cancellationToken);
                UpdateBackupProgress(cbm.Progress);
                foreach (var activity in volumeActivities)
                {
                    activity.End(ActivityStatus.Success);
                }
            }
            catch
            {
                foreach (var activity in volumeActivities)
                {
                    EndActivityOnException(activity);
                }
                throw;
            }
            finally
            {
                cbm.Progress.Changed -= progressChanged;
            }
        }

        /// <summary>
        /// Files the backup manager could not read are marked failed in the copy manager, so the
        /// snapshot's writers hear of them.
        /// </summary>
        private void AcknowledgeSkippedFiles(CopyManager copyManager, WarningException warningException)
        {
            if (warningException is SkippedFileWarningException skippedFile)
            {
                copyManager.SetFileFailed(skippedFile.Path);
                _skippedVssFilesAndDirectories?.Add(skippedFile.Path);
            }
            else if (warningException is SkippedDirectoryWarningException skippedDirectory)
            {
                copyManager.SetDirectoryFailed(skippedDirectory.Path);
                _skippedVssFilesAndDirectories?.Add(skippedDirectory.Path);
            }
        }

        /// <summary>
        /// Each warning of the backup manager becomes a line of the report.
        /// </summary>
        private void HandleWarningException(CloudCitySection reportSection, WarningException warningException)
        {
            LoggingHelper.LogDebug(this, warningException.Message, "HandleWarningException");
            var code = warningException is SkippedFileWarningException || warningException is SkippedDirectoryWarningException
                ? BackupConditionEnum.BACKUP_SKIPPED_FILES
                : BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION;
            reportSection.AddCachedBackupCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, code,
                (warningException as PathWarningException)?.Path?.ToString() ?? string.Empty, warningException.Message));
        }

        private async Task LogBackupList(ICloudBackupManager cbm, CancellationToken cancellationToken, List<BackupIdentifier> backupList)
        {
            foreach (var backupId in backupList)
            {
                var label = await cbm.GetBackupLabelAsync(backupId, cancellationToken);
                LoggingHelper.LogDebug(this, $"Backup in container: {backupId} {backupId.StartTime:u} '{label}'", "LogBackupList");
            }
        }

        /// <summary>
        /// Backups of this job whose stored tree is missing or broken.
        /// </summary>
        private async Task<List<BackupIdentifier>> GetInvalidBackupsToDelete(ICloudBackupManager cbm, CancellationToken cancellationToken, List<BackupIdentifier> backupList)
        {
            var result = await cbm.ValidateTopLevelChunks(backupList.Where(IsThisJobsBackup), cancellationToken);
            foreach (var backupId in result.IndeterminateBackups)
            {
                LoggingHelper.LogDebug(this, $"Backup could not be checked: {backupId}", "GetInvalidBackupsToDelete");
            }
            return result.InvalidBackups.ToList();
        }

        private bool IsThisJobsBackup(BackupIdentifier backupId)
        {
            var current = BackupIdentifier;
            return backupId.ComputerName == current.ComputerName && backupId.JobId == current.JobId;
        }

        /// <summary>
        /// The backups of this job the destination's retention policy no longer keeps.
        /// </summary>
        private async Task<List<BackupIdentifier>> GetBackupsToDelete(ICloudBackupManager cbm, CancellationToken cancellationToken, List<BackupIdentifier> backupList)
        {
            var ownBackups = backupList.Where(IsThisJobsBackup).ToList();
            var scheme = _destination.BackupScheme;
            if (scheme is IBasicBackupRetentionPolicy basicPolicy)
            {
                return await CloudCityBackupRetentionPolicyHandler.Instance.GetBackupsToDelete(cbm, cancellationToken, basicPolicy, ownBackups);
            }
            if (scheme is IUniqueLabelBackupRetentionPolicy labelPolicy)
            {
                return await CloudCityBackupRetentionPolicyHandler.Instance.GetBackupsToDelete(cbm, cancellationToken, labelPolicy, BackupIdentifier.BackupLabel, ownBackups);
            }
            return new List<BackupIdentifier>();
        }
    }
}
