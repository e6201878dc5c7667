/*
 * Implements the backup steps of a cloud backup engine: choosing and completing the job's
 * selections, mapping paths to a VSS snapshot or to the parent job's backup, license and
 * destination checks, lazily created report sections, and the main backup step. A backup step
 * builds its activities on SetupActivity, marks them skipped on SkipStep, and otherwise does the
 * work. The methods share engine state: _selections, _parentJob, the path translator fields,
 * _watchdog and the BackupReports sections. The watchdog is started in StepLicenseCheck and
 * stopped in the finally block of StepPerformBackupImpl. Without VSS,
 * SetupParentJobPathTranslators must run before SetupPathTranslators, because the latter hands the
 * copy manager the translator's current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Core;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Licensing;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.Custom;
using WelmeVio.Diagnostics;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Traverser;

namespace WelmeVio.BA.CloudCity
{
    public partial class CloudCityEngine : BareMetalBasedEngine
    {
        //******************************************************************************
        #region (BackupEngine implementations)
        //******************************************************************************
        #region ( helper functions )

        private void SetupSelections(SelectionsCollection selectionsCollection)
        {
            // The as cast gives null for any other collection type, so the branches below decide
            // whether a collection has to be built.
            _selections = selectionsCollection as FileProtectionSelectionsCollection;
            if (_selections != null)
            {
                // A collection that is already a file-protection collection keeps its own
                // selections and only gains the default user exclusions.
                _selections.FileExclusionSelections.AddDefaultUserExclusions();
            }
            else if (selectionsCollection is BackupJobSelectionsCollection)
            {
                // A job-selection collection is replaced by a new file-protection collection with
                // empty exclusions plus the defaults; its system selections are filled in below.
                _selections = new FileProtectionSelectionsCollection { FileExclusionSelections = new FileExclusionSelections() };
                _selections.FileExclusionSelections.AddDefaultUserExclusions();
                // The job is fetched again by JobKey only to reach its parent; _parentJob is kept
                // in a field for later steps.
                var job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(JobKey);
                _parentJob = job.ParentJob;
                if (IsJobDependent)
                {
                    // If the parent's engine is not LazarusEngine, or has no engine (the ?.
                    // comparison is then not equal), a Critical condition is added and no system
                    // or VSS selections are taken from the parent. _selections is still non-null,
                    // so no exception follows.
                    if (_parentJob.BackupEngine?.BackupEngineType != BackupEngines.BackupEngineType.LazarusEngine)
                        BackupReportSection.AddCondition(new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                            StringHelper.FormatWith(lsWrongParentJobEngine, job.ParentJobKey ?? string.Empty)));
                    else
                    {
                        // A dependent job takes the parent job's system and VSS selections through
                        // SettingsBase.CloneLocal.
                        var backupSystemSelections = _parentJob.Selections.GetSelection<SystemSelections>();
                        _selections.SystemSelections = SettingsBase.CloneLocal(backupSystemSelections);
                        var backupVssSelections = _parentJob.Selections.GetSelection<VssSelections>();
                        _selections.VssSelections = SettingsBase.CloneLocal(backupVssSelections);
                    }
                }
                else
                {
                    // An independent job takes its system selections from the collection it was
                    // given.
                    _selections.SystemSelections = SettingsBase.CloneLocal(
                        ((BackupJobSelectionsCollection)selectionsCollection).GetSelection<SystemSelections>());
                }
            }


            // _selections is null here only when the input was neither a file-protection nor a
            // job-selection collection, or was null.
            if (_selections == null)
            {
                throw new ArgumentException($"{nameof(CloudCityEngine)}.{nameof(SetupSelections)}: {nameof(SelectionsCollection)} must be {nameof(FileProtectionSelectionsCollection)}");
            }

            LogDebug(
                $"_selections.SystemSelections: SystemState : {_selections.SystemSelections.SystemState}, BareMetal : {_selections.SystemSelections.BareMetal}, BackupEntireSystem : {_selections.SystemSelections.BackupEntireSystem}");
        }

        /// <summary>
        /// With VSS the copy manager's own translation is used and its alternative translator is
        /// cleared; otherwise paths map through the parent job backup translator.
        /// </summary>
        private void SetupPathTranslators(CopyManager copyManager)
        {
            if (UseVss)
            {
                _pathTranslator = copyManager.TranslatePath;
                _reversePathTranslator = copyManager.ReverseTranslatePath;
                copyManager.AlternativePathTranslator = null;
                return;
            }

            // _parentJobBackupPathTranslator must already be set, because the copy manager
            // receives its value at this point, not a later one.
            _pathTranslator = TranslatePathForParentJobBackup;
            _reversePathTranslator = ReverseTranslatePathForParentJobBackup;
            copyManager.AlternativePathTranslator = _parentJobBackupPathTranslator;
        }

        /// <summary>
        /// Reads the field at call time, so it follows a translator that is replaced later.
        /// </summary>
        private Path TranslatePathForParentJobBackup(Path path)
        {
            return _parentJobBackupPathTranslator.TranslatePath(path);
        }

        private Path ReverseTranslatePathForParentJobBackup(Path path)
        {
            return _parentJobBackupPathTranslator.ReverseTranslatePath(path);
        }

        /// <summary>
        /// With no translator, or a translator that returns null, the input path is returned
        /// unchanged; both logical paths are logged at verbose level.
        /// </summary>
        private Path TranslatePath(Path path)
        {
            var result = _pathTranslator?.Invoke(path) ?? path;
            EventLog.LogDebugVerbose(nameof(CloudCityEngine) + ".TranslatePath", $"'{path?.LogicalPath}' => '{result?.LogicalPath}'");
            return result;
        }

        private Path ReverseTranslatePath(Path path)
        {
            // Mirror of TranslatePath for mapping back to the source side, with the same fallback
            // to the input path.
            var result = _reversePathTranslator?.Invoke(path) ?? path;
            EventLog.LogDebugVerbose(nameof(CloudCityEngine) + ".ReverseTranslatePath", $"'{path?.LogicalPath}' => '{result?.LogicalPath}'");
            return result;
        }

        /// <summary>
        /// Pairs the two sequences by position and stops at the shorter one. Example: volumes [C:,
        /// D:, E:] and parent backup paths [X, Y] give C: to X and D: to Y, while E: has no
        /// mapping. A repeated volume keeps its last pairing, because the indexer overwrites.
        /// </summary>
        private void SetupParentJobPathTranslators(IEnumerable<Path> backedUpVolumes, IEnumerable<Path> backedUpVolumesInParentJobBackup)
        {
            var backupPathsEnumerator = backedUpVolumes.GetEnumerator();
            var jobBackupPathsEnumerator = backedUpVolumesInParentJobBackup.GetEnumerator();

            var parentJobSourceToParentJobBackupMapping = new Dictionary<Path, Path>();

            while (backupPathsEnumerator.MoveNext())
            {
                if (!jobBackupPathsEnumerator.MoveNext()) break;

                parentJobSourceToParentJobBackupMapping[backupPathsEnumerator.Current] =
                    jobBackupPathsEnumerator.Current;
            }

            _parentJobBackupPathTranslator = new SimplePathTranslator(parentJobSourceToParentJobBackupMapping);
        }

        protected override void HandleHang(string lastHeartbeatSource)
        {
            // A failure while logging thread information is caught, so the base hang handling
            // below still runs.
            try
            {
                LogThreadsInfo();
            }
            catch (Exception exception)
            {
                LoggingHelper.AlternateLog(this, exception.ToStringEx());
            }

            base.HandleHang(lastHeartbeatSource);
        }

        #endregion
        #endregion

        #region ( Reports )

        /// <summary>
        /// Creates the license section on first access and stores it in BackupReports, so later
        /// reads return the same instance.
        /// </summary>
        private BackupReporting.LicenseSection LicenseSection
        {
            get
            {
                if (!BackupReports.LicenseSection.HasValue)
                    BackupReports.LicenseSection = new BackupReporting.LicenseSection();
                return BackupReports.LicenseSection.FromMaybe(null);
            }
        }

        /// <summary>
        ///     Checks the license for the cloud city
        /// </summary>
        /// <param name="root">The activity tree root</param>
        /// <param name="stepCommand">The step command</param>
        /// <returns>true  - continue processing, false - finish workflow</returns>
        private bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();
            // Only RunStep does any work; every other command lets the workflow continue.
            if (stepCommand != StepCommand.RunStep) return true;
            StartOrContinueCloudEngineStatus();
            // The watchdog starts here and is stopped in StepPerformBackupImpl's finally block.
            _watchdog.Start();
            _watchdog.Heartbeat(nameof(StepLicenseCheck));
            BackupConditionEnum unlicensedFeature;

            // On failure DoLicenseCheck reports which condition applies; it is added as Critical
            // and the workflow ends.
            if (!DoLicenseCheck(_destination, BACapabilities.Cloud,
                    BackupConditionEnum.LICENSE_MISSING_CLOUD_ENGINE,
                    BackupConditionEnum.LICENSE_NOT_AVAILABLE_CLOUD_ENGINE,
                    out unlicensedFeature))
            {
                LicenseSection.AddCondition(
                    new BackupCondition(BackupConditionSeverity.Critical, unlicensedFeature, string.Empty,
                        string.Empty));
                LogMethodEnd(false);
                return false;
            }

            // A trial warning period takes precedence, so at most one of the trial and
            // subscription warnings is added.
            if (BALicenseManager.GetInstance().IsWarningPeriod(BACapabilities.Cloud))
            {
                unlicensedFeature = AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_TRIAL_CLOUD_ENGINE,
                    BackupConditionEnum.LICENSE_TRIAL_CLOUD_ENGINE_DESKTOP, BACapabilities.Cloud);
                LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Information, unlicensedFeature,
                        string.Empty,
                        string.Empty));
            }
            else if (BALicenseManager.GetInstance().IsWarningPeriodForSubscription())
                LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning,
                        BackupConditionEnum.LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY, string.Empty,
                        string.Empty));

            AddBackupCareLicenseWarnings(LicenseSection);
            // BAKUP-6579
            int expiryInDays;
            BackupCareLicenseType licenseType;
            // An expired BackupCare license on an immutable destination with no valid subscription
            // ends the workflow. No condition is added here;
            // AddEngineSpecificBackupCareLicenseWarnings adds a Critical one for the same test.
            if (_destination.IsImmutabilityEnabled && !BAProductManager.GetInstance().HasValidSubscription())
            {
                BAProductManager.GetInstance().GetBackupCareExpiry(out expiryInDays, out licenseType);
                if (licenseType == BackupCareLicenseType.BackupCare && expiryInDays < 0)
                {
                    LogMethodEnd(false);
                    return false;
                }
            }

            LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Returns true whenever the license type is BackupCare, even if no condition is added.
        /// Severity by days left: below 0 is Critical, 0 to 6 MajorWarning, 7 to 29 Information,
        /// and 30 or more adds nothing. Example: 5 days gives MajorWarning, and 12 gives
        /// Information.
        /// </summary>
        protected override bool AddEngineSpecificBackupCareLicenseWarnings(LicenseSection licenseSection)
        {
            int expiryInDays;
            BackupCareLicenseType licenseType;
            if (_destination.IsImmutabilityEnabled && !BAProductManager.GetInstance().HasValidSubscription())
            {
                BAProductManager.GetInstance().GetBackupCareExpiry(out expiryInDays, out licenseType);
                if (licenseType == BackupCareLicenseType.BackupCare)
                {
                    if (expiryInDays < 0)
                    {
                        licenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Critical,
                                BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_UNLICENSED,
                                string.Empty, string.Empty));
                    }
                    else if (expiryInDays < 30)
                    {
                        licenseSection.AddCondition(new BackupCondition(
                                expiryInDays < 7 ? BackupConditionSeverity.MajorWarning : BackupConditionSeverity.Information,
                                BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_EXPIRY_WARNING,
                                string.Empty, string.Empty));
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Checks destination connectivity
        /// </summary>
        private bool StepDestinationCheck(ActivityCollection root, StepCommand stepCommand)
        {
            // Stays true for the SetupActivity and SkipStep commands, which never fail this step.
            var result = true;
            LogMethodStart(null, stepCommand);
            switch (stepCommand)
            {
                case StepCommand.SetupActivity:
                    _myActivities.AddActivityAtomic(CheckDestinationKey,
                        CloudCityEngineSteps.CheckDestination);
                    break;
                case StepCommand.SkipStep:
                    _myActivities[CheckDestinationKey].Skip();
                    break;
                case StepCommand.RunStep:
                    _watchdog.Heartbeat(nameof(StepDestinationCheck));
                    var destCheckActivity = _myActivities[CheckDestinationKey];
                    try
                    {
                        StartActivity(destCheckActivity);
                        UpdateCloudProgress();
                        // Checks only that the destination can be accessed, passing the job's
                        // cancellation token.
                        var destinationCheck = _destination.Actions.DestinationCheck(new DestinationCheckArgs(
                            mediums: _medium,
                            backupMode: _runtimeInstance.Mode,
                            destinationCheckMode: DestinationCheckMode.DestinationAccessOnly,
                            machineNameJobKey: this,
                            cancellationToken: JobCancellationToken
                        ));
                        // Throws if cancellation came in during the check, so its report is not
                        // stored.
                        JobCancellationToken.ThrowIfCancellationRequested();
                        BackupReports.DestinationCheckSection = destinationCheck;
                        // Relies on BackupReportStatus ordering: the step passes only when the
                        // status is below MinorWarnings, so minor warnings also stop the workflow.
                        result = destinationCheck.Status < BackupReportStatus.MinorWarnings;
                        destCheckActivity.End(GetActivityStatusForReport(destinationCheck.Status));
                    }
                    catch (Exception exc)
                    {
                        // The activity is ended either way. A cancelled job returns false without
                        // logging, and any other exception is logged and rethrown.
                        EndActivityOnException(destCheckActivity);
                        if (JobCancellationToken.IsCancellationRequested) return false;
                        LoggingHelper.LogError(exc);
                        throw;
                    }

                    break;
            }


            LogMethodEnd(result);
            return result;
        }
        protected override BackupReportSection CreateBackupReportSection()
        {
            return BackupReportSection;
        }
        /// <summary>
        /// Created on first access; later reads return the stored CloudReport.
        /// </summary>
        private BackupReporting.CloudCitySection BackupReportSection
        {
            get
            {
                if (!BackupReports.CloudReport.HasValue)
                {
                    // MaxLineLength is set through the type name, so it applies to report sections
                    // in general, not only this one.
                    BackupReporting.BackupReportSection.MaxLineLength = 160;
                    var ccs = new BackupReporting.CloudCitySection();
                    // WebDAV destinations always get an Information condition in the new section.
                    if (_destination.DestinationType == DestinationType.Cloud_WebDAV)
                    {
                        ccs.AddCondition(new BackupCondition(
                            BackupConditionSeverity.Information,
                            BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                            lsWebDAVBackupDestination,
                            string.Empty));
                    }
                    BackupReports.CloudReport = ccs;
                }
                return BackupReports.CloudReport.FromMaybe(null);
            }
        }

        public override CryptoSafeGuardSection CryptoSafeGuardSection
        {
            get
            {
                // Same lazy create-and-store pattern as the license section.
                if (!BackupReports.CryptoSafeGuardSection.HasValue)
                    BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection();
                return BackupReports.CryptoSafeGuardSection.FromMaybe(null);
            }
        }


        public override ForensicSection ForensicSection
        {
            get
            {
                // Same lazy create-and-store pattern as the license section.
                if (!BackupReports.ForensicSection.HasValue)
                    BackupReports.ForensicSection = new ForensicSection();
                return BackupReports.ForensicSection.FromMaybe(null);
            }
        }
        #endregion
        #region ( Steps )
        /// <summary>
        /// Combines the current file selections with the VSS folders on query, reduces them through
        /// ToMinimumPaths, and returns their logical paths.
        /// </summary>
        protected override IEnumerable<string> PathsForRansomwareScan => ToMinimumPaths(CombineAllPaths(FileSelections.CurrentSelections, VssFoldersOnQuery)).Select(x => x.LogicalPath);
        protected override bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();
            switch (stepCommand)
            {
                case StepCommand.SetupActivity:
                    // SetupActivity only registers activities, in the order the backup runs them.
                    EarlyCheckVssServices();
                    if (IsJobDependent)
                    {
                        // Dependent jobs first check access to the parent job's local backup.
                        AddBackupActivity(root.AddActivityAtomic(AccessLocalBackup,
                            CloudCityEngineSteps.SourceBackupCheck));
                    }

                    AddBackupActivity(
                        root.AddActivityAtomic(PrepareDestKey,
                            CloudCityEngineSteps.PrepareDestination));
                    // Snapshot-related activities exist only when VSS is used; the new-volume
                    // check and Exchange consistency check depend on their own flags.
                    if (UseVss)
                    {
                        AddBackupActivity(root.AddActivityAtomic("VSSSNAPSHOT", CloudCityEngineSteps.VSS));
                        if (IsCheckNewRequiredVolumesEnabled)
                            AddBackupActivity(root.AddActivityAtomic(
                                "CheckNewGetCriticalRoutine", lsCheckNewGetCriticalRoutine));
                        if (HasExchangeOnQuery)
                            AddBackupActivity(root.AddActivityAtomic("ExchangeConsistency",
                                CloudCityEngineSteps.ExchangeConsistencyCheck));
                        AddHyperVActivities(root);
                    }


                    var volumes = GetSelectedVolumes();
                    if (!IsJobDependent && IsVSSAndBMRSelected) AddVMDVolumesActivities(AllSupportedVolumesFromList(volumes), root);
                    // Every job uploads its metadata files; dependent jobs and VSS plus BMR jobs
                    // upload their image data under the same activity first.
                    AddBackupActivity(
                        root.AddActivityAtomic(BackupMetadataKey,
                            CloudCityEngineSteps.BackupMetadataFiles));
                    // Adds one activity per selected visible volume, with progress counted in
                    // files.
                    AddVisibleVolumesActivities(volumes, root, BACKUP_KEY_PREFIX_CLOUD, ProgressType.Files);
                    AddBackupActivity(
                        root.AddActivityAtomic(GenerateCatalogueKey,
                            CloudCityEngineSteps.GenerateCatalogue));
                    AddBackupActivity(
                        root.AddActivityAtomic(BackupCatalogueKey,
                            CloudCityEngineSteps.BackupFileCatalogue));
                    AddBackupActivity(
                        root.AddActivityAtomic(FinalizeKey, CloudCityEngineSteps.FinalizeBackup));
                    AddBackupActivity(
                        root.AddActivityAtomic(PerformCleanupKey,
                            CloudCityEngineSteps.PerformCleanup));

                    LogMethodEnd();
                    return true;
                // Skipping marks the backup activities skipped and still ends access to the parent
                // job backup.
                case StepCommand.SkipStep:
                    SkipBackupActivities();
                    EndAccessParentJobBackup();
                    LogMethodEnd();
                    return true;
            }

            // Any command other than SetupActivity and SkipStep runs the backup.
            try
            {
                _watchdog.Heartbeat(nameof(StepPerformBackupImpl));
                RunBackup();
                var logTitle = "Generate HyperVSection (" + nameof(CloudCityEngine) + ")";
                // The Hyper-V section is built only when every step yields a value: VSS
                // application section, catalogue path, summary and Hyper-V components. The first
                // missing one logs a debug message and leaves the section empty.
                BackupReports.HyperVSection =
                    from vssApplicationSection in BackupReports.VssApplications
                        .OrElse(() => LogDebug(logTitle, "No VssApplicationsSection"))
                    from cataloguePath in CataloguePath
                        .OrElse(() => LogDebug(logTitle, "No CataloguePath"))
                    from summary in BackupSummary.FromFileCatalogue(cataloguePath)
                        .OrElse(() => LogDebug(logTitle, "No backup summary"))
                    from hyperVSection in vssApplicationSection.GenerateHyperVReportSection(summary)
                        .OrElse(() => LogDebug(logTitle, "No HyperV components"))
                    select hyperVSection;
            }
            finally
            {
                // Runs even when the backup throws, so parent backup access is released and the
                // watchdog is stopped.
                EndAccessParentJobBackup();
                _watchdog.Stop();
            }
            LogMethodEnd();
            return true;
        }
        #endregion
    }
}
