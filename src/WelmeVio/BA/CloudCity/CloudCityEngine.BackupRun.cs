/*
 * Runs one cloud backup from start to end. RunBackupAsync first checks the report status and the
 * parent job. It then prepares the destination container and the backup manager and takes
 * snapshots. After that it runs the volume image, file upload, cataloguing, metadata upload,
 * finalize and cleanup steps in that order. The steps share the report section status and the
 * cancellation token: once the status reaches Skipped or the run is cancelled, later steps return
 * early or mark their activity skipped. Failures become cached backup conditions, and the copy
 * manager marks its items failed. Nested finally blocks release privileges, snapshots,
 * subscriptions, the manager, the container and the update id providers on every path.
 */
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.CloudDirectories;
using WelmeVio.ErrorHandling;
using WelmeVio.Config;
using WelmeVio.Cloud;
using WelmeVio.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Lazarus;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Restore;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using static WelmeVio.VSSInterop.WriterMetadata;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Path = WelmeVio.Traverser.Path;
using IOVolume = WelmeVio.IO.Volume;

namespace WelmeVio.BA.CloudCity
{
    public partial class CloudCityEngine : BareMetalBasedEngine, IBackupEngine, IKnowStorageName
    {
        /// <summary>
        /// Exceptions thrown inside the main try block are caught below and turned into report
        /// conditions, or dropped when cancelled, so the caller sees a normal return and reads the
        /// outcome from the report section and activities.
        /// </summary>
        private async Task RunBackupAsync(CancellationToken cancellationToken)
        {
            LoggingHelper.LogDebug(
                this,
                string.Format("[{0}] Start", Thread.CurrentThread.ManagedThreadId),
                "RunBackupAsync");

            // The timer spans the whole run; it is stopped in the inner finally, and its elapsed
            // value is logged and later handed to PerformCleanup.
            System.Diagnostics.Stopwatch swBackupTotalTimer = System.Diagnostics.Stopwatch.StartNew();

            // Reset at the start of every run so a value left from an earlier run cannot block
            // this run's cleanup of old backups.
            skipCleanupForIncompleteTopLevelSync = false;

            CloudCitySection reportSection = BackupReportSection;
            _runtimeInstance.Method = BackupMethod.CloudCity;

            // Statuses are compared by order: anything at or above Skipped means the job already
            // ended earlier, so nothing starts and no resources are created.
            if (reportSection.Status >= BackupReportStatus.Skipped)
            {
                return;
            }

            if ( !TryAccessParentJobBackup())
            {
                return;
            }

            // A dependent job needs the parent catalogue; it is checked here, before the try
            // block, so this early exit has nothing to dispose.
            if (IsJobDependent && _parentJobBackupCatalogue == null)
            {
                return;
            }

            if ( !CheckIfPreviousCloudJobIsNotSuccessfulOrParentJobIsChanged())
            {
                return;
            }

            CloudBackupManagerFactory fac = new CloudBackupManagerFactory();
            // Holds every Rx subscription made during the run so the outer finally can dispose all
            // of them with one call.
            CompositeDisposable subscriptions = new CompositeDisposable();

            ICloudFileContainerAsync container = null;
            ICloudBackupManager cbm = null;
            // Filled by GetTraversers and disposed entry by entry in the innermost finally; keys
            // compare case-insensitively, so names that differ only by case map to one provider.
            Dictionary<string, IFileUpdateIdProvider> fileUpdateIdProviders = new Dictionary<string, IFileUpdateIdProvider>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                // A new bag for every run; ConcurrentBag accepts adds from parallel callers
                // without a lock.
                _skippedVssFilesAndDirectories = new ConcurrentBag<Path>();

                // UI log events.
                subscriptions.Add(fac.EventLog.Subscribe(message => LogEvent(EventLevel.Info, "Cloud City", message)));
                subscriptions.Add(fac.VerboseEventLog.Subscribe(message => LogEvent(EventLevel.DebugVerbose, "Cloud City", message)));

                // Both intervals fall back to 1000 ms when the configuration property is absent.
                int pollWriteTimeMs = ConfigHelper.GetPropertyAsInt("", "UploadVolumeProgressPollMilliseconds", 1000);
                int pollBackupProgressMs = ConfigHelper.GetPropertyAsInt("", "UploadStatusProgressPollMilliseconds", 1000);
                // Stored in ticks: the default 1000 ms becomes 10,000,000 ticks.
                _statusProgressSampleRateTicks = TimeSpan.FromMilliseconds(pollBackupProgressMs).Ticks;
                LoggingHelper.LogDebug(this, $"Polling volume progress at {pollWriteTimeMs}ms, status progress at {pollBackupProgressMs}ms", "RunBackupAsync");

                // The tuple carries the container, the backup manager and the backups to delete at
                // the end. A null result ends the run here; the finally blocks still run, but cbm
                // and container are still null, so their disposal is skipped.
                Tuple<ICloudFileContainerAsync, ICloudBackupManager, List<BackupIdentifier>> prepareDestKeyResult = await RunPrepareDestKeyStep(cancellationToken, reportSection, fac);
                if (prepareDestKeyResult == null)
                {
                    return;
                }

                container = prepareDestKeyResult.Item1;
                cbm = prepareDestKeyResult.Item2;
                List<BackupIdentifier> backupsToDeleteAtTheEnd = prepareDestKeyResult.Item3;
                // Any missing member is treated as an internal error; the outer catch records it
                // as a critical condition.
                if (container == null || cbm == null || backupsToDeleteAtTheEnd == null)
                {
                    throw new InvalidOperationException("unexpected prepare dest result");
                }

                // A false result ends the run; the outer finally still finalizes snapshots and
                // disposes what was created.
                if (!RunVssStep(reportSection, cancellationToken))
                {
                    return;
                }
                cancellationToken.ThrowIfCancellationRequested();


                if (IsCheckNewRequiredVolumesEnabled)
                {
                    CheckNewGetCriticalRoutine();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Warning issued from CloudBackupManager
                subscriptions.Add(
                    cbm.Warnings
                      .Subscribe((WarningException warningException) =>
                        HandleWarningException(reportSection, warningException)));

                // A second subscription to the same Warnings stream, so every warning both goes
                // into the report and lets the copy manager acknowledge the skipped files.
                subscriptions.Add(
                    cbm.Warnings
                      .Subscribe((WarningException warningException) =>
                        AcknowledgeSkippedFiles(_copyManager.Value, warningException)));

                // Both privileges stay enabled across all copy steps and are disposed in the inner
                // finally, in reverse order of enabling.
                var backupPrivilege = Privilege.EnablePrivilegeForProcess("SeBackupPrivilege");
                var securityPrivilege = Privilege.EnablePrivilegeForProcess("SeSecurityPrivilege");
                try
                {
                    _watchdog.Heartbeat();
                    cancellationToken.ThrowIfCancellationRequested();

                    BackupReports.ExchangeCheck = CheckExchangeConsistency();

                    CheckHyperVConsistency();

                    // The image path runs for dependent jobs, or when VSS and bare metal are both
                    // selected.
                    if (IsJobDependent || IsVSSAndBMRSelected)
                    {
                        try
                        {
                            // Only an independent job with at least one volume runs the Lazarus
                            // volume backup here. The Lazarus status is finished and the cloud
                            // status resumed before the result is checked, so the status changes
                            // happen even when that backup fails.
                            if (!IsJobDependent && AllVolumeInfos.Count > 0)
                            {
                                _watchdog.Heartbeat();
                                StartOrContinueLazarusEngineStatus();
                                bool lazarusSucceeded = LazarusBackupVolumes();
                                FinishLazarusEngineStatus();
                                StartOrContinueCloudEngineStatus();
                                if (!lazarusSucceeded)
                                {
                                    return;
                                }
                            }
                            // The VMD upload runs for dependent jobs as well; a false result ends
                            // the whole run.
                            if (!await RunBackupVmdStep(cbm, reportSection, cancellationToken))
                            {
                                return;
                            }
                        }
                        finally
                        {
                            // For an independent job the folder at BackupTargetPath is deleted on
                            // every exit from this block, including early returns. A failed delete
                            // is only logged, so it cannot replace the block's own outcome.
                            if (!IsJobDependent)
                            {
                                try
                                {
                                    if (Directory.Exists(BackupTargetPath.NormalPath))
                                    {
                                        Directory.Delete(BackupTargetPath.NormalPath, true);
                                    }
                                }
                                catch (Exception e)
                                {
                                    LoggingHelper.LogError(e, $"Failed deleting '{BackupTargetPath}'", ErrorLevel.Error);
                                }
                            }
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // Materialized into a list because the same traversers are used twice: by the
                    // upload step and again by the cataloguing step.
                    List<Traverser.Traverser> traversers = GetTraversers(_copyManager.Value, fileUpdateIdProviders).ToList();
                    // With nothing to traverse, the run records a critical condition and stops
                    // before any upload.
                    if (traversers.IsEmpty())
                    {
                        reportSection.AddCachedBackupCondition(
                            new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                            string.Empty,
                            string.Empty));
                        return;
                    }

                    // The check avoids building the filter string when verbose logging is off.
                    if (EventLog.VerboseLoggingEnabled)
                    {
                        LoggingHelper.LogVerbose(
                            this, () => $"copyManager.IncludeFilter: {_copyManager.Value.IncludeFilter}");
                    }

                    // steps run with max skipped monitoring support
                    using (CancellationTokenSource csLinked = CancellationTokenSource.CreateLinkedTokenSource(_maxSkippedCancellationTokenSource.Token, cancellationToken))
                    {
                        // The linked token fires when either the caller cancels or the max-skipped
                        // monitor trips. A max-skipped stop is swallowed only if the report status
                        // already shows Skipped or worse. Otherwise the mismatch is raised as an
                        // error for the outer catch. A cancel by the caller alone is not filtered
                        // and reaches the outer catch, which returns without recording anything.
                        try
                        {
                            await RunBackupStep(cbm, traversers, fileUpdateIdProviders, reportSection, csLinked.Token);
                        }
                        catch (OperationCanceledException) when (_maxSkippedCancellationTokenSource.Token.IsCancellationRequested)
                        {
                            if (reportSection.Status < BackupReportStatus.Skipped)
                            {
                                throw new InvalidOperationException("maxSkipped related error not found");
                            }
                        }
                    }
                    
                    // Still called after a max-skipped stop: the step then marks its activity
                    // Skipped, but its finally still tells the copy manager the backup is
                    // complete.
                    await RunCataloguingStep(cbm, container, traversers, reportSection, cancellationToken);

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        LogMoreDetailsForVssApplications();
                    }

                    // Errors are only logged so the report, metadata and finalize steps still run;
                    // the outermost finally calls FinalizeVolumeSnapshots again.
                    try
                    {
                        FinalizeVolumeSnapshots();
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogError(e, "", ErrorLevel.Error);
                    }

                    // create the recovery section if applicable
                    if (!cancellationToken.IsCancellationRequested && reportSection.Status < BackupReportStatus.Skipped)
                    {
                        ConfigureRecoverSection();

                        // Generate the internally stored restore sections
                        foreach (var cataloguePath in _cataloguePath)
                        {
                            GenerateRestoreSectionFromCatalogue(cataloguePath);
                        }
                    }

                    // upload the metadata files
                    await RunUploadMetadataStep(cbm, reportSection, cancellationToken);

                    // FinalizeBackup receives the list of backups to delete that the destination
                    // preparation step returned.
                    await FinalizeBackup(cbm, cancellationToken, reportSection, container, backupsToDeleteAtTheEnd);

                }
                finally
                {
                    try
                    {
                        // Runs in a finally so the duration, the progress and the statistics are
                        // recorded even after an early return or an exception.
                        swBackupTotalTimer.Stop();
                        EventLog.LogDebug($"{nameof(CloudCityEngine)}", $"Backup total duration: {swBackupTotalTimer.Elapsed.TotalMinutes:F4}");
                        UpdateBackupProgress(cbm.Progress);

                        if (_destination.IsCheckingLifecycleConfigurationFailed)
                        {
                            reportSection.AddLifecyclesNotConfiguredToLog();
                        }

                        reportSection.AddStatisticsToLog(container?.ObjectLockStats);
                        reportSection.AddStatisticsToLog(_cloudEngineStatus);
                    }
                    finally
                    {
                        // Released in their own finally so a failure while writing statistics
                        // cannot leave the privileges enabled.
                        securityPrivilege.Dispose();
                        backupPrivilege.Dispose();
                    }
                }

                // cleanup old backups before we return
                if (!cancellationToken.IsCancellationRequested && reportSection.Status < BackupReportStatus.Skipped && !skipCleanupForIncompleteTopLevelSync)
                {
                    // The elapsed time was fixed when the timer stopped, so time spent in cleanup
                    // is not included.
                    await PerformCleanup(cbm, cancellationToken, reportSection, swBackupTotalTimer.Elapsed);
                }

                // After a cancelled or skipped run, every copy manager item is marked failed, even
                // though no exception was thrown.
                if (cancellationToken.IsCancellationRequested || reportSection.Status >= BackupReportStatus.Skipped)
                {
                    _copyManager.Value.SetAllFailed();
                }
            }
            catch (Exception ex)
            {
                // Checks IsValueCreated first so a failure that happens before the copy manager
                // exists does not create it only to fail it.
                if (_copyManager.IsValueCreated)
                {
                    _copyManager.Value.SetAllFailed();
                }

                // A cancelled run leaves no failure condition in the report.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Snapshot errors map to a VSS condition. All others become critical, using the
                // destination's cloud error code or the generic one when none is found.
                if (ex is SnapshotException)
                {
                    AddVssCondition(GetBackupConditionForSnapshotExceptionAndLog(ex as SnapshotException), reportSection);
                }
                else
                {
                    LoggingHelper.LogError(ex, "");
                    reportSection.AddCachedBackupException(ex,
                                                           new BackupCondition(
                                                               BackupConditionSeverity.Critical,
                                                               _destination.ExtractCloudError(ex) ?? BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                                                               ex.Message,
                                                               ex.Source));
                }
            }
            finally
            {
                try
                {
                    // cbm is still null when the run ended before destination preparation
                    // returned.
                    if (cbm != null)
                    {
                        UpdateBackupProgress(cbm.Progress);
                        LoggingHelper.LogDebug(this, $"Backup progress: {cbm.Progress}", "RunBackupAsync");
                    }
                    _cloudEngineStatus.Finish(_myActivities);
                    reportSection.AddStatisticsToLog(container?.RequestsStatsFunc?.Invoke(true));
                }
                finally
                {
                    try
                    {
                        // Snapshots are finalized again here so they are released on every path,
                        // including exceptions before the earlier call.
                        FinalizeVolumeSnapshots();
                        FinalizeCancellationMonitoring();
                        subscriptions.Dispose();
                        cbm?.Dispose();
                        (container as IDisposable)?.Dispose();
                    }
                    finally
                    {
                        // Providers are disposed in the innermost finally so a failing disposal
                        // above cannot skip them.
                        foreach (KeyValuePair<string, IFileUpdateIdProvider> provider in fileUpdateIdProviders)
                        {
                            provider.Value.Dispose();
                        }
                    }
                }
            }

            LoggingHelper.LogDebug(this, "RunBackupAsync", "End");
        }

