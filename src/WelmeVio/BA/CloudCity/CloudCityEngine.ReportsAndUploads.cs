/*
 * Builds the cloud restore-point part of the media usage report, runs the cloud backup from a
 * synchronous step, prepares backup artefacts, uploads volume, artefact and catalogue files to the
 * cloud container, and checks that the container fits this job's sequence numbers. Job-dependent
 * runs take their artefacts file, destination path and encryption settings from the parent job's
 * catalogue (_parentJobBackupCatalogue); other runs use the base engine's artefacts and
 * BackupTargetPath. UploadVmdFiles attempts every upload in turn and rethrows only the first
 * failure, after the rest have been tried. RunBackup polls the async backup and can be released
 * early through a registry flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Activities;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Functional;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.FileCatalogue;
using WelmeVio.Traverser;
using WelmeVio.BA.BackupReporting;
using System.IO;
using System.Diagnostics;
using WelmeVio.CloudDirectories;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Daemons.Core;
using Ninject;
using WelmeVio.Preferences;
using WelmeVio.DependencyInjection;
using WelmeVio.Config;
using System.Runtime.CompilerServices;
using System.Globalization;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.CloudCity
{
    public partial class CloudCityEngine : BareMetalBasedEngine, IBackupEngine, IKnowStorageName
    {
        #region Backup Report Methods

        /// <summary>
        /// <para>Beware! This is a heavy method that could take a lot of time to finish!</para>
        /// <para>Collects the recovery points of the backups on the cloud into the media usage report. Backups whose catalogue
        /// only exists in the container are marked with a warning.</para>
        /// </summary>
        private async Task CompileMediaUsage(ICloudBackupManager cbm, Maybe<Path> cataloguePath, Dictionary<BackupIdentifier, DateTime> backupsOnCloud, CancellationToken cancellationToken)
        {
            // Signals the watchdog before the slow catalogue and container lookups start.
            _watchdog.Heartbeat($"{nameof(CompileMediaUsage)}", 1120);

            // One repository, with metadata caching on, serves the catalogue lookups of every
            // report section below.
            var cr = new FileCatalogueRepository(new NullPasswordPrompter<CatalogueID>());
            cr.SetMetadataCacheEnabled(true);
            var catalogueBasePath = Path.FromString(BasicPreferences.GetInstance().CataloguesPath);

            var progressState = new ProgressState();
            // The report is replaced before the empty check, so with no cloud backups it still
            // holds the destination's sections, only without restore points.
            BackupReports.MediaUsage = _destination.Actions.ReportMediaUsage(null, 0, this);

            if (backupsOnCloud == null || backupsOnCloud.Count == 0)
            {
                return;
            }
            // The oldest cloud backup time bounds the history query; Min is safe here because the
            // dictionary was just checked to be non-empty.
            var earliestBackupDate = backupsOnCloud.Values.Min();

            foreach (var mediaUsageSection in BackupReports.MediaUsage)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var crpSection = mediaUsageSection as CloudRestorePointsSection;
                // History and catalogues are fetched again for each section, which is part of why
                // this method is heavy.
                var jobExecutionSummaries = BackupHistory.GetInstance().FetchLatestSummariesByDate(JobKey, 0, earliestBackupDate).ToList();
                var catalogues = cr.LookForCatalogue(catalogueBasePath, true, progressState, jobExecutionSummaries.Select(s => s.ExecutionKey).ToSafeMaybe());

                // Sorting by run time lists the restore points oldest first in the section.
                foreach (var backupOnCloud in backupsOnCloud.OrderBy(b => b.Value))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var jobRunTime = backupOnCloud.Value;
                    var backupIdentifier = backupOnCloud.Key;
                    // The current run counts only when its local catalogue file exists; unlike
                    // older backups it never falls through to the container check. Older backups
                    // take the first match of: local catalogue with the same run time, then
                    // catalogue in the container.
                    if (backupIdentifier.JobSequenceNumber == SequenceNumber)
                    {
                        if (cataloguePath.HasValue && File.Exists(cataloguePath.ToString()))
                        {
                            AddCloudRestorePointToReport(crpSection, jobRunTime);
                        }
                    }
                    else if (catalogues.Any(c => c.Key.JobRunTime == jobRunTime))
                    {
                        // Matching is by exact JobRunTime equality between the cloud entry and the
                        // catalogue key.
                        AddCloudRestorePointToReport(crpSection, jobRunTime);
                    }
                    else if (await cbm.CatalogueExistsInContainer(backupIdentifier, cancellationToken))
                    {
                        // A catalogue found only in the container still yields a restore point,
                        // but flagged with a warning.
                        AddCloudRestorePointToReport(crpSection, jobRunTime, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the jobRunTime as a recovery point timestamp to the specified cloud restore point section.
        /// </summary>
        private void AddCloudRestorePointToReport(CloudRestorePointsSection section, DateTime jobRunTime, bool warning = false)
        {
            // Local time formatted with the invariant culture's general pattern, in the form
            // MM/dd/yyyy HH:mm:ss.
            var restorePointTimestamp = jobRunTime.ToLocalTime().ToString(CultureInfo.InvariantCulture);
            if (warning)
            {
                // The trailing asterisk marks the entry in the text; the same flag is also passed
                // to AddContent.
                restorePointTimestamp += "*";
            }
            section.AddContent(restorePointTimestamp, warning);
        }

        #endregion

        /// <summary>
        /// Does no cleanup work: it only signals the watchdog and reports success.
        /// </summary>
        private bool StepDestinationCleanup(ActivityCollection root, StepCommand stepCommand)
        {
            _watchdog.Heartbeat(nameof(StepDestinationCleanup), 1205);
            return true;
        }

        /// <summary>
        /// These key properties return fixed strings; a property name and its string can differ, as
        /// CheckDestinationKey returns "StepCheckDestination".
        /// </summary>
        private static string AccessLocalBackup
        {
            get { return "AccessLocalBackup"; }
        }

        private static string CheckDestinationKey
        {
            get { return "StepCheckDestination"; }
        }

        private static string PrepareDestKey
        {
            get { return "PrepareDest"; }
        }

        private static string BackupMetadataKey
        {
            get { return "BackupMetadata"; }
        }

        private static string BackupCatalogueKey
        {
            get { return "BackupCatalogue"; }
        }

        private static string GenerateCatalogueKey
        {
            get { return "GenCatalogue"; }
        }

        private static string FinalizeKey
        {
            get { return "Finalize"; }
        }

        private static string PerformCleanupKey
        {
            get { return "PerformCleanup"; }
        }

        /// <summary>
        /// Runs the cloud backup asynchronously and then skips the remaining backup activities.
        /// </summary>
        private void RunBackup()
        {
            // A fresh semaphore with a single slot per run, so only one progress update holds it
            // at a time.
            _progressUpdateSemaphore = new SemaphoreSlim(1, 1);

            // Clears the interrupt flag before starting, so a value left from an earlier run
            // cannot end the wait at once.
            ConfigHelper.RegistryOnly.SetProperty("", "CCInterrupRunBackupAsyncWait", false);
            var task = RunBackupAsync(JobCancellationToken);
            // Polls in 10-second waits; after each wait the registry flag is read, so setting it
            // lets this step move on within about ten seconds while the task itself keeps running.
            while ((task.Status != TaskStatus.Canceled) && (task.Status != TaskStatus.Faulted) &&
                   (task.Status != TaskStatus.RanToCompletion))
            {
                // Wait until either the task completes or the wait is interrupted.
                Task.WaitAny(new[] { task }, 10000);
                if (ConfigHelper.GetPropertyAsBool("", "CCInterrupRunBackupAsyncWait", false))
                {
                    break;
                }
            }

            // Runs whether the task finished or the wait was interrupted.
            SkipBackupActivities();

            // A fault or cancel of the task is still passed on to the step afterwards.
            if (task.IsFaulted || task.IsCanceled)
                task.Wait();
        }

        private string BackupArtefactsFilePathJobDependent
        {
            get
            {
                // The artefacts file of a job-dependent run lives in the parent catalogue's opened
                // directory.
                var artefactsFilePath = System.IO.Path.Combine(_parentJobBackupCatalogue.OpenedCatalogueDirectory, BackupArtefactsFilename);
                if (!File.Exists(artefactsFilePath))
                {
                    // An empty string signals a missing file to BackupArtefactsFilePath, which
                    // wraps it with Path.FromStringPath.
                    artefactsFilePath = string.Empty;
                }

                return artefactsFilePath;
            }
        }

        protected override Path BackupArtefactsFilePath
        {
            get
            {
                // Jobs without a parent use the base engine's location unchanged.
                if (!IsJobDependent)
                {
                    return base.BackupArtefactsFilePath;
                }

                return Path.FromStringPath(BackupArtefactsFilePathJobDependent);
            }
        }

        protected override string BackupArtefactsFilename
        {
            get
            {
                if (!IsJobDependent)
                {
                    return base.BackupArtefactsFilename;
                }

                // The name is the parent's execution key plus ".xml", e.g. "K1.xml"; with no
                // parent catalogue it is just ".xml".
                return $"{_parentJobBackupCatalogue?.ExecutionKey ?? string.Empty}.xml";
            }
        }

        protected override bool PrepareBackupArtefacts(BackupMethod backupMethod, int parentRevision, DateTime startTime)
        {
            // A job-dependent run reads the parent's artefacts instead of producing and saving its
            // own.
            if (IsJobDependent)
            {
                if (!LazarusBackupConfig.Xsd2CodeGenerated<LazarusBackupConfig.BackupArtefacts>.LoadFromFile(BackupArtefactsFilePath.NormalPath, out LazarusBackupConfig.BackupArtefacts backupArtefacts, out Exception e))
                {
                    // A load failure is only logged; SetBackupArtefacts is not called and the
                    // method still returns true, so the step carries on.
                    WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, nameof(CloudCityEngine), "",
                        $"Failed to load backup artefacts from parent catalogue. Exception = {e?.ToString() ?? "(no exception)"}");
                }
                else
                {
                    SetBackupArtefacts(backupArtefacts);
                }

                return true;
            }

            // Otherwise the base engine prepares the artefacts and they are saved; failure of
            // either step returns false.
            if (!base.PrepareBackupArtefacts(backupMethod, parentRevision, startTime))
            {
                return false;
            }

            if (!SaveBackupArtefacts())
            {
                return false;
            }

            return true;
        }

        private void StartOrContinueCloudEngineStatus()
        {
            // Both the activity collection and the status object must be set before this is
            // called.
            if (_myActivities == null || _cloudEngineStatus == null)
            {
                throw new InvalidOperationException("Unexpected");
            }
            _cloudEngineStatus.StartOrContinue(_myActivities); 
            // The cancel button is enabled only after the status has been started or continued.
            _cloudEngineStatus.CancelButtonEnabled = true;
        }

        protected override void CancelStatus()
        {
            base.CancelStatus();
            // The base cancel runs first; the cloud status is cancelled only if it exists.
            _cloudEngineStatus?.Cancel(_myActivities);
        }

        private async Task UploadVmdFiles(ICloudBackupManager cbm, CancellationToken cancellationToken)
        {
            // Order: clear the container's VMD folder, upload each volume, then the artefacts
            // file, then the parent catalogue for job-dependent runs. Upload errors are logged and
            // the first is kept; a cancelled token ends the method at once instead.
            LogDebug("Start");
            Exception firstException = null;

            if (BackupArtefacts != null)
            {
                // The container's VMD folder for this backup identifier is cleared before any
                // volume goes up; this and the volume uploads are skipped when BackupArtefacts is
                // null.
                await cbm.DeleteVmdFolderInContainer(BackupIdentifier, cancellationToken);

                var backupEncryptionManager = (IBackupEncryptionManager)null;
                var cbfsHandler = (ICBFSConnectHandler)null;
                var encryptionPassword = (string)null;
                Path destinationPath;
                if (IsJobDependent)
                {
                    // The cast requires the parent's inner destination to implement
                    // IBackupDestinationWithDestinationPath.
                    var backupDestinationWithDestinationPath = (IBackupDestinationWithDestinationPath)_parentJobBackupCatalogue.BackupDestination.InnerDestination;
                    // An encryption manager is used only when the parent destination yields a
                    // password; its encryption kind is set on the shared AES configuration
                    // provider first.
                    if (backupDestinationWithDestinationPath.TryGetEncryptionPassword(out encryptionPassword))
                    {
                        backupEncryptionManager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
                        NinjectKernel.Instance.Get<IEncryptionAesConfigurationProvider>().EncryptionKind = backupDestinationWithDestinationPath.ToEncryptionKind();
                    }

                    destinationPath = Path.FromStringPath(backupDestinationWithDestinationPath.DestinationPath);
                }
                else
                {
                    // Without a parent job the volumes are read from this engine's own target
                    // path.
                    destinationPath = BackupTargetPath;
                }

                foreach (var volume in BackupArtefacts.Volumes)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Each volume path is the destination path joined with the volume's relative
                    // path.
                    var vhdxPath = destinationPath.ApplyRelative(Path.FromRelativePath(volume.RelativePath));

                    if (!(backupEncryptionManager is null))
                    {
                        // A handler is acquired for each volume and released in the finally block,
                        // whether or not the upload succeeds.
                        cbfsHandler = backupEncryptionManager.AcquireHandler(vhdxPath.NormalPath, encryptionPassword, true, false, false);
                        if (cbfsHandler.IsEncryptionSupported(vhdxPath.NormalPath))
                        {
                            // Make the target volume a child of encrypted folder (using appropriate parent relative part)
                            vhdxPath = vhdxPath.Reparent(Path.FromStringPath(cbfsHandler.EncryptedDirectory), Path.FromStringPath(cbfsHandler.VirtualDirectory));
                        }
                    }
                    try
                    {
                        await UploadVmdFile(cbm, cancellationToken, vhdxPath, volume.Hidden);
                    }
                    catch (Exception exception)
                    {
                        // If cancellation was requested, an OperationCanceledException replaces
                        // the upload error and the loop ends.
                        cancellationToken.ThrowIfCancellationRequested();
                        WelmeVio.Logging.LoggingHelper.LogError(exception);

                        if (firstException is null)
                        {
                            // Only the first failure is kept for rethrowing; later ones are just
                            // logged.
                            firstException = exception;
                        }
                    }
                    finally
                    {
                        backupEncryptionManager?.ReleaseHandler(cbfsHandler);
                    }

                }
            }

            try
            {
                // Attempted even when BackupArtefacts is null; uploaded under "Artefacts_" plus
                // the file name, e.g. "Artefacts_K1.xml".
                await cbm.UploadVmdFile(BackupIdentifier, BackupArtefactsFilePath, "Artefacts_" + BackupArtefactsFilename, cancellationToken);
            }
            catch (Exception exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                WelmeVio.Logging.LoggingHelper.LogError(exception);

                if (firstException is null)
                {
                    firstException = exception;
                }
            }

            if (IsJobDependent)
            {
                try
                {
                    // The parent catalogue goes up as "Catalogue_<name>.bac", using the parent
                    // catalogue's name.
                    await UploadVmdCatalogue(cbm, _parentJobBackupCatalogue.CatalogueFullPath, _parentJobBackupCatalogue.Name, cancellationToken);
                }
                catch (Exception exception)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    WelmeVio.Logging.LoggingHelper.LogError(exception);

                    if (firstException is null)
                    {
                        firstException = exception;
                    }
                }
            }

            // A cancellation that came after the last upload still takes precedence over a stored
            // failure.
            cancellationToken.ThrowIfCancellationRequested();

            if (!(firstException is null))
            {
                // Thrown only after every upload has been tried, so one failing volume does not
                // stop the rest.
                throw firstException;
            }

            LogDebug($"End");
        }

        private async Task UploadVmdFile(ICloudBackupManager cbm, CancellationToken cancellationToken, Path vhdxPath, bool hidden)
        {
            // Hidden volumes are uploaded as the volume file itself; other volumes upload a
            // derived VMD file instead.
            if (hidden)
            {
                if (File.Exists(vhdxPath.LogicalPath))
                {
                    try
                    {
                        await cbm.UploadVmdFile(BackupIdentifier, vhdxPath, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(this, $"Failed uploading '{vhdxPath}'.", ex);
                        // Logged here and rethrown so UploadVmdFiles records it as a failure.
                        throw;
                    }
                }
                else
                {
                    LogDebug($"No VHDX file found at {vhdxPath.LogicalPath}");
                    // A missing file is raised as an exception rather than skipped, so it counts
                    // as an upload failure.
                    throw new FileNotFoundException(vhdxPath.LogicalPath);
                }
            }
            else
            {
                // The VMD file is looked for in VMDSubFolder inside the volume file's directory.
                var vmdFolder = vhdxPath.Parent.Construct(VMDSubFolder).NormalPath;

                var file = vhdxPath.FileName;
                var vhdGuid = $"{BackupArtefacts.BackupDetails.BackupJobId}.{BackupArtefacts.BackupDetails.Revision}";
                var newVhdGuid = $"{BackupArtefacts.BackupDetails.BackupJobId}_vmd.{BackupArtefacts.BackupDetails.Revision}";
                // For job id "J" and revision 7, "J.7" becomes "J_vmd.7" in the name, e.g.
                // "J.7.vhdx" turns into "J_vmd.7.vhdx"; every occurrence is replaced.
                var vmdFileName = file.Name.Replace(vhdGuid, newVhdGuid);

                var fileToUpload = Path.FromString(vmdFolder) / (Path.Component)vmdFileName;
                if (File.Exists(fileToUpload.LogicalPath))
                {
                    try
                    {
                        await cbm.UploadVmdFile(BackupIdentifier, fileToUpload, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(this, $"Failed uploading '{fileToUpload.LogicalPath}'.", ex);
                        throw;
                    }
                }
                else
                {
                    LogDebug($"No VMD file found at {fileToUpload}");
                    throw new FileNotFoundException(fileToUpload.LogicalPath);
                }
            }
        }

        private async Task UploadVmdCatalogue(ICloudBackupManager cbm, Path filePath, string newFileName, CancellationToken cancellationToken)
        {
            // The catalogue is stored under a prefixed name, e.g. "Cat" becomes
            // "Catalogue_Cat.bac".
            await cbm.UploadVmdFile(BackupIdentifier, filePath, "Catalogue_" + newFileName + ".bac", cancellationToken);
        }

        /// <summary>
        /// Checks whether the container is used by another job and corrects the next job sequence number
        /// if the container already holds backups with the same or a later sequence number.
        /// </summary>
        private bool ContainerValidation(IEnumerable<BackupIdentifier> backups, CloudCitySection reportSection, CancellationToken cancellationToken)
        {
            // This registry switch turns validation off completely, and the result is then always
            // true.
            var bypass = ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCDisableContainerValidation", false);
            if (bypass)
            {
                return true;
            }

            try
            {
                var allowContainerReuse = ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCAllowReuseOfContainers", false);

                // Adds an ultra-critical cached condition when the container holds backups of
                // another job.
                void AddContainerReuseCondition()
                {
                    reportSection.AddCachedBackupCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.CLOUD_CITY_CAN_NOT_REUSE_CONTAINER, string.Empty, string.Empty));
                }

                // -1 means no backup with an in-use sequence number has been seen yet.
                var maxSequenceNumber = -1;
                foreach (var backup in backups)
                {
                    // Entries without a sequence number are ignored for both the maximum and the
                    // other-job check.
                    if (backup.JobSequenceNumber == BackupIdentifierFactory.JobSequenceNumberNotInUse)
                    {
                        continue;
                    }

                    if (backup.JobSequenceNumber > maxSequenceNumber)
                    {
                        maxSequenceNumber = backup.JobSequenceNumber;
                    }

                    // Unless reuse is allowed, the first backup of another job ends validation
                    // with false.
                    if (!allowContainerReuse && backup.JobId != JobKey)
                    {
                        AddContainerReuseCondition();
                        return false;
                    }
                }

                // E.g. container sequence numbers 2 and 4: with SequenceNumber 5 validation
                // passes; with 4 the next job sequence is set to 5 and false is returned.
                if (maxSequenceNumber == -1 ||
                    maxSequenceNumber < SequenceNumber)
                {
                    return true;
                }

                LogDebug(
                    $"{nameof(ContainerValidation)}",
                    $"maxSequenceNumber({maxSequenceNumber}) >= SequenceNumber({SequenceNumber})");

                var conserveInfoCondition = new BackupCondition(
                    BackupConditionSeverity.MajorWarning,
                    BackupConditionEnum.CLOUD_CITY_ERROR_VALIDATING_BACKUP,
                    string.Empty,
                    string.Empty);

                // A major warning is added directly, not through the cached condition list used
                // for the other failures.
                reportSection.AddCondition(conserveInfoCondition);

                // Update the backup job with the correct the next sequence number
                FlexibleBADaemonProxy.Instance.Jobs.UpdateNextJobSequence(JobKey, maxSequenceNumber + 1);

                // The run still fails validation even after the next sequence number has been
                // corrected.
                return false;
            }
            catch (Exception ex)
            {
                // Any unexpected error becomes a critical cached exception and a false result
                // instead of propagating.
                LoggingHelper.LogError(ex, "Unexpected error during container validation");

                var condition = new BackupCondition(
                    BackupConditionSeverity.Critical, 
                    BackupConditionEnum.CLOUD_CITY_ERROR_VALIDATING_BACKUP,
                    ex.Message, 
                    ex.Source);

                reportSection.AddCachedBackupException(ex, condition);

                return false;
            }
            
        }
    }
}