        /// <summary>
        /// Does nothing when the status is already Skipped or worse, and leaves the activity
        /// untouched. When the run is already cancelled, the activity ends as Cancelled. Errors are
        /// logged and reported but not rethrown, so the caller still runs FinalizeBackup
        /// afterwards.
        /// </summary>
        private async Task RunUploadMetadataStep(
            ICloudBackupManager cbm,
            CloudCitySection reportSection,
            CancellationToken cancellationToken)
        {
            if (reportSection.Status >= BackupReportStatus.Skipped)
            {
                return;
            }

            Activity act = _myActivities[BackupMetadataKey];
            if (cancellationToken.IsCancellationRequested)
            {
                act.End(ActivityStatus.Cancelled);
                return;
            }

            _watchdog.Heartbeat();
            try
            {
                StartActivity(act);
                UpdateBackupProgress(cbm.Progress);
                await UploadMetadataFiles(cbm, cancellationToken);

                // Checked again after the upload so a cancel during the upload goes to the catch
                // and returns without a report condition.
                cancellationToken.ThrowIfCancellationRequested();
                UpdateBackupProgress(cbm.Progress);
                act.End(ActivityStatus.Success);
            }
            catch (Exception ex)
            {
                this.EndActivityOnException(act);
                _copyManager.Value.SetAllFailed();
                // A cancel is not reported as a cloud error.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Logged as non-critical while the report condition is Critical; the cloud error
                // code is used when the destination can extract one.
                LoggingHelper.LogError(ex, "", ErrorLevel.NonCritical);
                reportSection.AddCachedBackupException(ex,
                                              new BackupCondition(
                                                  BackupConditionSeverity.Critical,
                                                  _destination.ExtractCloudError(ex) ?? BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                                                  ex.Message,
                                                  ex.Source));
            }
        }

        /// <summary>
        /// Builds one backup info per selected supported volume, in sorted order. It stops at the
        /// first volume that cannot be added and returns false, leaving _volumesBackupInfo
        /// unchanged; the field is replaced only when every volume succeeds.
        /// </summary>
        private bool PrepareBackupVolumeInfos()
        {
            List<VolumeBackupInfo> backupVolumeInfos = new List<VolumeBackupInfo>();
            foreach (SelectedVolumeInfo volumeInfo in AllSelectedSupportedVolumesSorted)
            {
                // Options are set per volume: a hidden volume gets SkipVMD true and
                // SkipVhdxCreation false, and a visible volume gets the reverse.
                VolumeBackupInfoOptions options = new VolumeBackupInfoOptions
                {
                    NoIndex = true,
                    SkipVhdxCreation = !volumeInfo.IsHidden,
                    SkipVMD = volumeInfo.IsHidden,
                    DisableNTFSOptimization = true
                };


                if (!AddVolumeBackupInfo(backupVolumeInfos, volumeInfo, options))
                {
                    return false;
                }
            }

            _volumesBackupInfo = backupVolumeInfos;
            return true;
        }

        /// <summary>
        /// Copies the parent job's components document and writer metadata files into the new
        /// catalogue, then merges the parent's backup summary. Nothing happens when there is no
        /// parent catalogue or its directory does not exist.
        /// </summary>
        private void UpdateCatalogueFromLazarusCatalogue(FileCatalogueBuilderForSnapshot fileCatalogueBuilder)
        {
            var cataloguedir = _parentJobBackupCatalogue?.OpenedCatalogueDirectory;
            if (cataloguedir == null ||
                !Directory.Exists(cataloguedir))
            {
                return;
            }

            var edbPath = System.IO.Path.Combine(cataloguedir, "BackupComponentsDocument.xml");
            fileCatalogueBuilder.AddComponentFile(Path.FromStringPath(edbPath));
            var metadataFolder = System.IO.Path.Combine(cataloguedir, "VssWriterMetadata");
            if (Directory.Exists(metadataFolder))
            {
                // Metadata files are added under the logical base "VssWriterMetadata", while the
                // components document above is added without a logical base.
                Path logicalDestinationBase = Path.FromRelativePath("VssWriterMetadata");
                foreach (var metadataEntry in Directory.EnumerateFiles(metadataFolder))
                {
                    fileCatalogueBuilder.AddComponentFile(Path.FromStringPath(metadataEntry), logicalDestinationBase);
                }
            }

            // Reached only when cataloguedir is non-null, which already means
            // _parentJobBackupCatalogue is non-null.
            fileCatalogueBuilder.MergeBackupSummary(_parentJobBackupCatalogue.BackupSummary);
        }

        /// <summary>
        /// Groups skipped paths by the VSS component that includes them, and reports them only if
        /// at least one path matched and a report section is present.
        /// </summary>
        private void CheckAndWarnThatSpecificVssAppSkippedFiles(
            IEnumerable<Path> skippedFilesAndDirectories,
            Func<Path, WriterMetadata.Component> whoIncludesThisFunc,
            Maybe<CloudCitySection> cloudSection)
        {
            var componentsWithMissingFiles = MatchVssComponentsAgainstPaths(skippedFilesAndDirectories, whoIncludesThisFunc);
            if (componentsWithMissingFiles.Any())
            {
                foreach (var section in cloudSection)
                {
                    ReportVssAppsMissingFiles(componentsWithMissingFiles, section);
                }
            }
        }

        /// <summary>
        /// Adds one MajorWarning per component, naming the writer and the component and listing
        /// that component's paths.
        /// </summary>
        private void ReportVssAppsMissingFiles(
            Dictionary<WriterMetadata.Component, List<string>> componentsWithMissingFiles,
            CloudCitySection cloudSection)
        {
            foreach (var entry in componentsWithMissingFiles)
            {
                var component = entry.Key;
                string componentHumanName = ComponentUtil.GetHumanFriendlyComponentName(component);
                string appName = string.Format(
                    "{0}\\{1}",
                    VssFactory.VssApplicationSupport.WriterGuids.GetWriterDescription(component.WriterId),
                    componentHumanName);

                // Paths are joined with ",<br>": for paths A and B the token is "A,<br>B".
                var token = string.Join(",<br>", entry.Value);
                string ID911Message = string.Format(lsSELECTED_VSS_COMPONENT_SKIPPED_DETAILS2, appName, token);

                cloudSection.AddCondition(
                    new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION, ID911Message, string.Empty));
            }
        }

        /// <summary>
        /// Maps each component to the logical paths it includes. Paths for which the function
        /// returns null are dropped; input order is kept and duplicates are not removed. Example:
        /// p1 and p2 map to C and p3 to null, which gives {C: [p1, p2]}.
        /// </summary>
        private Dictionary<WriterMetadata.Component, List<string>> MatchVssComponentsAgainstPaths(
            IEnumerable<Path> pathsToMatch,
            Func<Path, WriterMetadata.Component> whoIncludesThisFunc)
        {
            Dictionary<WriterMetadata.Component, List<string>> componentsWithMissingFiles =
                new Dictionary<WriterMetadata.Component, List<string>>();
            foreach (Path path in pathsToMatch)
            {
                var component = whoIncludesThisFunc(path);
                if (component != null)
                {
                    List<string> missingFiles = null;
                    if (componentsWithMissingFiles.TryGetValue(component, out missingFiles))
                    {
                        missingFiles.Add(path.LogicalPath);
                    }
                    else
                    {
                        var listForCurrentComponent = new List<string>();
                        listForCurrentComponent.Add(path.LogicalPath);
                        componentsWithMissingFiles.Add(component, listForCurrentComponent);
                    }
                }
            }

            return componentsWithMissingFiles;
        }

        /// <summary>
        /// Uploads the VMD files under the same activity key that RunUploadMetadataStep uses. It
        /// returns false on any failure, including cancellation. No condition is added on cancel;
        /// otherwise a dependent job gets a MajorWarning and an independent job a Critical
        /// condition.
        /// </summary>
        private async Task<bool> RunBackupVmdStep(ICloudBackupManager cbm, CloudCitySection reportSection, CancellationToken cancellationToken)
        {
            _watchdog.Heartbeat();

            bool result = true;
            var act = _myActivities[BackupMetadataKey];
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                StartActivity(act);
                await UploadVmdFiles(cbm, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                result = false;
                if (!cancellationToken.IsCancellationRequested)
                {
                    LoggingHelper.LogError(e, $"Failed uploading one or more VMD files.");
                    reportSection.AddCachedBackupCondition(
                        new BackupCondition(IsJobDependent ? BackupConditionSeverity.MajorWarning : BackupConditionSeverity.Critical ,
                                            BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                                            string.Empty,
                                            string.Empty));
                }
            }

            if (result)
            {
                act.End(ActivityStatus.Success);
            }
            else
            {
                // A dependent job that failed without cancellation ends the activity as Error;
                // every other failure goes through EndActivityOnException.
                if (IsJobDependent && !cancellationToken.IsCancellationRequested)
                {
                    act.End(ActivityStatus.Error);
                }
                else
                {
                    EndActivityOnException(act);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the recover section only when bare metal is implied by the system selections;
        /// otherwise BackupReports.RecoverSection is left as it was.
        /// </summary>
        private void ConfigureRecoverSection()
        {
            SystemSelections sysSel = _selections.GetSelection<SystemSelections>();
            var isBareMetalImplied = IsBareMetalImplied(sysSel);

            // UEFI firmware selects the UEFI hardware type; any other case falls back to IBM_PC.
            var hardwareType = IOVolume.IsUEFI
                                   ? RecoverySection.HardwareType.UEFI
                                   : RecoverySection.HardwareType.IBM_PC;

            if (isBareMetalImplied)
            {
                BackupReports.RecoverSection = new RecoverySection(includeBootFiles: true,
                                                                   createOptical: true,
                                                                   WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Cloud,
                                                                   hardwareType,
                                                                   replaceWithCompatible: false,
                                                                   replaceWithSDIDrivers: false,
                                                                   replaceWithWindowsSvc: false,
                                                                   isUsingNTBackup: false);
            }
        }

        /// <summary>
        /// Builds the file catalogue from every traverser, merges the parent job's components,
        /// saves the crypt object stream from the manager and records the catalogue path. The outer
        /// finally calls BackupComplete on the copy manager on every path, including the early
        /// skip.
        /// </summary>
        private async Task RunCataloguingStep(
            ICloudBackupManager cbm,
            ICloudFileContainerAsync container,
            IEnumerable<Traverser.Traverser> traversers,
            CloudCitySection reportSection,
            CancellationToken cancellationToken)
        {
            FileCatalogueBuilderForSnapshot fileCatalogueBuilder = null;
            try
            {
                Activity generateCatalogueActivity = _myActivities[GenerateCatalogueKey];
                // On a cancelled or skipped run the activity is marked Skipped, and the builder
                // stays null.
                if (cancellationToken.IsCancellationRequested || reportSection.Status >= BackupReportStatus.Skipped)
                {
                    generateCatalogueActivity.End(ActivityStatus.Skipped);
                    return;
                }

                _watchdog.Heartbeat();

                try
                {
                    LoggingHelper.LogDebug(this, "Cataloguing - start", "RunCataloguingStep");

                    StartActivity(generateCatalogueActivity);
                    UpdateBackupProgress(cbm.Progress);
                    
                    FileCatalogueBuilder.Instructions instructions = GetFileCatalogueBuilderInstructions();
                    fileCatalogueBuilder = new FileCatalogueBuilderForSnapshot(instructions);
                    foreach (Traverser.Traverser traverser in traversers)
                    {
                        Traverser.Traverser filteredTraverser = traverser;
                        // When reparse points are not backed up, each traverser is wrapped in a
                        // filter, so reparse points are left out of the catalogue.
                        if (!BackupReparsePoints)
                        {
                            filteredTraverser = new FilterTraverser(new IgnoreReparsePointsFilter(), traverser);
                        }
                        fileCatalogueBuilder.BuildFullCatalogueFromTraverser(filteredTraverser);
                    }

                    // update file catalogue with components from last lazarus catalogue, if any
                    UpdateCatalogueFromLazarusCatalogue(fileCatalogueBuilder);

                    // The crypt object is loaded into memory and written into the catalogue; the
                    // stream is disposed right after.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await cbm.LoadCryptObjectStream(cancellationToken, ms);
                        fileCatalogueBuilder.SaveCryptStream(ms);
                    }

                    _cataloguePath = new Maybe<Path>(instructions.CataloguePath);

                    // A null InvalidPaths makes the comparison false, so no warning is added.
                    if (fileCatalogueBuilder.InvalidPaths?.Count > 0)
                    {
                        this.AddInvalidSpaceDotSyntaxWarningToLogSection(BackupReportSection, fileCatalogueBuilder.InvalidPaths, fileCatalogueBuilder.InvalidPathsTruncated, BackupConditionSeverity.Information);
                    }

                    generateCatalogueActivity.End(ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    this.EndActivityOnException(generateCatalogueActivity);

                    _copyManager.Value.SetAllFailed();
                    fileCatalogueBuilder?.SetBackupFailed();

                    // After marking the failure, a cancel is rethrown so the outer catch of
                    // RunBackupAsync drops it quietly; other errors add a catalogue condition and
                    // return normally.
                    cancellationToken.ThrowIfCancellationRequested();
                    LoggingHelper.LogError(ex, "Error generating catalogue");
                    reportSection.AddCachedBackupException(ex,
                                                           new BackupCondition(
                                                               BackupConditionSeverity.Critical,
                                                               BackupConditionEnum.CLOUD_CITY_COULD_NOT_BACKUP_CATALOGUE,
                                                               ex.Message,
                                                               ex.Source));
                }
                finally
                {
                    LoggingHelper.LogDebug(this, "Cataloguing - end", "RunCataloguingStep");
                }
            }
            finally
            {
                try
                {
                    // A failed builder passes no saver, so the copy manager gets no VSS metadata
                    // from an incomplete catalogue.
                    IVssMetadataSaver saver = fileCatalogueBuilder;
                    if (fileCatalogueBuilder?.IsBackupFailed == true)
                    {
                        saver = null;
                    }

                    _copyManager.Value.BackupComplete(Maybe<IVssMetadataSaver>.Just(saver), BackupReports.VssApplications);
                }
                finally
                {
                    // Disposed only after BackupComplete, because the saver passed there is this
                    // same builder.
                    fileCatalogueBuilder?.Dispose();
                }
            }
        }
    }
}
