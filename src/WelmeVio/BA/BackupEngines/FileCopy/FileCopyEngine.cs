/*
 * Runs a file-replication backup job. SetupEngine builds an Instructions object from the job's
 * selections, destination and settings, and queues step delegates in run order. CreateActivityTree
 * first lets every queued step register its progress activities, then ExecuteWorkflow runs the
 * steps. The main step configures a TreeReplicator with options, event handlers and one copy task
 * per source volume or selected folder. It then turns the replicator's outcome, exceptions and
 * error states into conditions in a single FileCopySection. Reports keeps every optional report
 * section and joins them in a fixed order, while per-file callbacks feed hashes to the integrity
 * database worker, queued or inline as registry values decide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.BackupEngines.WinImage.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.SupportedApplications.Exchange;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Config;
using WelmeVio.Diagnostics;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Replicator.BackupStreams;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Restore.HyperV;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.SupportedApplications.Exchange;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Zip;
using Ninject;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.RecoverAssist;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.BA.BackupEngines.BackupVerification;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WinImage;
using WelmeVio.BA.IntegrityData;
using EventLog = WelmeVio.Logging.EventLog;
using Activity = WelmeVio.Activities.Activity;
using VssApplicationSupport = WelmeVio.Replicator.VssFactory.VssApplicationSupport;
using MountToolLib.Providers.VSS;

namespace WelmeVio.BA.BackupEngines.FileCopy
{
    /// <summary>
    /// Fields marked [Setting] carry the job's saved options. Most fields marked [NonSetting] hold
    /// per-run state that SetupEngine, CreateActivityTree and the steps rebuild for each execution.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.EngineCatalogueOnly)]
    public class FileCopyEngine : BackupEngineWithCancellation
    {
        /// <summary>
        /// Display strings returned by the UI_Get methods; the static constructor loads their
        /// localized values before first use.
        /// </summary>
        [LocalizedSetting]
        static string lsName = "File Replication";
        [LocalizedSetting]
        static string lsShortDescription = "File Protection";
        [LocalizedSetting]
        static string lsEngineOptionsCaption = "Replication";

        #region Members From Interface

        /// <summary>
        /// Built from the job key and sequence number in SetupEngine. It keys the progress status
        /// objects, is given to instructions and catalogue builder, and is used to acknowledge
        /// cancellation to the daemon.
        /// </summary>
        [NonSetting]
        private string executionKey;

        /// <summary>
        /// Created on first access through BackupReports, so every step of one engine instance adds
        /// its sections to the same Reports object.
        /// </summary>
        [NonSetting]
        private Lazy<Reports> reports = new Lazy<Reports>(() => new Reports());

        /// <summary>
        /// Null until SetupEngine runs. Almost every step, property and helper reads it, so
        /// SetupEngine must be called before CreateActivityTree or ExecuteWorkflow.
        /// </summary>
        [NonSetting]
        protected Instructions instructions;

        #endregion Members From Interface

        /// <summary>
        /// Activities for VSS, Exchange consistency and each source volume, created in the setup
        /// pass of StepPerformBackupImpl. DoTheBackup marks any that no replicator task ended as
        /// skipped.
        /// </summary>
        [NonSetting]
        private List<Activity> backupActivities;

        /// <summary>
        /// Step delegates in run order, filled by SetupEngine. CreateActivityTree iterates it and
        /// ExecuteWorkflow works on a copy, so the queue stays intact for both.
        /// </summary>
        [NonSetting]
        private Queue<GenericStep> mySteps;

        /// <summary>
        /// Root activity collection given to CreateActivityTree; DoTheBackupSub and the steps look
        /// up their activities in it by key.
        /// </summary>
        [NonSetting]
        private ActivityCollection myActivities;

        /// <summary>
        /// Write-only through InPlace; DoTheBackupSub hands it to the replicator as
        /// Options.InPlace.
        /// </summary>
        [NonSetting]
        private bool inPlace;

        // Settings for FileCopy
        [Setting] private CopyNTFSAttributesEnum copyNTFSAttrsEnum = CopyNTFSAttributesEnum.VssOnly;

        /// <summary>
        /// Saved as the UseFullPath option and set true by the default constructor.
        /// SetupSelectionInstructions also forces the per-run copy true whenever the VSS selections
        /// include files.
        /// </summary>
        [Setting] private bool UseFullPaths;
        /// <summary>
        /// Older boolean form of the NTFS attribute option. ConvertOldSettingsToNew maps it onto
        /// copyNTFSAttrsEnum when settings older than version 2 are loaded.
        /// </summary>
        [Setting] private bool copyNTFSAttrs;
        [Setting] private bool preserveHiddenAttribute;
        [Setting] private bool preserveSystemAttribute;
        /// <summary>
        /// Handed to the replicator as Options.MaxErrors; going past it surfaces as
        /// TooManyErrorsException in DoTheBackupSub.
        /// </summary>
        [Setting] private int maxErrors = 100;

        /// <summary>
        /// When false, the replicator's DeleteFiles option is set and DoTheBackupSub also cleans up
        /// CSV material under the destination.
        /// </summary>
        [Setting] private bool keepDeletedFiles;
        /// <summary>
        /// Passed unchanged to the replicator options, as is reparsePointAction below.
        /// </summary>
        [Setting] private int maxLinkCount;
        [Setting] private Options.ReparsePointActionEnum reparsePointAction;
        
        // Settings for Tasks
        [Setting] TimeSpan mediaUsageTimeout = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Together with the destination's SupportsMediaUsage this decides whether
        /// StepCompileMediaUsage is queued. mediaUsageTimeout above is that step's default budget,
        /// which the MediaUsageTimeoutMinutes registry value can replace.
        /// </summary>
        [Setting] bool enableMediaUsageReport = true;

        [ObsoleteSetting] IEmbeddedEngine exmergeEngine;

        /// <summary>
        /// Gates StepCreateQuickRestorePoints, which SetupEngine queues only when CSV volumes are
        /// present and the Windows version is WindowsTen or Windows2012.
        /// </summary>
        [Setting] bool createDifferencingVHDForQuickHyperVRestore = true;
        /// <summary>
        /// Exposed as CatalogueHyperVGuests; when true SetupEngine queues StepRestoreTest and the
        /// value is passed on to the verification step.
        /// </summary>
        [Setting] bool catalogueHyperVGuets = false;
        /// <summary>
        /// Job default for ignoring invalid space-dot path warnings; SetupEngine can force it on
        /// from the FPSkippingInvalidSpaceDotSyntax registry value.
        /// </summary>
        [Setting] bool ignoreInvalidSpaceDotSyntaxWarnings = false;

		/// <summary>
		/// Job default for hashing source files during the copy; the FPIncludeBackupIntegrityData
		/// config value overrides it at run time, and upgrades from below version 3 reset it to
		/// false.
		/// </summary>
		[Setting] bool includeBackupIntegrityData = false;

        public FileCopyEngine()
        {
            // Shared initialization, which creates the performance counter, runs before the
            // default full-path mode is applied.
            Initialize(false);
            this.UseFullPaths = true;
        }

        static FileCopyEngine()
        {
            // Loads the localized values of the ls* fields once for the type, before any instance
            // returns them.
            LocalizedSettings.Load(typeof(FileCopyEngine));
        }

        /// <summary>
        /// Times each DoTheBackupSub call and is logged at debug level afterwards; it is not
        /// serialized, so Initialize creates it.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private PerformanceTimeCounter _backupPerformanceCounter;

        protected override void Initialize(bool deserializing)
        {
            // The base initialization runs first, then a new counter named after the timed method
            // replaces any old one.
            base.Initialize(deserializing);
            _backupPerformanceCounter = new PerformanceTimeCounter("DoTheBackupSub");
        }

        #region Integrity Check

        /// <summary>
        /// Chooses whether integrity database updates are queued to the background worker or made
        /// inline. DoTheBackupSub re-reads it from the FPAsyncUpdateFileIntegrityInfo registry
        /// value on each run, keeping the current value as default.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private bool _asyncUpdateFileIntegrityInfo = true;

        /// <summary>
        /// Re-read from the FPUpdateFileIntegrityInfo registry value on each run;
        /// UpdateFileIntegrityInfo passes its negation as the worker's first argument.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private bool _updateFileIntegrityInfo = true;

        #endregion

        /// <summary>
        /// Serialization constructor; only the base constructor runs here.
        /// </summary>
        public FileCopyEngine(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #region Properties From Interface

        public override String JobName
        {
            // Valid only after SetupEngine has created instructions.
            get { return instructions.JobName; }
        }

        public bool InPlace
        {
            // The value takes effect at the next DoTheBackupSub, which copies it into the
            // replicator options.
            set { inPlace = value; }
        }

        public bool UseFullPath
        {
            get { return UseFullPaths; }
            set { UseFullPaths = value; }
        }

        /// <summary>
        /// SetupEngine copies this value into instructions, so a change during a run does not
        /// affect that run, and StepDestinationCheck may still lower the run's copy to Never.
        /// </summary>
        public CopyNTFSAttributesEnum CopyNTFSAttrs
        {
            get
            {
                return copyNTFSAttrsEnum;
            }
            set
            {
                copyNTFSAttrsEnum = value;
            }
        }

        public bool PreserveHiddenAttribute
        {
            get { return preserveHiddenAttribute; }
            set { preserveHiddenAttribute = value; }
        }

        public bool PreserveSystemAttribute
        {
            get { return preserveSystemAttribute; }
            set { preserveSystemAttribute = value; }
        }

        public int MaxErrors
        {
            get { return maxErrors; }
            set { maxErrors = value; }
        }

        public bool KeepDeletedFiles
        {
            get { return keepDeletedFiles; }
            set { keepDeletedFiles = value; }
        }

        public TimeSpan MediaUsageTimeout
        {
            get { return mediaUsageTimeout; }
            set { mediaUsageTimeout = value; }
        }

        public bool EnableMediaUsageReport
        {
            get
            {
                return enableMediaUsageReport;
            }
            set
            {
                enableMediaUsageReport = value;
            }
        }

        public int MaxLinkCount
        {
            get { return maxLinkCount; }
            set { maxLinkCount = value; }
        }

        public Options.ReparsePointActionEnum ReparsePointAction
        {
            get { return reparsePointAction; }
            set { reparsePointAction = value; }
        }

        public bool CreateDifferencingVHDForQuickHyperVRestore
        {
            get { return createDifferencingVHDForQuickHyperVRestore; }
            set { createDifferencingVHDForQuickHyperVRestore = value; }
        }

        public bool CatalogueHyperVGuests
        {
            get { return catalogueHyperVGuets; }
            set { catalogueHyperVGuets = value; }
        }

        public bool IgnoreInvalidSpaceDotSyntaxWarnings
        {
            get { return ignoreInvalidSpaceDotSyntaxWarnings; }
            set { ignoreInvalidSpaceDotSyntaxWarnings = value; }
        }

        /// <summary>
        /// Stored in the registry under a name ending in JobKey, so each job has its own flag.
        /// DoTheBackupSub reads it and clears it straight away, so the integrity database rebuild
        /// applies to a single run.
        /// </summary>
        public bool ReCreateFileIntegrityDatabaseOneTime
        {
            get { return ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, string.Format("FPReCreateFileIntegrityDatabaseOneTime{0}", JobKey), false); }
            set { BackupEngine.SetOneTimeFlag(string.Format("FPReCreateFileIntegrityDatabaseOneTime{0}", JobKey), value); }
        }

        public bool IncludeBackupIntegrityData
        {
            get { return includeBackupIntegrityData; }
            set { includeBackupIntegrityData = value; }
        }

		#endregion Properties From Interface

		#region SteppedBackup Methods

		Reports BackupReports
        {
            get
            {
                return reports.Value;
            }
        }

        /// <summary>
        /// Before SetupEngine there are no instructions and the base path is returned; afterwards
        /// it is the job's .bac catalogue file built by Instructions.CataloguePath.
        /// </summary>
        public override Maybe<Path> CataloguePath
        {
            get
            {
                if (instructions == null)
                {
                    return base.CataloguePath;
                }
                return instructions.CataloguePath;
            }
        }

        /// <summary>
        /// Settings saved with a lower version are brought up to this one by HandleSettingsUpgrade.
        /// </summary>
        public override int CurrentSettingsVersion => 3;

        protected override bool HandleSettingsUpgrade()
        {
            bool settingsUpdated = base.HandleSettingsUpgrade();
            // Upgrades run in turn, so settings at version 1 get both the NTFS attribute
            // conversion and the integrity data reset.
            if (settingsVersion < 2)
            {
                this.ConvertOldSettingsToNew();
            }
            // This step sets the returned flag to true; the version 2 conversion above leaves it
            // as the base method returned it.
            if (settingsVersion < 3)
            {
                this.IncludeBackupIntegrityData = false;
                settingsUpdated = true;
            }

            return settingsUpdated;
        }

        void ConvertOldSettingsToNew()
        {
            try
            {
                // true maps to Always and false to Never; a failure is written to the alternate
                // log and the enum keeps its value.
                this.copyNTFSAttrsEnum = this.copyNTFSAttrs ? CopyNTFSAttributesEnum.Always : CopyNTFSAttributesEnum.Never;
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("FileCopyEngine", "Unable to convert old settings.\n" + ex.Message);
            }
        }

        /// <summary>
        /// Only BitLocker destinations get the encryption post-step control.
        /// </summary>
        private bool DisplayBitlockerEncryption(BackupJob job)
        {
            return job.Destination is BitLocker.BitLockerDestination;
        }

        public override bool PostStepActive(BackupJob job)
        {
            return DisplayBitlockerEncryption(job);
        }

        public override ArrayList UI_PostStepControl(BackupJob job)
        {
            ArrayList arrRet = new ArrayList();
            // The list stays empty for any destination that is not BitLocker.
            if (DisplayBitlockerEncryption(job))
            {
                arrRet.Add(new WinImageEnginePostStepControlBitlockerEncryption(job));
            }
            return arrRet;
        }

        /// <summary>
        /// Offers the portable pool and portable drive, local directory and NAS destinations, plus
        /// iSCSI only when its service is installed.
        /// </summary>
        public override BackupDestination[] GetDestinations()
        {
            List<BackupDestination> dests = new List<BackupDestination>();
            dests.Add(new BackupDestinations.Portable.HardDrivePoolForDirectory(EngineCapabilities, this));
            dests.Add(new BackupDestinations.Portable.QuikStorDriveForDirectory(EngineCapabilities, this));
            
            dests.Add(new BackupDestinations.Fixed.LocalDirectoryForDirectory(EngineCapabilities, this));
            dests.Add(new BackupDestinations.Fixed.NASForDirectory(EngineCapabilities, this));
            if (BackupDestinations.Fixed.ISCSI.IsServiceInstalled())
            {
                dests.Add(new BackupDestinations.Fixed.ISCSIForDirectory(EngineCapabilities, this));
            }

            return dests.ToArray();
        }

        public override BackupReportSection[] BackupReportSections
        {
            get
            {
                // Built anew on each read from whichever sections Reports currently holds.
                return BackupReports.BackupReportSections.ToArray();
            }
        }

        public override IEmbeddedEngine[] EmbeddedEngines
        {
            get
            {
                // Returns an empty array, so the embedded-engine loops in SetupEngine,
                // SetupSelectionInstructions and StepCleanupEmbedded do nothing for this class
                // itself.
                return new IEmbeddedEngine[] { };
            }
        }

        public override BackupJobDependency[] GetDependencies(BackupJob job)
        {
            ArrayList dependencies = new ArrayList(base.GetDependencies(job));

            try
            {
                // A failing CSV check is only logged as a warning, so the base dependencies are
                // still returned.
                if (ClusterSharedVolume.MachineHasCSVComprehensiveCheck)
                {
                    dependencies.Add(CSVDependency.GetInstance());
                }
            }
            catch (Exception e) { EventLog.LogError(ErrorLevel.Warning, "CSV", "", "Error checking CSv support", e); }


            return (BackupJobDependency[])dependencies.ToArray(typeof(BackupJobDependency));
        }

        public override void CreateActivityTree(ActivityCollection root, String key, String description)
        {
            LogMethodStart(root,key,description);
            //Throw an exception if the instructions have not been prepared.
            if (instructions.FileSelections == null)
            {
                Exception ex = new ApplicationException("FileCopyEngine: CreateActivityTree was called without the engine having been setup. Call SetupEngine first.");
                LogUnhandledException("CAT", ex);

                throw ex;
            }

            // Storing the root lets DoTheBackupSub and the step methods find their activities
            // later. Each step is then invoked with SetupActivity, which only registers activities
            // and performs no work.
            myActivities = root;
            myActivities.Detail = new FileCopyEngineStatus(executionKey);

            //create the steps
            foreach (GenericStep stp in mySteps)
                stp.Invoke(myActivities, StepCommand.SetupActivity);
            LogMethodEnd();
        }
        #region Low Level Work
        /// <summary>
        /// Does the main work of copying all the files.
        /// </summary>
        private bool DoTheBackup(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
            // For a path-based destination with no target path the copy is not attempted; a
            // critical BACKUP_LOCATION_UNAVAILABLE condition goes into the file copy section and
            // an error is logged.
            if (instructions.Destination is IBackupDestinationWithDestinationPath && instructions.targetPath.IsEmpty)
            {
                BackupReportSection report = CreateBackupReportSection();
                BackupConditionEnum sourceProblem = (instructions.Destination is BackupDestinations.Fixed.ISCSI) ? BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE : BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, sourceProblem));
                LogError(ErrorLevel.Error, "", "targetPath is empty in DoTheBackup - aborting backup");
            }
            else
            {
                // The counter is stopped and logged even when DoTheBackupSub throws.
                _backupPerformanceCounter.Start();
                try
                {
                    DoTheBackupSub(root);
                }
                finally
                {
                    _backupPerformanceCounter.Stop();
                    EventLog.LogDebug((object)this, _backupPerformanceCounter.ToString());
                }
            }

            // Activities that no task ended, such as a volume whose folder list is empty in folder
            // mode, are marked skipped instead of staying unfinished.
            foreach (Activity activity in backupActivities)
                SkipActivity(activity);

            // The step succeeds only when a file copy section exists and its status is Success,
            // MinorWarnings or MajorWarnings; no section counts as failure.
            bool result = BackupReports.FileCopySection.Match(false, (section) => section.Status == BackupReportStatus.Success || section.Status == BackupReportStatus.MinorWarnings || section.Status == BackupReportStatus.MajorWarnings);

            LogMethodEnd(result);
            return result;
        }

        private void DoTheBackupSub(ActivityCollection root)
        {
            // Clears the cached source paths so selections, VSS volumes and the CSV collection are
            // rebuilt for this run before anything reads them.
            instructions.RecalculateSourcePaths();
            // With no source at all a critical NO_VALID_SELECTIONS_TO_BACKUP condition is added
            // and nothing is copied.
            if (instructions.SourcePaths.Count == 0)
            {
                BackupReportSection genericReport = CreateBackupReportSection();
                genericReport.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.NO_VALID_SELECTIONS_TO_BACKUP, string.Empty, LogCategory.Category));

                return;
            }

            Options options = new Options();
            // The one-time flag is cleared as soon as it has been read, before replication starts,
            // so the rebuild request is used up even if the copy then fails.
            if(ReCreateFileIntegrityDatabaseOneTime)
            {
                options.ReCreateIntegrityDatabase = true;
                ReCreateFileIntegrityDatabaseOneTime = false;
            }
            options.Selections = instructions.FileSelections;
            // System exclusions have their environment variables expanded and are then added after
            // the job's own exclusions.
            FileExclusionSelections generalExclusions = EngineCapabilities.SystemFileExclusions;
            generalExclusions.ExpandEnvironmentVariables();

            options.AddFileExclusions(instructions.FileExclusionSelections.Exclusions);
            options.AddFileExclusions(generalExclusions.Exclusions);
			// A file with this special name is excluded wherever it appears.
			options.AddSpecialFileNameExclusion("~$bkint.db");
            options.DeleteFiles = !KeepDeletedFiles;
            options.UseVSS = instructions.useVss;
            if (options.UseVSS)
            {
                // With VSS every snapshot uses the job's VSS backup type, and VSS selections are
                // passed only when some are active.
                foreach (var snapshotOptions in options.SnapshotOptions)
                    snapshotOptions.BackupType = instructions.OpenFileSettings.VssBackupType;

                if (instructions.VssSelections != null && instructions.VssSelections.HasActiveSelections)
                    options.VssSelections = Maybe<IVssSelections>.Just(instructions.VssSelections);
            }
            // NTFS attribute, hidden and system flags come from instructions, as possibly lowered
            // by StepDestinationCheck for a destination lacking them.
            options.UseBackupWrite = instructions.copyNTFSAttrsForThisBackup;
            options.UseHidden = instructions.preserveHiddenAttribute;
            options.UseSystem = instructions.preserveSystemAttribute;
            options.Verbose = true;
            options.MaxErrors = this.MaxErrors;
            options.MaxLinkCount = this.MaxLinkCount;
            options.ReparsePointAction = this.ReparsePointAction;
            options.InPlace = this.inPlace;
            // Full destination paths are left out of error messages for iSCSI destinations only.
            options.ShowFullDestPathInErrorMessage = !(instructions.Destination is BackupDestinations.Fixed.ISCSI);
            // DestinationRequiresTimeoutProtection is set for NAS and iSCSI destinations and
            // cleared for all others.
            options.DestinationRequiresTimeoutProtection = instructions.Destination is BackupDestinations.Fixed.NAS
                || instructions.Destination is BackupDestinations.Fixed.ISCSI;
            // Source hashing is on when the FPIncludeBackupIntegrityData config value is true,
            // which defaults to the IncludeBackupIntegrityData setting.
            options.CalculateSourceFileHash = ConfigHelper.GetPropertyAsBool(String.Empty, "FPIncludeBackupIntegrityData", IncludeBackupIntegrityData);
            // Set when TooManyErrorsException is reported, so the finally block adds no
            // source-read or destination-device condition on top of it.
            bool maxErrorsExceeded = false;

            TreeReplicator replicator = new TreeReplicator(options);

            // The replicator works on the CSV collection that RecalculateSourcePaths and
            // SourcePaths just rebuilt; a non-empty one is logged.
            replicator.ClusterSharedVolumeCollection = instructions.CSVCollection;

            if (!instructions.CSVCollection.IsEmpty) LogEvent(EventLevel.Info, instructions.CSVCollection.ToString());

            // Created or reused; every condition and status change of this copy goes into this one
            // section.
            FileCopySection report = (FileCopySection)CreateBackupReportSection();

            ExchangeConsistencyChecker exchangeChecker = new ExchangeConsistencyChecker();

            // Computed before the handlers are attached, because both the VSS end handler and the
            // non-VSS branch touch this root.
            Path destinationRoot = instructions.GetDestinationRoot();

            if (instructions.useVss)
            {
                // The VSS activity was created under VSSKey in the setup pass of
                // StepPerformBackupImpl; the two keys must match or this lookup fails.
                Activity vssActivity = myActivities[VSSKey()];
                replicator.VssStart += vssActivity.Start;
                replicator.VssEnd += outcome =>
                {
                    vssActivity.End(taskOutcome2ActivityStatus(outcome));
                    // The destination is mounted and touched only once the snapshot succeeded;
                    // without VSS this happens just before Replicate instead.
                    if (outcome == TreeReplicator.TaskOutcome.Succeeded)
                    {
                        instructions.Destination.Actions.Mount(BackupReports.DestinationCheck.As<BackupReportSection>());
                        replicator.TouchDestination(destinationRoot);
                    }
                };

                replicator.WriterFailure += AddVssWriterFailure;

                if (instructions.HasExchange)
                {
                    // Exchange snapshots are checked through VerifySnapshots, and the checker's
                    // start and end drive the Exchange activity, ending it in error on failure.
                    Activity exchAct = myActivities[ExchangeConsistencyKey()];
                    exchangeChecker.OnStart += exchAct.Start;
                    exchangeChecker.OnEnd += (success) => { exchAct.End(success ? ActivityStatus.Success : ActivityStatus.Error); };

                    replicator.VerifySnapshots += exchangeChecker.CheckConsistency;
                }

                // A null VssSelections counts as no system state in the recovery section.
                bool systemStateExists = (instructions.VssSelections != null ? instructions.VssSelections.SystemStateSelected : false);
                BackupReports.Recovery = new RecoverySection(false, false, WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.FileCopy, RecoverySection.HardwareType.Unknown, systemStateExists, false, false, false);

                // VSS application reporting is attached only when active VSS selections include
                // files.
                if (instructions.VssSelections.HasActiveSelections && instructions.VssSelections.IncludeFiles)
                {
                    var vssReport = new VssApplicationsSection(instructions.VssSelections.SystemStateSelected);
                    replicator.VssBackupReporter = vssReport;
                    BackupReports.VssApplicationsSection = vssReport;
                }
            }

            // A fresh status object per run: it is the replicator's canceller and the root's
            // detail, and the file, volume and media usage handlers all update it.
            _cancellableStatus = new FileCopyEngineStatus(executionKey);
            replicator.RegisterCanceller(_cancellableStatus);
            root.Detail = _cancellableStatus;
            
            // Report success for now
            if (report.Status < BackupReportStatus.Success)
                report.Status = BackupReportStatus.Success;

            // Each copied or skipped file is logged, its integrity info sent on, and the progress
            // counters updated.
            replicator.FileCopied += (sender, args) =>
                {
                    FileCopied(sender, args);
                    _cancellableStatus.UpdateFileCopied(sender, args);
                };
            replicator.FileNotCopied += (sender, args) =>
                {
                    FileNotCopied(sender, args);
                    _cancellableStatus.UpdateFileNotCopied(sender, args);
                };

            replicator.ReplicateCompleted += (sender, args) =>
            {
                // The finally block below calls Stop as well, whichever way the run ends.
                BackupIntegrityDbUpdateWorker.Stop();
            };

            replicator.BytesCopiedCurrentFile += this._cancellableStatus.UpdateBytesCopiedCurrentFile;
            replicator.ErrorEntry += report.AddErrorEntry;
            replicator.StreamError += report.AddStreamError;

            // The local cache may free space on request; without a cache the request returns
            // false.
            replicator.DiskSpaceRequester = instructions.RequestMoreDiskSpace;
            replicator.TranslatePathError += report.AddTranslatePathError;

            // Registry values can override both integrity flags for this run, and each resulting
            // value is logged at debug level.
            _asyncUpdateFileIntegrityInfo = ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, "FPAsyncUpdateFileIntegrityInfo", _asyncUpdateFileIntegrityInfo);
            EventLog.LogDebug((object)this, string.Format("FPAsyncUpdateFileIntegrityInfo: {0}", _asyncUpdateFileIntegrityInfo));
            _updateFileIntegrityInfo = ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, "FPUpdateFileIntegrityInfo", _updateFileIntegrityInfo);
            EventLog.LogDebug((object)this, string.Format("FPUpdateFileIntegrityInfo: {0}", _updateFileIntegrityInfo));

            // Retry state is shared by every authentication request of this run and reset whenever
            // a different path is denied.
            int retries = 0;
            Path retryPath = Path.Empty;
            const short maxRetries = 10;

            if (instructions.Destination is IBackupDestinationWithDestinationPath)
            {
                // Re-authentication is wired only for path-based destinations whose actions
                // support it.
                if (instructions.Destination.Actions.SupportsReAuthentication)
                {
                    replicator.AuthenticateRequest += args =>
                    {
                        Path dest = Path.FromString(((IBackupDestinationWithDestinationPath)instructions.Destination).DestinationPath);
                        if (!args.AccessDeniedPath.IsSubPathOrEqual(dest)) //This is probably an authentication failure on source. Possibly due to nfs authentication while browsing.
                        {
                            // Denials outside the destination path return without setting any
                            // authentication result.
                            EventLog.LogDebug(this, $"Error on source. Dest: {dest}. Path: {args.AccessDeniedPath}");
                            return;
                        }

                        if (retryPath != args.AccessDeniedPath)
                        {
                            retryPath = args.AccessDeniedPath;
                            retries = 0;
                        }

                        // Ten attempts per path: calls with retries 0 to 9 go on to
                        // re-authenticate. On the eleventh, retries is 10 before the increment and
                        // 11 after, equal to maxRetries + 1, so the failure carries the message;
                        // later calls for the same path fail with a null message.
                        if (retries++ >= maxRetries)
                        {
                            EventLog.LogDebug(this, $"Too many retries. Path: {args.AccessDeniedPath}. Error: {args.ErrorCode}");
                            args.SetAuthenticationResult(false, retries == maxRetries + 1 ? "Too many authentication retries" : null);
                            return;
                        }

                        string message;
                        // The destination re-authenticates and its result and message are handed
                        // back to the replicator.
                        bool result = instructions.Destination.Actions.ReAuthenticate(out message);

                        args.SetAuthenticationResult(result, message);

                        EventLog.LogDebug(this, $"Retry: {retries}. Result: {result}. Path: {args.AccessDeniedPath}. Error: {args.ErrorCode}. Message: {message}");
                    };
                }
            }

            // Called for each file: updates progress and, once cancellation is seen, acknowledges
            // it to the daemon and adds a USER_CANCELLED_BACKUP major warning.
            TreeReplicator.FileHandler handleFile = (path) =>
            {
                _cancellableStatus.Progress(myActivities, executionKey, path.LogicalPath);
                if (_cancellableStatus.Cancelled)
                {
                    LogDebug("File Replication Engine cancelled");
                    FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(executionKey);
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.USER_CANCELLED_BACKUP, string.Empty, LogCategory.Category));
                }
            };

            // Size changes are fed to the cache only when its startup check asked for process
            // checks.
            if (instructions.CacheRequiresProcessCheck)
                replicator.BackupSizeChange = instructions.CheckCache;

            // Reads the destination root and the hard-link root, so it must run after the
            // destination check; this call may also be the one that evaluates the lazy link root.
            instructions.SetupDiskUsageAccumulator();
            replicator.UsageAccumulator = instructions.diskUsageAccumulator;

            // Volume roots already tested for deduplication, so each root is checked once however
            // many source volumes share it.
            List<Path> checkedPaths = new List<Path>();

            foreach (KeyValuePair<Path, List<Path>> kvp in instructions.SourcePaths)
            {
                // Status of this volume's tasks, captured only by the handlers created in this
                // iteration.
                ActivityStatus activityStatus = ActivityStatus.Success;
                Path volume = kvp.Key;
                Activity activity = myActivities[BackupKey(volume.LogicalPath)];

                TreeReplicator.TaskStartHandler start = () =>
                {
                    _cancellableStatus.StartVolume(activity, volume.LogicalPath);
                    myActivities.Detail = _cancellableStatus;
                };
                // Both the volume status and the report status only ever rise, so the final value
                // is the largest any task produced.
                TreeReplicator.TaskEndHandler taskEnd = outcome =>
                {
                    ActivityStatus status = taskOutcome2ActivityStatus(outcome);
                    if (status > activityStatus)
                        activityStatus = status;

                    BackupReportStatus reportStatus = taskOutcome2BackupReportStatus(outcome);
                    if (reportStatus > report.Status)
                        report.Status = reportStatus;

                    _cancellableStatus.Finish(myActivities);
                };
                // Ends the volume activity with the accumulated status; only the last task
                // registered for the volume receives it.
                TreeReplicator.TaskEndHandler volumeEnd = outcome =>
                {
                    taskEnd(outcome);
                    activity.End(activityStatus);
                };

                if (instructions.useFullPath)
                {
                    Path destPath = instructions.GetDestinationPath(volume);
                    // Nothing when single-instance store is off or no earlier backup folder was
                    // found.
                    Maybe<Path> linkDestPath = instructions.GetLinkDestPath(volume);
                    replicator.Add(volume, destPath, linkDestPath, handleFile, start, volumeEnd);
                }
                else
                {
                    // Folder mode gives each selected folder its own task and volumeEnd only to
                    // the last. With folders A and B, subTasks goes 2 to 1 for A, which gets
                    // taskEnd, then 1 to 0 for B, which gets volumeEnd.
                    int subTasks = kvp.Value.Count;
                    foreach (Path sourcePath in kvp.Value)
                    {
                        Path destPath = instructions.GetDestinationPath(sourcePath);
                        Maybe<Path> linkDestPath = instructions.GetLinkDestPath(sourcePath);
                        if (--subTasks == 0)
                            replicator.Add(sourcePath, destPath, linkDestPath, handleFile, start, volumeEnd);
                        else
                            replicator.Add(sourcePath, destPath, linkDestPath, handleFile, start, taskEnd);
                    }
                }

                Path volumeRoot = volume.VolumeRoot;
                // Deduplicated volumes are noted in the report; exceptions from that check are
                // swallowed so they cannot fail the backup.
                if (!checkedPaths.Contains(volumeRoot))
                {
                    checkedPaths.Add(volumeRoot);
                    try
                    {
                        if (Volume.IsVolumeDeduplicated(volumeRoot.LogicalPath))
                        {
                            report.AddDedupBackupNonOptimisedVolume(volumeRoot.LogicalPath);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // When deleted files are not kept, CSV material under the destination is cleaned
                // up; a failure is logged as a warning and the copy still runs.
                if (!KeepDeletedFiles)
                {
                    instructions.CSVCollection.CleanUpDestination(instructions.GetDestinationPath);
                }
            }
            catch (Exception ex)
            {
                LogError(ErrorLevel.Warning, BackupConditionEnum.PARENT_BACKUP_CATALOGUE_ACCESS_FAILURE, ex);
            }

            try
            {

                // A VSS job on a machine with VSS disabled fails with a critical VSS_DISABLED
                // condition, its VSS activity ends in error and nothing is copied.
                if (instructions.useVss && !IsVssEnabled())
                {
                    BackupConditionEnum problem = BackupConditionEnum.VSS_DISABLED;
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, problem));
                    LogError(ErrorLevel.Error, problem);

                    root[VSSKey()].End(ActivityStatus.Error);
                }
                else
                {
                    // Catalogue builder instructions are built now, after the destination check
                    // and the source path rebuild have fixed the paths they read.
                    replicator.FileCatalogueBuilderInstructions = instructions.FileCatalogueBuilderInstructions();
                    if (!instructions.useVss)
                    {
                        instructions.Destination.Actions.Mount(BackupReports.DestinationCheck.As<BackupReportSection>());
                        replicator.TouchDestination(destinationRoot);
                    }
                    IHyperVGuestInfoCollector collector = GuestInfoCollectorFactory.NewGuestInfoCollector();
                    // Runs all queued tasks; the destination is touched once more afterwards.
                    replicator.Replicate(collector, true);
                    replicator.TouchDestination(destinationRoot);
                    // Records this run as last successful only for Success or MinorWarnings;
                    // calcLinkDestRoot in later runs looks this record up.
                    instructions.UpdateLastSuccessful(report.Status);
                    if (instructions.HasExchange)
                    {
                        BackupReports.ExchangeCheck = exchangeChecker.Report;
                    }

                    // A restore section is built from this run's catalogue file only after a good
                    // copy; a failure there is logged and not raised.
                    if (report.Status == BackupReportStatus.Success || report.Status == BackupReportStatus.MinorWarnings)
                    {
                        try
                        {
                            foreach (var summary in BackupSummary.FromFileCatalogue(instructions.CatalogueDirectory / (Path.Component)(instructions.CatalogueName + ".bac")))
                            {
                                BackupReports.Restore = new RestoreSection(summary);
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError(ErrorLevel.Error, "BackupReport", "BR01", "Failed to add Restore section to the report", ex);
                        }
                    }

                    if (replicator.InvalidPaths?.Count > 0)
                    {
                        // Invalid space-dot paths found during replication are added to the log
                        // section at Information severity.
                        AddInvalidSpaceDotSyntaxWarningToLogSection(report, replicator.InvalidPaths, replicator.InvalidPathsTruncated, BackupConditionSeverity.Information);
                    }
                }
            }
            catch (SnapshotException ex)
            {
                // Each known exception maps to one critical condition and an error log entry; the
                // catches below follow the same pattern.
                BackupConditionEnum condition = vssError2BackupConditionEnum(ex.ErrorCode);
                AddVssCondition(new BackupCondition(BackupConditionSeverity.Critical, condition, ex.Message, ex.Message), report);
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.TouchDestinationException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, ex.Message));
                LogError(ErrorLevel.Error, condition, ex);
            }

            catch (TreeReplicator.DiskFullException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_INSUFFICIENT_SPACE;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.DeviceNotExistException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.PrivilegeNotHeldException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , ex.Message, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.InvalidHandleException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.INVALID_HANDLE;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.BadNetpathException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BAD_NETPATH;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.NetnameDeletedException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.NETNAME_DELETED;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.NetworkAccessDeniedException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.NETWORK_ACCESS_DENIED;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (TreeReplicator.TooManyErrorsException ex)
            {
                // Too many errors is reported only when no snapshot volume was invalidated;
                // otherwise the snapshot-deleted warning in finally covers the failure.
                if (replicator.InvalidatedVolumes.Count == 0)
                {
                    BackupConditionEnum condition = BackupConditionEnum.TOO_MANY_ERRORS;
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                        , string.Empty, String.Empty));
                    LogError(ErrorLevel.Error, condition, ex);
                    maxErrorsExceeded = true;
                }
            }
            catch (TreeReplicator.CrcException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.BACKUP_CRC_ERROR;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , string.Empty, String.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (ConcurrentCSVBackupException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.CANNOT_RUN_CONCURRENT_CSV_BACKUP;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition
                    , ex.Message, string.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (PrepareCSVException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.CANNOT_PREPARE_CLUSTER_SHARED_VOLUME;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition, ex.Message, string.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            catch (ClusterException ex)
            {
                BackupConditionEnum condition = BackupConditionEnum.CANNOT_PROCESS_CLUSTER_SHARED_VOLUME;
                report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition, ex.Message, string.Empty));
                LogError(ErrorLevel.Error, condition, ex);
            }
            finally
            {
                // Runs on every exit path: stops the integrity worker, turns error states into
                // conditions, finalises the log and deactivates any local cache.
                BackupIntegrityDbUpdateWorker.Stop();
                bool innerQuit = false;
                bool outerQuit = false;
                // Invalidated snapshot volumes are listed, joined with commas, in one major
                // warning, and the source error check is then left out.
                if (replicator.InvalidatedVolumes.Count > 0)
                {
                    string vols = string.Join(", ", replicator.InvalidatedVolumes.Select(v => v.ToString()));
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.VSS_SNAPSHOT_DELETED_BY_VSS,
                        string.Format(lsVssSnapshotDeletedDuringBackup, vols), string.Empty));
                }
                else
                {
                    TreeReplicator.CopyErrorState.Value sourceCopyErrorState = replicator.SourceCopyErrorState.State;
                    if (!maxErrorsExceeded && sourceCopyErrorState == TreeReplicator.CopyErrorState.Value.ErrorRecovered)
                    {
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_SOURCE_READ_ERROR, string.Empty, string.Empty));
                    }
                    else if (sourceCopyErrorState == TreeReplicator.CopyErrorState.Value.ErrorFound)
                    {
                        innerQuit = true;
                    }
                }
                // The destination side is checked the same way whether or not snapshots were
                // invalidated.
                TreeReplicator.CopyErrorState.Value destinationCopyErrorState = replicator.DestinationCopyErrorState.State;
                if (!maxErrorsExceeded && destinationCopyErrorState == TreeReplicator.CopyErrorState.Value.ErrorRecovered)
                {
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_DESTINATION_DEVICE_ERROR, string.Empty, string.Empty));
                }
                else if (destinationCopyErrorState == TreeReplicator.CopyErrorState.Value.ErrorFound)
                {
                    outerQuit = true;
                }
                // Either unrecovered state adds an informational USER_CANCELLED_BACKUP condition.
                if (innerQuit | outerQuit)
                {
                    report.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.USER_CANCELLED_BACKUP, string.Empty, string.Empty));
                }

                // Each local cache is deactivated and its deletions are added to the
                // delete-old-backups section.
                report.FinaliseLog(_cancellableStatus);
                foreach (var cache in instructions.LocalBackupCache)
                {
                    cache.DeactivateCache();
                    BackupReports.AddBackupCacheReport(cache);
                }
            }

			// For Hyper-V jobs each VM missed by the CSV backup becomes a major warning in the VSS
			// application section, then the Hyper-V event log is scanned; any exception adds one
			// critical condition instead.
			if (instructions.HasHyperV)
			{
				try
				{
					foreach (string missedVms in instructions.CSVCollection.ListOfVmMissedBackupInHtml)
					{
						var problem = BackupConditionEnum.VM_MISSED_BACKUP;
						foreach (var vssApplicationSection in BackupReports.VssApplicationsSection)
						{
							vssApplicationSection.AddHyperVCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem, missedVms, "CSV Backup"));
						}
						LogError(ErrorLevel.Warning, problem.ToString(), missedVms);
					}

					//Then we scan the HyperV event log to check if there are errors
					foreach (var vssApplicationSection in BackupReports.VssApplicationsSection)
					{
						//we filter events on the time where we think that ransomware scan begin
						//but if we have no ransomware scan, we filter events from start of current backup
						DateTime dateTimeMin = myActivities[BackupEngine.RansomwareScanKey]?.EndDateTime ?? myActivities.StartDateTime;
						// Errors are searched from the ransomware scan's end when that activity
						// exists, else from the start of the activity tree.
						vssApplicationSection.CheckHyperVEventLogForErrors(dateTimeMin);
					}
				}
				catch (Exception e)
				{
					var problem = BackupConditionEnum.VM_MISSED_BACKUP;
					foreach (var vssApplicationSection in BackupReports.VssApplicationsSection)
					{
						vssApplicationSection.AddHyperVCondition(new BackupCondition(BackupConditionSeverity.Critical, problem, e.Message, "CSV Backup"));
					}
					LogError(ErrorLevel.Warning, problem, e);
				}
			}


            string logTitle = "Generate HyperVSection (FileCopyEngine)";
            // The Hyper-V section is built only when the VSS application section, catalogue path,
            // backup summary and Hyper-V components all exist; the first missing one is logged at
            // debug and ends the chain.
            BackupReports.VssApplicationsSection
                .OrElse(() => LogDebug(logTitle, "No VssApplicationsSection"))
                .SelectMany(vssApplicationSection => CataloguePath.OrElse(() => LogDebug(logTitle, "No CataloguePath")), (vssApplicationSection, cataloguePath) => new { vssApplicationSection, cataloguePath })
                .SelectMany(a => BackupSummary.FromFileCatalogue(a.cataloguePath).OrElse(() => LogDebug(logTitle, "No backup summary")), (a, summary) => new { a, summary })
                .SelectMany(a => a.a.vssApplicationSection.GenerateHyperVReportSection(a.summary, false).OrElse(() => LogDebug(logTitle, "No HyperV components")), (a, hyperVSection) => hyperVSection)
                .Do(hyperVSection => BackupReports.HyperVSection = hyperVSection);
        }

        protected override bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
			//add all VolumeActivities, to match with activities 
			//added by the TreeReplicator latter!!
			if (stepCommand == StepCommand.SetupActivity)
			{
				// Keys here must match those DoTheBackupSub looks up: VSSKey,
				// ExchangeConsistencyKey and BackupKey of each volume's logical path.
				backupActivities = new List<Activity>();

			    if (instructions.useVss)
			    {
			        backupActivities.Add(root.AddActivityAtomic(VSSKey(), FileCopyEngineSteps.VSS));
			        if (instructions.HasExchange)
			        {
			            backupActivities.Add(root.AddActivityAtomic(ExchangeConsistencyKey(), FileCopyEngineSteps.ExchangeConsistencyCheck));
			        }
			    }

				foreach (Path sourcePath in instructions.SourcePaths.Keys)
				{
					// Display names use the upper-cased path, while BackupKey lower-cases the key.
					backupActivities.Add(root.AddActivityAtomic(BackupKey(sourcePath.LogicalPath), String.Format(FileCopyEngineSteps.BackupVolume, sourcePath.LogicalPath.ToUpper())));
				}

				LogMethodEnd();
				return true;
			}

			if (stepCommand == StepCommand.SkipStep)
			{
				//skip
				foreach (Activity backupActivity in backupActivities)
				{
					// Skipping needs the list created in the setup pass.
					SkipActivity(backupActivity);
				}

				LogMethodEnd(true);
				return true;
			}


	        // Protector access is held for the whole copy. Filters added meanwhile are kept
	        // as protection.
	        using (GrantProtectorAccess(instructions.Destination, ProtectorFilterHandlingPolicy.KeepNew))
			{
				// The return happens inside the using block, so protector access is released when
				// DoTheBackup returns or throws.
				return DoTheBackup(root, stepCommand);
	        }
        }

        void SkipActivity(Activity act)
        {
            // Children are skipped before their parent, and activities that already ended keep
            // their status.
            if (act is ActivityCollection)
            {
                ActivityCollection ac = act as ActivityCollection;
                for (int i = 0; i < ac.NumSubActivities; i++)
                {
                    SkipActivity(ac[i]);
                }
            }

            if (!act.HasEnded)
                act.End(ActivityStatus.Skipped);
        }

        void FileCopied(object sender, FileEventArgs args)
        {
            LoggingHelper.LogVerbose(this, () => string.Format("DestinationPath: '{0}', Size: {1}", args.DestinationPath.NormalPath, args.Size));
            // Copied files pass the hash computed during the copy and no actual path.
            UpdateFileIntegrityInfo(args.DestinationPath, null, args.Hash);
        }
        void FileNotCopied(object sender, FileNotCopiedEventArgs args)
        {
            LoggingHelper.LogVerbose(this, () => string.Format("DestinationPath: '{0}', ActualPath: '{1}', ActualPathIsHardLink: '{2}', Size: {3}", args.DestinationPath.NormalPath, args.ActualPath
                                    ?.NormalPath ?? string.Empty, args.ActualPathIsHardLink, args.Size));

            // Outside an integrity database rebuild, only files whose actual path is a non-empty
            // hard link are recorded; other skipped files return here.
            if (!args.UsedOptions.ReCreateIntegrityDatabase)
            {
                if ((args.ActualPath == null) || (args.ActualPath.IsEmpty) || (!args.ActualPathIsHardLink))
                    return;		// No Hash
            }

            // With IncludeBackupIntegrityData the hash starts null and, during a rebuild, is
            // computed by BackupStream.CopyFile on the destination path with computeHash set;
            // outside a rebuild it stays null. Without the setting Hash.Empty is passed.
            Hash hash = includeBackupIntegrityData ? null : Hash.Empty;
            if (hash == null && args.UsedOptions.ReCreateIntegrityDatabase)
                hash = BackupStream.CopyFile(args.UsedOptions.UseBackupWrite, args.UsedOptions.DontCopyMainDataStream, args.DestinationPath.FullPath, string.Empty, null, args.UsedOptions.InPlace, args.FileInfo, computeHash: true).CopiedDataHash;

			UpdateFileIntegrityInfo(args.DestinationPath, args.ActualPath, hash);
        }

        private void UpdateFileIntegrityInfo(Path destinationPath, Path actualPath, Hash hash)
        {
            // Queued to the background worker when async is on, otherwise written before the
            // handler returns; the first argument is true when updates are turned off.
            if (_asyncUpdateFileIntegrityInfo)
            {
                BackupIntegrityDbUpdateWorker.Instance.Request(!_updateFileIntegrityInfo, destinationPath, actualPath, hash);
            }
            else
            {
                BackupIntegrityDbUpdateWorker.Instance.UpdateFileIntegrityInfo(!_updateFileIntegrityInfo, destinationPath, actualPath, hash);
            }
        }

        #endregion Low Level Work

        private GenericStep GetEmbeddedEngineStep(IEmbeddedEngine engine)
        {
            // Setup and skip are delegated to the engine; a run adds its report sections to the
            // embedded collection, which exists only once a destination check is stored. Only a
            // fatal result returns false.
            return delegate (ActivityCollection root, StepCommand command)
            {
                bool isFatal = false;
                switch (command)
                {
                    case StepCommand.SetupActivity:
                        engine.SetupEngine(root, instructions);
                        break;
                    case StepCommand.SkipStep:
                        engine.Skip(root);
                        break;
                    case StepCommand.RunStep:
                        BackupReportSection[] framentBrs = engine.Execute(root, out isFatal);
                        foreach (var reportSectionsCollection in BackupReports.EmbeddedEnginesReports)
                        {
                            reportSectionsCollection.AddBackupReportSections(framentBrs);
                        }
                        break;

                } //End Switch
                return !isFatal;
            };
        }

        #region Steps

        private bool StepCleanupEmbedded(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
			// Cleans up each embedded engine that needed execution, only on RunStep, and always
			// reports success.
			if (stepCommand == StepCommand.RunStep)
			{
				foreach (IEmbeddedEngine engine in EmbeddedEngines)
				{
					if (engine.RequiresExecution)
					{
						engine.CleanupEmbedded();
					}
				}
			}
	        LogMethodEnd(true);
			return true;
        }

        protected bool StepCreateQuickRestorePoints(ActivityCollection root, StepCommand stepCommand)
        {
            bool result = true;

            LogMethodStart();
            string key = "StepCreateQuickRestorePoints";
            string message = FileBasedEngineSteps.CreateQuickRestorePoints;
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic(key, message);
	            LogMethodEnd(true);
	            return true;
            }

            Activity myActivity = root[key];
            if (stepCommand == StepCommand.SkipStep)
            {
                myActivity.Start();
                myActivity.End(ActivityStatus.Skipped);

	            LogMethodEnd(true);
	            return true;
            }

            myActivity.Start();

            // Quick restore points are created only when CSV volumes are present; otherwise the
            // activity ends in success at once.
            bool isCsvPresent = !instructions.CSVCollection.IsEmpty;

            if (isCsvPresent)
            {
                QuickRestorePoints quickRestorePoints = new QuickRestorePoints(instructions.targetPath, instructions.GetDestinationPath);
                result = quickRestorePoints.CreateRestorePoints(instructions.CSVCollection.AllGuestFiles);
                // Errors go as major warnings into the file copy section, and the step returns
                // false.
                if (!result)
                {
                    foreach (var report in BackupReports.FileCopySection)
                    {
                        processCSVQuickRestorePointsErrors(quickRestorePoints.Errors, report);
                    }
                }
            }

            myActivity.End(result ? ActivityStatus.Success : ActivityStatus.Error);

            return result;
        }


        void processCSVQuickRestorePointsErrors(Dictionary<QuickRestorePointsError, string> errors, FileCopySection report)
        {
            foreach (var error in errors)
            {
                BackupConditionEnum condition;
                // The two similar missing-parent keys give different conditions:
                // ParentForDifferencingVHDxIMissing a reparent failure,
                // ParentForDifferencingVHDxIsMissing a create failure. Unlisted errors give the
                // generic CSV condition.
                switch(error.Key)
                {
                    case QuickRestorePointsError.ParentForDifferencingVHDxIMissing:
                        condition = BackupConditionEnum.CANNOT_REPARENT_DIFFERENCING_VHD_FOR_QUICK_RESTORE;
                        break;
                    case QuickRestorePointsError.ParentForDifferencingVHDxIsNotVHDx:
                        condition = BackupConditionEnum.VHD_API_NOT_AVAILABLE_FOR_CREATING_QUICK_RESTORE_POINTS;
                        break;
                    case QuickRestorePointsError.ParentForDifferencingVHDxIsInvalid:
                        condition = BackupConditionEnum.CANNOT_CREATE_DIFFERENCING_VHD_FOR_QUICK_RESTORE;
                        break;
                    case QuickRestorePointsError.ParentForDifferencingVHDxIsMissing:
                        condition = BackupConditionEnum.CANNOT_CREATE_DIFFERENCING_VHD_FOR_QUICK_RESTORE;
                        break;
                    default:
                        condition = BackupConditionEnum.CANNOT_CREATE_QUICK_RESTORE_POINTS_FOR_CSV_BACKUP;
                        break;
                }
                report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, condition, error.Value, "QuickRestorePoints"));
            }
        }

        #region Properties From Inherit

        /// <summary>
        /// Created per run in DoTheBackupSub and null before that, which is why
        /// StepCompileMediaUsage checks it.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        FileCopyEngineStatus _cancellableStatus;

        /// <summary>
        /// File selections are combined with the files that VSS selections require and reduced by
        /// ToMinimumPaths; enumerating VssFiles also replaces the CSV collection held by
        /// instructions.
        /// </summary>
        protected override IEnumerable<string> PathsForRansomwareScan => ToMinimumPaths(CombineAllPaths(instructions.FileSelections.CurrentSelections, instructions.VssFiles)).Select(x => x.LogicalPath);

        protected override BackupReportSection CreateBackupReportSection()
        {
            // Lazily creates the single file copy section, so repeated calls return the same
            // instance.
            if (!BackupReports.FileCopySection.HasValue)
                BackupReports.FileCopySection = new FileCopySection();
            return BackupReports.FileCopySection.FromMaybe(default(FileCopySection));
        }

        public override CryptoSafeGuardSection CryptoSafeGuardSection
        {
            get
            {
                // Created on first read and stored in Reports, as are the forensic and licence
                // sections below.
                if (!BackupReports.CryptoSafeGuardSection.HasValue)
                    BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection();
                return BackupReports.CryptoSafeGuardSection.FromMaybe(default(CryptoSafeGuardSection));
            }
        }

        public override ForensicSection ForensicSection
        {
            get
            {
                if (!BackupReports.ForensicSection.HasValue)
                    BackupReports.ForensicSection = new ForensicSection();
                return BackupReports.ForensicSection.FromMaybe(default(ForensicSection));
            }
        }
        
        /// <summary>
        /// Resolved from the Ninject kernel on each read.
        /// </summary>
        protected override IDetectorService DetectorService => NinjectKernel.Instance.Get<IDetectorService>();

        protected override IVssBackupSelections VssSelections => instructions.VssSelections;

        protected override string ExecutionKey => executionKey;

        protected override int SequenceNumber => instructions.SequenceNumber;

        protected override String ForensicsPathDestination => GetForensicsPathDestination(instructions.Destination);
        #endregion Properties From Inherit

        LicenseSection LicenseSection
        {
            get
            {
                if (!BackupReports.LicenseSection.HasValue)
                    BackupReports.LicenseSection = new LicenseSection();
                return BackupReports.LicenseSection.FromMaybe(default(LicenseSection));
            }
        }
        
        protected bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
			if(stepCommand == StepCommand.RunStep)
			{
				BackupConditionEnum problem;
				// A missing or unavailable licence fails the step with a critical condition;
				// otherwise warnings may be added and the step passes.
				if (!DoLicenseCheck(instructions.Destination, BACapabilities.FileReplication, BackupConditionEnum.LICENSE_MISSING_FILECOPY_ENGINE, BackupConditionEnum.LICENSE_NOT_AVAILABLE_FILECOPY_ENGINE, out problem))
				{
					LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, problem));
	                LogMethodEnd(false);
					return false;
				}
				// A trial warning period takes precedence: at most one of the trial and
				// subscription warnings is added.
				if (BALicenseManager.GetInstance().IsWarningPeriod(BACapabilities.FileReplication))
				{
					problem = BackupEngine.AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_TRIAL_FILECOPY_ENGINE, BackupConditionEnum.LICENSE_TRIAL_FILECOPY_ENGINE_DESKTOP, BACapabilities.FileReplication);
					LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem));
				}
				else if(BALicenseManager.GetInstance().IsWarningPeriodForSubscription())
				{
					LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY));
				}

                AddBackupCareLicenseWarnings(LicenseSection);
            }
	        LogMethodEnd(true);
			return true;
        }


        protected bool StepDestinationCheck(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
            string key = "StepCheckDestination";
            string message = FileBasedEngineSteps.CheckingDestination;
            // Same three-way pattern as the other steps: SetupActivity registers the activity,
            // SkipStep starts and ends it as skipped, and any other command does the work.
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic(key, message);

	            LogMethodEnd(true);
	            return true;
            }

            Activity myActivity = root[key];
            if (stepCommand == StepCommand.SkipStep)
            {
                myActivity.Start();
                myActivity.End(ActivityStatus.Skipped);

	            LogMethodEnd(true);
	            return true;
            }

            myActivity.Start();

            // Does the destination support this action
            if (instructions.Destination.Actions.SupportsDestinationCheck)
            {
                DestinationCheckSection destCheck;
				// The check runs with protector access granted, as the main copy does.
				using (GrantProtectorAccess(instructions.Destination, ProtectorFilterHandlingPolicy.KeepNew))
                {
					destCheck = instructions.Destination.Actions.DestinationCheck(new DestinationCheckArgs(instructions.Medium, instructions.BackupMode));
				}

                // An empty target path gets one more SetupHardware attempt; if still empty, a
                // critical location condition is added to the check.
                if (instructions.targetPath.IsEmpty)
                {
                    instructions.SetupHardware(instructions.Destination, instructions.Medium);
                    if(instructions.targetPath.IsEmpty)
                    {
                        BackupConditionEnum sourceProblem = (instructions.Destination is BackupDestinations.Fixed.ISCSI) ? BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE : BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                        destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, sourceProblem));
                        LogError(ErrorLevel.Error, "", "targetPath is empty in StepDestinationCheck - aborting backup");
                    }
                }

                // Capability tests run only when the check has no errors so far.
                if (destCheck.Status != BackupReportStatus.Errors) // We can continue
                {
                    if (instructions.Destination is IHaveChangeableDriveLetter && (instructions.Destination as IHaveChangeableDriveLetter).DriveLetterHasChanged)
                    {
                        // Setting the hardware up again rebuilds targetPath from the destination's
                        // current path.
                        instructions.SetupHardware(instructions.Destination, instructions.Medium);

                    }
                    if( instructions.Destination.Actions.SupportsDestinationCapabilitiesTest )
                    {
                        // Each feature the destination lacks is turned off in instructions for
                        // this run only, with a major warning; the saved job settings are
                        // untouched.
                        DestinationCapabilities destinationCapabilities = DestinationCapabilities.GetCapabilities(instructions.targetPath);

                        if (!destinationCapabilities.DestinationExists)
                        {
                            BackupConditionEnum problem = BackupConditionEnum.BACKUP_DIRECTORY_DOES_NOT_EXIST;
                            destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, problem, instructions.targetPath.LogicalPath));
                            LogError(ErrorLevel.Error, problem);
                        }
                        else
                        {
                            if (instructions.copyNTFSAttrsForThisBackup && !destinationCapabilities.BackupWriteDirectory)
                            {
                                instructions.copyNTFSAttributesEnum = CopyNTFSAttributesEnum.Never;
                                BackupConditionEnum problem = BackupConditionEnum.DESTINATION_DOES_NOT_SUPPORT_COPYING_NTFS_ATTRIBUTES;
                                destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem, instructions.targetPath.LogicalPath));
                                LogError(ErrorLevel.Warning, problem);
                            }
                            if (instructions.singleInstanceStore && !destinationCapabilities.SupportsHardLinks)
                            {
                                instructions.singleInstanceStore = false;
                                BackupConditionEnum problem = BackupConditionEnum.DESTINATION_DOES_NOT_SUPPORT_SINGLE_INSTANCE_STORE;
                                destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem, instructions.targetPath.LogicalPath));
                                LogError(ErrorLevel.Warning, problem);
                            }
                            if (instructions.preserveHiddenAttribute && !destinationCapabilities.SupportsHiddenAttribute)
                            {
                                instructions.preserveHiddenAttribute = false;
                                BackupConditionEnum problem = BackupConditionEnum.DESTINATION_DOES_NOT_SUPPORT_HIDDEN;
                                destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem, instructions.targetPath.LogicalPath));
                                LogError(ErrorLevel.Warning, problem);
                            }
                            if (instructions.preserveSystemAttribute && !destinationCapabilities.SupportsSystemAttribute)
                            {
                                instructions.preserveSystemAttribute = false;
                                BackupConditionEnum problem = BackupConditionEnum.DESTINATION_DOES_NOT_SUPPORT_SYSTEM;
                                destCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, problem, instructions.targetPath.LogicalPath));
                                LogError(ErrorLevel.Warning, problem);
                            }
                        }
                    }
                }

                // The rapid-recovered VM check also runs for checks that produced only warnings.
                if (destCheck.Status < BackupReportStatus.Errors)
                {
                    DestinationCheckerForVMRR.CheckDestinationForRapidRecoveredVM(instructions.Destination, destCheck);
                }

                BackupReports.DestinationCheck = destCheck;
                // The section is stored even on failure, which also starts a new embedded report
                // collection; the step passes when its status is below Errors.
                bool result = destCheck.Status < BackupReportStatus.Errors;

                FinaliseActivity(myActivity, destCheck.Status);
	            LogMethodEnd(result);
	            return result;

            }
            else
            {
                // SetupEngine queues this step only for destinations supporting the check, so this
                // branch means the two disagree.
                throw new InvalidOperationException("The destination does not support DestinationCheck, but StepDestinationCheck was called. This is an error in the Instructions.SetupHardware code, and should not occur!");
            }
        }

        protected bool StepCacheStartupCheck(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
			string key = "StepCacheStartupCheck";
			string message = FileCopyEngineSteps.CacheStartupCheck;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic(key, message);

				LogMethodEnd(true);
				return true;
			}

			Activity myActivity = root[key];
			if (stepCommand == StepCommand.SkipStep)
			{
				myActivity.Start();
				myActivity.End(ActivityStatus.Skipped);

				LogMethodEnd(true);
				return true;
			}

			myActivity.Start();

            // The destination is mounted before the cache inspects it; the step returns true even
            // if old backups failed to delete, and only the activity shows the error.
            instructions.Destination.Actions.Mount();

			bool success = instructions.PerformCacheStartupCheck();
			myActivity.End(success ? ActivityStatus.Success : ActivityStatus.Error);
			LogMethodEnd(true);
			return true;
        }

        protected bool StepCompileMediaUsage(ActivityCollection root, StepCommand stepCommand)
        {
	        LogMethodStart();
			string key = "StepCompileMediaUsage";
			string message = FileBasedEngineSteps.CompileMediaUsageReport;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic(key, message);

				LogMethodEnd(true);
				return true;
			}

			Activity myActivity = root[key];
			if (stepCommand == StepCommand.SkipStep)
			{
				myActivity.Start();
				myActivity.End(ActivityStatus.Skipped);

				LogMethodEnd(true);
				return true;
			}

			myActivity.Start();

            // if 'MediaUsageTimeoutMinutes' registry key exist, use it instead of value from configurations
            var mediaUsageBudget = TimeSpan.FromMinutes(ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "MediaUsageTimeoutMinutes", (int)MediaUsageTimeout.TotalMinutes));
			// The budget is the MediaUsageTimeoutMinutes registry value in minutes when present,
			// else MediaUsageTimeout, 30 minutes by default; zero or negative skips the step.
			if (mediaUsageBudget <= TimeSpan.Zero)
			{
				myActivity.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			// Enable cancel monitoring for this phase only; disable it again when the phase ends.
			if (_cancellableStatus != null)
			{
				_cancellableStatus.CancelEnabled = true;
				myActivity.Detail = _cancellableStatus;
			}
			// Cancellation is enabled only around the core work and disabled again even if it
			// throws.
			try
			{
				StepCompileMediaUsageCore(myActivity, mediaUsageBudget);
			}
			finally
			{
				if (_cancellableStatus != null)
				{
					_cancellableStatus.CancelEnabled = false;
					myActivity.Detail = _cancellableStatus;
				}
			}

			LogMethodEnd(true);
			return true;
        }

		private void StepCompileMediaUsageCore(Activity myActivity, TimeSpan effectiveBudget)
		{
			// One budget covers both parts: media usage first, then the size scan gets what is
			// left. With 30 minutes and 12 spent, GetTotalSize gets 18; with none left it is not
			// run and a timeout is reported.
			Stopwatch stopwatch = Stopwatch.StartNew();
			bool success = true;
			bool cancelled = false;

			try
			{
				if (instructions.diskUsageAccumulator != null)
					instructions.diskUsageAccumulator.Save();

				instructions.Destination.Actions.MediaUsageTimeout = effectiveBudget;
				instructions.Destination.Actions.DiskUsageCacheManager = instructions.diskUsageAccumulator;
				instructions.Medium.DestinationUsage = instructions.diskUsageAccumulator.DestUsage;

				// Any exception while preparing or compiling media usage becomes a warning and
				// marks the activity as failed, but the size scan still runs.
				BackupReports.MediaUsage = instructions.Destination.Actions.MediaUsage(instructions.Medium, 0);
			}
			catch (Exception ex)
			{
				success = false;
				LogError(ErrorLevel.Warning, BackupConditionEnum.MEDIA_USAGE_CANNOT_COMPILE, ex);
			}

			// The size scan is skipped when there is no target path or the
			// MediaUsageGetTotalSizeDisabled registry value is true.
			if (instructions.targetPath.IsEmpty == false)
			{
				if (!ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, "MediaUsageGetTotalSizeDisabled", false))
				{
					var remaining = effectiveBudget - stopwatch.Elapsed;
					if (remaining > TimeSpan.Zero)
					{
						var totalSize = DiskUsage.GetTotalSize(instructions.targetPath,
															   remaining,
															   JobCancellationToken);

						var fileCopySection = BackupReports.FileCopySection.FromMaybe(default(FileCopySection));

						// A null size means the scan stopped: user cancellation adds a cancelled
						// warning and acknowledges it to the daemon, anything else is reported as
						// a timeout.
						if (totalSize != null)
						{
							if (fileCopySection != null)
								fileCopySection.SetAllBackupsSizeOnMedium(
									(long)totalSize);
						}
						else if (UserCancellationToken.IsCancellationRequested)
						{
							success = false;
							cancelled = true;
							if (fileCopySection != null)
								fileCopySection.AddCondition(
									new BackupCondition(BackupConditionSeverity.MajorWarning,
														BackupConditionEnum.USER_CANCELLED_BACKUP,
														String.Empty,
														LogCategory.Category));

							FlexibleBADaemonProxy.Instance.Jobs
								.AcknowledgeCancelJobExecution(this.executionKey);
						}
						else
						{
							success = false;
							ReportDirSizeTimeout();
						}
					}
					else
					{
						success = false;
						ReportDirSizeTimeout();
					}
				}
			}

			// Cancelled runs end the activity as Cancelled, others as Success or Error.
			if (cancelled)
				EndActivityOnException(myActivity);
			else
				myActivity.End(success ? ActivityStatus.Success : ActivityStatus.Error);
		}

		/// <summary>
		/// Ends an activity that a cancelled run left unfinished: as cancelled, not failed.
		/// </summary>
		private void EndActivityOnException(Activity activity)
		{
			activity.End(ActivityStatus.Cancelled);
		}

        private void ReportDirSizeTimeout()
        {
	        // Adds an informational MEDIA_USAGE_TIMEOUT condition when a file copy section exists,
	        // and writes to the alternate log either way.
	        var fileCopySection = BackupReports.FileCopySection.FromMaybe(default(FileCopySection));
	        if (fileCopySection != null)
				fileCopySection.AddCondition(
                    new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.MEDIA_USAGE_TIMEOUT,
                        String.Empty, LogCategory.Category));
			
            EventLog.AlternateLog("FileCopyEngine", "DirSize calculation timed out or failed.");
        }

		#endregion Steps

		#endregion SteppedBackup Methods

		#region Get Controls

		public override SelectionsCollection CreateSelections()
        {
            return new FileProtectionSelectionsCollection();
        }

        public override EngineCapabilities EngineCapabilities
        {
            // A new capabilities object on each read; DoTheBackupSub takes its system exclusions
            // from it.
            get { return new FileCopyEngineCapabilities(); }
        }

        #endregion

        #region Helpers

        string VSSKey()
        {
            return "VSS";
        }
        string ExchangeConsistencyKey()
        {
            return "ExchangeConsistency";
        }

        string BackupKey(string volume)
        {
            // A display name keeps only its part with a colon: "Data (D:)" splits into "Data ",
            // "D:" and "", so the key is "VOLUME:d:". Names without both parentheses are just
            // lower-cased.
            if (volume.Contains("(") && volume.Contains(")"))
            {
                var volumes = volume.Split(new char[] { '(', ')' });
                foreach (string vol in volumes)
                {
                    if (vol.Contains(":"))
                    {
                        volume = vol;
                    }
                }
            }
            return "VOLUME:" + volume.ToLower();
        }

        static ActivityStatus taskOutcome2ActivityStatus(TreeReplicator.TaskOutcome outcome)
        {
            // Outcomes other than the three listed map to NotStarted.
            switch (outcome)
            {
                case TreeReplicator.TaskOutcome.Succeeded: return ActivityStatus.Success;
                case TreeReplicator.TaskOutcome.Cancelled: return ActivityStatus.Cancelled;
                case TreeReplicator.TaskOutcome.Failed: return ActivityStatus.Error;
                default: return ActivityStatus.NotStarted;
            }
        }
        static BackupReportStatus taskOutcome2BackupReportStatus(TreeReplicator.TaskOutcome outcome)
        {
            // MajorWarnings has its own case here; anything unlisted maps to Unknown.
            switch (outcome)
            {
                case TreeReplicator.TaskOutcome.Succeeded: return BackupReportStatus.Success;
                case TreeReplicator.TaskOutcome.Cancelled: return BackupReportStatus.Cancelled;
                case TreeReplicator.TaskOutcome.Failed: return BackupReportStatus.Errors;
                case TreeReplicator.TaskOutcome.MajorWarnings: return BackupReportStatus.MajorWarnings;
                default: return BackupReportStatus.Unknown;
            }
        }
        #endregion

        protected bool StepEjectMedia(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();
            string key = "EjectMedia";
            string message = FileBasedEngineSteps.EjectMedia;
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic(key, message);
	            LogMethodEnd(true);
	            return true;
            }

            Activity myActivity = root[key];
            if (stepCommand == StepCommand.SkipStep)
            {
                myActivity.Start();
                myActivity.End(ActivityStatus.Skipped);
	            LogMethodEnd(true);
	            return true;
            }

            myActivity.Start();
            try
            {
                DestinationActions actions = instructions.Destination.Actions;
                bool ejected = false;
                // The activity ends in error when the destination cannot eject, the eject returns
                // false or it throws; the step itself returns true.
                if( actions.SupportsEject )
                {
                    ejected = actions.Eject(instructions.Medium);
                }
                if (ejected)
                    myActivity.End(ActivityStatus.Success);
                else
                    myActivity.End(ActivityStatus.Error);
            }
            catch (Exception ex)
            {
                LogDebug("Unable to eject: " + ex.ToString());
                myActivity.End(ActivityStatus.Error);
            }
            LogMethodEnd(true);
            return true;
        }

		/// <summary>
		/// Verifies the restorability of the backup
		/// </summary>
		protected bool StepRestoreTest(ActivityCollection root, StepCommand stepCommand)
		{
			// The verification step handles setup and skip itself; a null section means no test
			// result, and the step passes.
			var restoreTestSection = new BackupVerificationStep(LogMethodStart, LogMethodEnd, RestoreTestOptions, extractionRequired: false, executionKey: executionKey)
				.Run(root: root, 
					stepCommand: stepCommand, 
					cataloguePath: CataloguePath,
					destination: instructions.Destination, 
					destinationPath: instructions.targetPath, 
					isExchangeSelected: instructions.HasExchange, 
					isHyperVSelected: instructions.HasHyperV, 
					catalogueHyperVGuests: CatalogueHyperVGuests);

			if (restoreTestSection == null)
				return true;
			
			// Statistics use the file copy section; the step passes only when the test status is
			// Success.
			VerificationHelper.GatherStatistics(JobKey, instructions.Destination, restoreTestSection, BackupReports.FileCopySection.First(), BackupReportSections,
		                                                         BackupEngineType);
            BackupReports.RestoreTest = restoreTestSection;

            return restoreTestSection.Status == BackupReportStatus.Success;
		}


		protected bool StepDestinationCleanup(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			// No activity is registered; both run and skip call the destination's cleanup.
			if (stepCommand == StepCommand.SetupActivity)
					return true;

			instructions.Destination.Actions.CleanupDestination();
			LogMethodEnd(true);
			return true;
		}

        /// <summary>
        /// This engine reports cancellation itself, adding USER_CANCELLED_BACKUP and acknowledging
        /// it in handleFile and StepCompileMediaUsageCore.
        /// </summary>
        protected override bool MonitorHandlesCancellationReporting => false;

		protected override ExceptionSection BackupReportExceptionSection
        {
            get
            {
                // Created on first read, like the other lazily built sections.
                if (BackupReports.Exceptions.IsEmpty)
                    BackupReports.Exceptions = new ExceptionSection();
                return BackupReports.Exceptions.FromMaybe(default(ExceptionSection));
            }
        }

        public override void ExecuteWorkflow(Boolean skip)
        {
            // The steps are copied into a fresh queue so mySteps stays intact; cancellation tokens
            // are created for the run and finalised whatever happens.
            Queue q = new Queue(mySteps);
			InitCancellationTokens();
			try
			{
				ExceptionSection extra = null;
				ExecuteWorkflowSteps(skip, myActivities, q, BackupConditionEnum.UNHANDLED_EXCEPTION_FILE_COPY_ENGINE, ref extra);
				// An exception section returned by the workflow replaces any stored one.
				if (extra != null)
					BackupReports.Exceptions = extra;
			}
			finally
			{
				FinalizeCancellationMonitoring();
			}
        }
        public override AutosizingSettingContainer GetEngineControl()
        {
            return new Controls.FileCopyEngineControl(this);
        }

	    public static AutosizingSettingContainer GetEngineControl(BackupEngine engine)
	    {
            // Casts the engine, so it must be a FileCopyEngine.
            return new Controls.FileCopyEngineControl((FileCopyEngine)engine);
        }

        #region Public Fluff Functions

        public override bool IsElevatedRightsRequired
        {
            get
            {
                return false;
            }
        }

        public override bool IsExecuteHidden
        {
            get
            {
                return false;
            }
        }

        public override void SetupEngine(
                        RuntimeInstance instance,
                        BackupDestination destination,
                        GenericMedium medium,
                        SelectionsCollection selectionsCollection,
                        OpenFileSettings openFileSettings,
                        String backupJobKey,
                        String backupJobName,
                        int backupJobSeqNumber
                        )
        {
            LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);
            // executionKey must be set first: instructions, the status objects and cancellation
            // acknowledgement all use it.
            this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;

			// Without open file settings the run defaults to VSS with a full backup type.
			if (openFileSettings == null)
			{
				openFileSettings = new OpenFileSettings();
				openFileSettings.OFM = OpenFileManagerType.VSS;
				openFileSettings.VssBackupType = VssBackupType.VSS_BT_FULL;
			}

            instructions = new Instructions(backupJobKey, GetVariables());

            instructions.copyNTFSAttributesEnum = CopyNTFSAttrs;

            instructions.useFullPath = UseFullPath;
            instructions.OpenFileSettings = openFileSettings;
            instructions.preserveHiddenAttribute = PreserveHiddenAttribute;
            instructions.preserveSystemAttribute = PreserveSystemAttribute;
			instructions.ExecutionKey = executionKey;
			instructions.Embedded = OperationMode == EngineOperationMode.Embedded;

            bool ignoreInvalidSpaceDotSyntax = IgnoreInvalidSpaceDotSyntaxWarnings;
            // FPSkippingInvalidSpaceDotSyntax, when present and false, forces warnings to be
            // ignored; when absent or true the job setting is kept.
            if (ConfigHelper.RegistryOnly.HasProperty(String.Empty, "FPSkippingInvalidSpaceDotSyntax") &&
                !ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, "FPSkippingInvalidSpaceDotSyntax", false))
            {
                ignoreInvalidSpaceDotSyntax = true;
            }
            instructions.IgnoreInvalidSpaceDotSyntaxWarnings = ignoreInvalidSpaceDotSyntax;

            IDirectoryBasedScheme dirBasedScheme = destination.BackupScheme as IDirectoryBasedScheme;
            // Hard-link single-instance store comes only from directory-based schemes that ask for
            // it.
            instructions.singleInstanceStore = (dirBasedScheme != null) ? dirBasedScheme.UseHardLinks : false;

            mySteps = new Queue<GenericStep>();

            // Order matters: selections first, since they may force full paths; then
            // SetupHardware, which sets the target path and throws for destinations without one;
            // then the runtime instance, whose BackupPath names the destination subfolder.
            instructions.SetupSelectionInstructions((FileProtectionSelectionsCollection)selectionsCollection, instructions.OpenFileSettings, this.EmbeddedEngines);

            instructions.SetupHardware(destination, medium);

            instructions.SetupRuntimeInstance(instance, backupJobName, this.MachineName, backupJobSeqNumber);

            // Steps are queued in run order: licence, optional checkpoint, forensics and
            // ransomware steps, destination check, embedded engines, cache check, then the copy
            // itself.
            mySteps.Enqueue(StepLicenseCheck);

            if (ProductConfig.CheckGuestCheckpoints)
            {
                mySteps.Enqueue(StepCheckpointDelete);
            }
            if (this.IsForensicDataCollectionEnabled)
            {
                mySteps.Enqueue(StepCollectForensics);
            }

            if (this.CryptoSafeGuardEnabled)
            {
                mySteps.Enqueue(StepRansomwareScan);
            }

            if (instructions.Destination.Actions.SupportsDestinationCheck)
            {
                mySteps.Enqueue(StepDestinationCheck);
            }

            foreach (IEmbeddedEngine engine in this.EmbeddedEngines)
            {
                if (engine.RequiresExecution)
                {
                    mySteps.Enqueue(GetEmbeddedEngineStep(engine));
                }
            }

            if (!instructions.LocalBackupCache.IsEmpty)
            {
                mySteps.Enqueue(StepCacheStartupCheck);
            }

            mySteps.Enqueue(StepPerformBackup);

            // Quick restore points need CSV volumes, the option enabled and WindowsTen or
            // Windows2012 as reported by WindowsInfo.
            if (!instructions.CSVCollection.IsEmpty && createDifferencingVHDForQuickHyperVRestore)
            {
                if ((WindowsInfo.Instance.WindowsVersion == WindowsVersion.WindowsTen) ||
                    (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2012))
                {
                    mySteps.Enqueue(StepCreateQuickRestorePoints);
                }
            }

            // Steps after the copy: media usage, embedded cleanup, forensics copy, destination
            // cleanup, restore test and eject, each only when its condition holds.
            if (EnableMediaUsageReport && instructions.Destination.Actions.SupportsMediaUsage)
                mySteps.Enqueue(StepCompileMediaUsage);

            foreach (IEmbeddedEngine engine in this.EmbeddedEngines)
            {
                if (engine.RequiresExecution)
                {
                    mySteps.Enqueue(StepCleanupEmbedded);
                    // Cleanup is queued once however many embedded engines need it.
                    break; //we only add it once to the list
                }
            }

            if (this.IsForensicDataCollectionEnabled)
            {
                mySteps.Enqueue(StepCopyForensicsToDestination);
            }

            if (instructions.Destination.Actions.SupportsCleanup)
            {
                mySteps.Enqueue(StepDestinationCleanup);
            }

			if (CatalogueHyperVGuests)
			{
				mySteps.Enqueue(StepRestoreTest);
			}

            // Ejection needs both the scheme and the portable destination to ask for it.
            if (instructions.EjectAfterBackup_Destination && instructions.EjectAfterBackup_Scheme)
            {
                mySteps.Enqueue(StepEjectMedia);
            }
            LogMethodEnd();
        }

        public override string UI_GetShortDescription()
        {
            return lsShortDescription;
        }

        public override string UI_GetName()
        {
            return lsName;
        }

        public override string UI_GetEngineOptionsCaption()
        {
            return lsEngineOptionsCaption;
        }

        public override Image UI_GetSmallImage()
        {
            return SmallImage;
        }

        public override Image UI_GetMediumImage()
        {
            return MenuImages.GetImage(MenuImagesType48.FileProtection);
        }
        public static Image SmallImage
        {
            get { return EngineImages.GetImage(EngineImagesType.FileCopy); }
        }

        public override BackupEngineType BackupEngineType
        {
            get { return BackupEngineType.FileCopyEngine; }
        }

        public override bool IsLicensed(bool allowTrial, BackupDestination dest)
        {
            // Licensing depends only on the FileReplication capability; the destination is not
            // consulted.
            return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.FileReplication);
        }

		#endregion Public Fluff Functions

        /// <summary>
        /// Per-run plan built by SetupEngine: destination and medium, options that the destination
        /// check may lower, source paths grouped by volume, and catalogue and hard-link base paths.
        /// </summary>
        [Serializable]
        public class Instructions : IInstructionsForEmbeddedEngine
        {
            /// <summary>
            /// Destination path without trailing backslashes, set by SetupHardware; empty until
            /// then.
            /// </summary>
            public Path targetPath;

            public FileSelections FileSelections;
            public FileExclusionSelections FileExclusionSelections;
            public IVssBackupSelections VssSelections;

            public BackupDestination Destination;
            public GenericMedium Medium;

            List<ReplaceableVariable> variables;

            String backupJobKey;
            int sequenceNumber;
            OpenFileSettings openFileSettings;

            public bool EjectAfterBackup_Scheme;
            public bool EjectAfterBackup_Destination;

            RuntimeInstance runtimeInstance;			
			public BackupMode BackupMode;
            public BackupMethod BackupMethod;
			protected bool copyParentIfSingleFolderIsSelected;
			public CopyNTFSAttributesEnum copyNTFSAttributesEnum;
            /// <summary>
            /// Turned off by StepDestinationCheck when the destination lacks hard links;
            /// calcLinkDestRoot reads it.
            /// </summary>
            public bool singleInstanceStore;
            public bool useFullPath;
            public bool preserveHiddenAttribute;
            public bool preserveSystemAttribute;

            /// <summary>
            /// Cached by volume root; null until SourcePaths is read and again after
            /// RecalculateSourcePaths.
            /// </summary>
            Dictionary<Path, List<Path>> sourcePaths;
            /// <summary>
            /// Evaluated on the first GetLinkDestRoot call and cached for the life of these
            /// instructions, so later changes to targetPath or singleInstanceStore are not seen.
            /// </summary>
            Lazy<Maybe<Path>> linkDestRoot;
            public DiskUsageAccumulator diskUsageAccumulator;
			public Maybe<LocalBackupCacheForDirectory> LocalBackupCache = Maybe<LocalBackupCacheForDirectory>.Nothing;
            public bool CacheRequiresProcessCheck = false;

            /// <summary>
            /// Replaced whenever SourcePaths is rebuilt or VssFiles is fully enumerated.
            /// </summary>
            ClusterSharedVolumeCollection csvCollection = new ClusterSharedVolumeCollection();

            IEmbeddedEngine[] embeddedEngines;

            public String Key
            {
                get { return backupJobKey; }
                set { backupJobKey = value; }
            }

            public int SequenceNumber
            {
                get
                {
                    return sequenceNumber;
                }
                set
                {
                    sequenceNumber = value;
                }
            }

            public OpenFileSettings OpenFileSettings
            {
                get
                {
                    return openFileSettings;
                }
                set
                {
                    openFileSettings = value;
                }
            }

            public RuntimeInstance RuntimeInstance
            {
                get
                {
                    return runtimeInstance;
                }
                set
                {
                    runtimeInstance = value;
                }
            }

            public String JobName { get; set; }

            public String MachineName { get; set; }

            public bool useVss
            {
                get
                {
                    // OpenFileSettings must be set before this is read.
                    return OpenFileSettings.OFM == OpenFileManagerType.VSS;
                }
            }

            public bool copyNTFSAttrsForThisBackup
            {
	            get
	            {
		            // Always and Never are fixed; VssOnly copies NTFS attributes only when VSS is
		            // used and active VSS selections include files. Any other value gives false.
		            switch (copyNTFSAttributesEnum)
		            {
                        case CopyNTFSAttributesEnum.Always:
                            return true;
                        case CopyNTFSAttributesEnum.Never:
                            return false;
                        case CopyNTFSAttributesEnum.VssOnly:
                            return(
                                useVss
                                && VssSelections.HasActiveSelections
                                && VssSelections.IncludeFiles
                                );
			            default:
				            return false;
		            }
	            }
            }

            public Instructions(String backupJobKey, List<ReplaceableVariable> variables)
            {
                this.backupJobKey = backupJobKey;
                this.variables = variables;
                // The link root is deferred until first needed, after the destination is known.
                linkDestRoot = new Lazy<Maybe<Path>>(calcLinkDestRoot);
            }

            #region Creating the replicator tree

			public bool HasExchange
			{
				get
				{
					// Requires VSS, a selected Exchange writer and an Exchange writer present on
					// the machine; HasHyperV below follows the same rule.
					return(useVss
						&& VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.Exchange)
						&& VssApplicationSupport.HasExchangeWriter);
				}
			}

			public bool HasHyperV
			{
				get
				{
					return(useVss
						&& VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV)
						&& VssApplicationSupport.HasHyperVWriter);
				}
			}

			public ClusterSharedVolumeCollection CSVCollection
            {
                get
                {
                    var _ = SourcePaths;  //request calculation of sourcepath if not calculated for added ClusterSharedVolume paths
                    return csvCollection;
                }
            }

            public IEnumerable<string> VssFiles
            {
                get
                {
                    // An iterator: nothing runs until it is enumerated, and full enumeration
                    // replaces csvCollection with one built from the current VSS selections.
                    if (useVss && VssSelections.HasActiveSelections && VssSelections.IncludeFiles)
                    {
                        var metadataCollection = VssApplicationSupport.MetadataCollection;
                        var vssExpandedSelections = metadataCollection.ExpandSelections(VssSelections);
                        foreach (string x in metadataCollection.LookupRequiredPaths(vssExpandedSelections))
                            yield return x;

                        csvCollection = new ClusterSharedVolumeCollection(VssSelections, metadataCollection);
                        foreach (var c in csvCollection.GetAllCSVs())
                        {
                            yield return c.CSVPath.LogicalPath;
                        }
                    }
                }
            }

            public Dictionary<Path, List<Path>> SourcePaths
            {
                get
                {
                    // Later reads return the cached dictionary until RecalculateSourcePaths clears
                    // it.
                    if (sourcePaths != null) return sourcePaths;

                    sourcePaths = new Dictionary<Path, List<Path>>();

                    foreach (FileSelection fileSelection in FileSelections.CurrentSelections)
                    {
                        bool safeToAdd = true;
                        var path = Path.FromString(fileSelection.Path);
                        // Files contribute their parent folder, paths are grouped by volume root,
                        // and a path for which IsSubPath of one already listed for that volume is
                        // true is dropped.
                        if (!fileSelection.IsDirectory) path = path.Parent;
                        var volume = path.VolumeRoot;

                        if (!sourcePaths.ContainsKey(volume))
                            sourcePaths[volume] = new List<Path>();

                        foreach (var existingPath in sourcePaths[volume])
                        {
                            if (path.IsSubPath(existingPath))
                            {
                                safeToAdd = false;
                                break;
                            }
                        }

                        if (safeToAdd) sourcePaths[volume].Add(path);
                    }

                    //add VSS paths
                    if (useVss && VssSelections.HasActiveSelections && VssSelections.IncludeFiles)
                    {
                        // VSS-required volumes are added with empty folder lists unless they are
                        // volume GUID paths of CSVs; CSV paths are then added under their own
                        // keys.
                        var metadataCollection = VssApplicationSupport.MetadataCollection;
                        var vssExpandedSelections = metadataCollection.ExpandSelections(VssSelections);
                        foreach (string x in metadataCollection.LookupRequiredVolumes(vssExpandedSelections))
                        {
                            // GetFullPath normalises the volume string; if it throws, the raw
                            // string is used.
                            Path volume;
                            try
                            {
                                volume = Path.FromString(System.IO.Path.GetFullPath(x)); // Convert / into a proper slash etc.
                            }
                            catch
                            {
                                volume = Path.FromString(x);
                            }
                            if (!ClusterSharedVolume.IsVolumeGuidCSV(volume) && !sourcePaths.ContainsKey(volume))
                                sourcePaths[volume] = new List<Path>();
                        }

                        // csvCollection is rebuilt here, which is why the CSVCollection getter
                        // reads SourcePaths first.
                        csvCollection = new ClusterSharedVolumeCollection(VssSelections, metadataCollection);
                        foreach (var c in csvCollection.GetAllCSVs())
                        {
                            if (!sourcePaths.ContainsKey(c.CSVPath))
                                sourcePaths[c.CSVPath] = new List<Path>();
                        }
                    }
                    return sourcePaths;
                }
            }

            public void RecalculateSourcePaths()
            {
                // Only clears the cache; the next read of SourcePaths or CSVCollection rebuilds
                // it.
                sourcePaths = null;
            }

            public Path GetDestinationRoot()
            {
                // Mirror runs, whose BackupPath is empty, write straight into targetPath; others
                // into a subfolder, so E:\Backups with BackupPath Set1 gives E:\Backups\Set1.
                var destPath = String.IsNullOrEmpty(RuntimeInstance.BackupPath) ? targetPath :
                    targetPath / (Path.Component)RuntimeInstance.BackupPath;
                return destPath;
            }

            public Path GetDestinationPath(Path sourcePath)
            {
                // Destination root joined with the relative path from getRelativeDestPath.
                return GetDestinationRoot().ApplyRelative(getRelativeDestPath(sourcePath));
            }

            Maybe<Path> calcLinkDestRoot()
            {
                // Nothing without a target path or when single-instance store is off.
                if (targetPath.IsEmpty)
                    return Maybe<Path>.Nothing;
                if (!singleInstanceStore)
                    return Maybe<Path>.Nothing;

                // The destination may need to be mounted before the last backup can be found.
                Destination.Actions.Mount();

                // The job's last recorded successful folder is used if it still exists and is not
                // the current one; otherwise the first folder the media usage traverser lists
                // besides the current one.
                var lastBackupDir = FileCopySettings.GetInstance().LookupLastSuccessful(backupJobKey)
                    .Filter(backupDirExists)
                    .MPlus(getNewestDirectory(targetPath))       // Fallback to finding latest directory in destination if no successful from settings
                    ;

                // The chosen folder name is joined onto targetPath.
                return lastBackupDir.Map(dir => targetPath.Construct((Path.Component)dir));
            }

            public Maybe<Path> GetLinkDestRoot()
            {
                return linkDestRoot.Value;
            }

            public Maybe<Path> GetLinkDestPath(Path sourcePath)
            {
                // Same relative path as the copy destination, but under the link root; Nothing
                // when there is no link root.
                return GetLinkDestRoot().Map(path => path.ApplyRelative(getRelativeDestPath(sourcePath)));
            }

            Path getRelativeDestPath(Path sourcePath)
            {
                String relativePath;
                if (useFullPath)
                {
                    // In full-path mode the whole logical path is kept, so C:\Data\Docs ends up as
                    // C\Data\Docs once the volume separator is removed below.
                    relativePath = sourcePath.LogicalPath;
                }
                else
                {
                    // Otherwise the path is made relative to a common root: the single folder's
                    // parent when copyParentIfSingleFolderIsSelected is set and the only volume
                    // has one folder, else Path.LeastUpperBound of all source paths. An empty root
                    // keeps the full path.
                    Path commonRoot = Path.Empty;
                    bool useParent = false;
                    if (copyParentIfSingleFolderIsSelected && SourcePaths.Values.Count == 1)
                    {
                        foreach (List<Path> sourcePathList in SourcePaths.Values)
                        {
                            if (sourcePathList.Count == 1)
                            {
                                useParent = true;
                                commonRoot = sourcePathList[0].Parent;
                                break;
                            }
                        }
                    }

                    if ( !useParent )
                    {
                        commonRoot = Path.LeastUpperBound(Functional.EnumerableEx.Flatten(SourcePaths.Values));
                    }
                    if (commonRoot.IsEmpty)
                    {
                        relativePath = sourcePath.LogicalPath;
                    }
                    else
                    {
                        relativePath = sourcePath.RelativeTo(commonRoot).LogicalPath;
                        relativePath = relativePath.TrimStart(new char[] { '\\' });
                    }
                }
                // The volume separator, any ?\ and any double backslash are removed before the
                // string becomes a relative path.
                return Path.FromRelativePath(relativePath.Replace(System.IO.Path.VolumeSeparatorChar.ToString(), String.Empty).Replace(@"?\", String.Empty).Replace(@"\\", String.Empty));
            }


            private bool backupDirExists(String dir)
            {
                // Rejects the current run's folder and folders that no longer exist; any exception
                // counts as not existing.
                try
                {
                    var dirComp = new Path.Component(dir);
                    return dirComp != new Path.Component(RuntimeInstance.BackupPath)
                        && System.IO.Directory.Exists(targetPath.Construct(dirComp).LogicalPath);
                }
                catch
                {
                    return false;
                }
            }

            private Maybe<String> getNewestDirectory(Path path)
            {
                // Returns the first directory the traverser yields other than the current run's
                // folder.
                foreach (var d in DiskUsage.GetMediaUsageTraverser(path).GetDirectories())
                {
                    if (d != new Path.Component(RuntimeInstance.BackupPath))
                        return d.Name;
                }
                return Maybe<String>.Nothing;
            }

            public void UpdateLastSuccessful(BackupReportStatus status)
            {
                // The stored BackupPath is what calcLinkDestRoot later looks up for this job.
                if (status == BackupReportStatus.Success || status == BackupReportStatus.MinorWarnings)
                    FileCopySettings.GetInstance().AddLastSuccessful(backupJobKey, RuntimeInstance.BackupPath);
            }

            public void SetupRuntimeInstance(RuntimeInstance ri, String jobName, String machineName, int sequenceNumber)
            {
                // Must run before anything reads RuntimeInstance: the destination root, catalogue
                // name and mirror detection all depend on it.
                RuntimeInstance = ri;
                BackupMethod = ri.Method;
                BackupMode = ri.Mode;

                this.EjectAfterBackup_Scheme = ri.EjectAfterBackup;
                this.JobName = jobName;
                this.MachineName = machineName;
                this.sequenceNumber = sequenceNumber;
            }

            public void SetupDiskUsageAccumulator()
            {
                // Mirror schemes pass false for the previous link root flag; other schemes pass
                // true.
                bool ifMirrorUsePrevLinkDestRoot = !IsMirrorScheme;
                diskUsageAccumulator = new DiskUsageAccumulator(GetDestinationRoot(), GetLinkDestRoot(), ifMirrorUsePrevLinkDestRoot);
            }

            public void SetupSelectionInstructions(FileProtectionSelectionsCollection origSelections, OpenFileSettings openFileSettings, IEmbeddedEngine[] embeddedEngines)
            {
                this.embeddedEngines = embeddedEngines;

                // Embedded engine selections are merged in, and network paths are removed when the
                // edition disallows them.
                FileSelections = origSelections.FileSelections;

                FileSelections emptyFileSelections = new FileSelections();

                foreach (IEmbeddedEngine engine in embeddedEngines)
                {
                    if (engine.RequiresExecution)
                    {
                        foreach (FileSelection fileSel in engine.GetMainJobFileSelections().Selections)
                        {
                            FileSelections.AddSelection(fileSel);
                        }
                    }
                }

                if (!EditionManager.NetworkSelectionsEnabled)
                    FileSelections.RemoveNetworkPathFileSelections();

                FileExclusionSelections = origSelections.FileExclusionSelections;

                // VSS selections may be wrapped to enable all writers and to select system state;
                // selections including files force full-path mode. Editions without VSS get an
                // empty selection set.
                if (EditionManager.VssEnabled)
                {
                    VssSelections = origSelections.VssSelections;
                    if (openFileSettings.EnableVssWriters)
                    {
                        VssSelections = new VssSelectionsEnableAllWriters(VssSelections);
                    }

                    if (origSelections.SystemSelections.SystemState)
                    {
                        VssSelections = new VssSelectionsSelectSystemState(VssSelections);
                    }

                    if (VssSelections.IncludeFiles)
                    {
                        useFullPath = true;
                    }
                }
                else
                {
                    VssSelections = new VssSelections();
                }
            }

            public void SetupHardware(BackupDestination destination, GenericMedium medium)
            {
                this.Destination = destination;
                this.Medium = medium;
                // Only destinations with a destination path are supported; any other destination
                // throws.
                if (destination is IBackupDestinationWithDestinationPath)
                {
                    String destinationPath = ((IBackupDestinationWithDestinationPath)destination).DestinationPath;
                    // Trailing backslashes are trimmed, so E:\Backups\ becomes E:\Backups.
                    destinationPath = destinationPath.TrimEnd(new char[] { '\\' });
                    targetPath = Path.FromString(destinationPath);

                    if (destination.InnerDestination is BackupDestinations.Portable.PortableDestination)
                        this.EjectAfterBackup_Destination = ((BackupDestinations.Portable.PortableDestination)destination.InnerDestination).EjectAfterBackup;
                    else
                        this.EjectAfterBackup_Destination = false;
                }
                else
                {
                    throw new Exception("The destination hardware is not supported by the File Replication engine...");
                }

                // A medium with a cache gets a local cache over the target directory, which finds
                // catalogues through getCatalogues.
                if (medium.HasCache)
                {
                    LocalBackupCache = new LocalBackupCacheForDirectory(medium.Cache, getCatalogues)
                    {
                        Directory = targetPath.LogicalPath
                    };
                }
            }

            public bool PerformCacheStartupCheck()
            {
                // The following works, as there is only one backupcache on any medium
                foreach (LocalBackupCacheForDirectory cache in LocalBackupCache)
                {
                    // Returns on the cache's first iteration: the process-check flag comes from
                    // its startup check, and the result is true when no old backup failed to
                    // delete. Without a cache the check passes.
                    CacheRequiresProcessCheck = cache.PerformStartupCheck(new Path.Component(RuntimeInstance.BackupPath));

                    return cache.UnsuccessfullyDeleted.Length == 0;

                }
                return true;
            }

            /// <summary>
            /// Starts at MinValue, so the first positive delta always triggers a process check.
            /// </summary>
            DateTime lastCacheCheck = DateTime.MinValue;

            public void CheckCache(long delta)
            {
                foreach (LocalBackupCacheForDirectory cache in LocalBackupCache)
                {
                    cache.AddToCurrentBackupDelta(delta);
                    // Every delta is added, but only growth can trigger a check, at most once per
                    // TimeBetweenChecks; with a five-minute interval, steady growth checks once
                    // every five minutes.
                    if (delta > 0)
                    {
                        DateTime now = DateTimeEx.UtcNow;
                        if (now - lastCacheCheck > cache.TimeBetweenChecks())
                        {
                            lastCacheCheck = now;
                            cache.PerformProcessCheck();
                        }
                    }
                }
            }

            public bool RequestMoreDiskSpace(ulong spaceRequired)
            {
                // The cache decides; with no cache the request is refused.
                foreach (LocalBackupCacheForDirectory cache in LocalBackupCache)
                {
                    return cache.RequestMoreDiskSpace(spaceRequired);
                }
                return false;
            }

            public Path CatalogueDirectory
            {
                get
                {
                    // The job's catalogue folder under the catalogues path from BasicPreferences.
                    return Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)backupJobKey;
                }
            }

            Path BackupCatalogueDirectory
            {
                get
                {
                    // The .catalogues folder inside the destination.
                    return targetPath.Construct((Path.Component)".catalogues");
                }
            }

            public String CatalogueName
            {
                get
                {
                    var name = RuntimeInstance.BackupPath;
                    // Mirror schemes have an empty BackupPath and use FileCatalogue.Mirror_Name.
                    return String.IsNullOrEmpty(name) ? FileCatalogue.FileCatalogue.Mirror_Name : name;
                }
            }

            bool IsMirrorScheme
            {
                get
                {
                    return String.IsNullOrEmpty(RuntimeInstance.BackupPath);
                }
            }

            FileCatalogue.FileCatalogue.MediumType CatalogueMedium
            {
                get
                {
                    // Fixed destinations are catalogued as Local, all others as USB_HDD.
                    if (Destination.InnerDestination is BackupDestinations.Fixed.FixedDestination)
                        return FileCatalogue.FileCatalogue.MediumType.Local;
                    else
                        return FileCatalogue.FileCatalogue.MediumType.USB_HDD;
                }
            }

            public String ExecutionKey { get; set; }

	        public bool Embedded { get; set; }

	        IEnumerable<Path> getCatalogues(Path.Component backupDir)
            {
                // Candidate catalogue files for a backup folder: name.bac in the job catalogue
                // folder, then in the destination's .catalogues folder, then name.bac.destination
                // in the job folder.
                Path.Component catName = (Path.Component)(backupDir.Name + ".bac");

                yield return CatalogueDirectory.Construct(catName);
                yield return BackupCatalogueDirectory.Construct(catName);

                Path.Component secondaryCatName = (Path.Component)(backupDir.Name + ".bac.destination");
                yield return CatalogueDirectory.Construct(secondaryCatName);
            }

            public Path CataloguePath
            {
                get
                {
                    // With BackupPath Set1 this is the job catalogue folder plus Set1.bac; mirrors
                    // use the mirror name.
                    return(CatalogueDirectory / (Path.Component)String.Format(@"{0}{1}", CatalogueName, ".bac"));
                }
            }

            public bool IgnoreInvalidSpaceDotSyntaxWarnings { get; set; }

            public FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions()
            {
                // Reads hardware, runtime instance and selections, so it must be called after all
                // three are set up; the destination catalogue is marked as ignored.
                var bi = new FileCatalogueBuilder.Instructions();
                bi.CatalogueName = CatalogueName;
                bi.CatalogueDirectory = CatalogueDirectory;
                bi.Medium = CatalogueMedium;
                bi.BackupFileName = new Path.Component(RuntimeInstance.BackupPath);
                bi.BackupPath = GetDestinationRoot();
                bi.BackupCatalogueDirectory = BackupCatalogueDirectory;
                bi.IsDestinationCatalogueIgnored = true;
                bi.DestinationContainer = new DestinationContainer(Destination, variables);
                bi.DriveInfoProvider = RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)GlobalSelections.GlobalSelections.Instance);
                bi.JobId = backupJobKey;
                bi.Label = RuntimeInstance.UI_CustomizedBackupLabel;
                bi.JobName = JobName;
                bi.ComputerName = MachineNameHelper.GetComputerName(MachineName);
                bi.MachineName = MachineName;
                bi.JobRunTime = RuntimeInstance.StartTime;
                bi.JobScheduleTime = RuntimeInstance.ScheduleTime;
                bi.BackupIsEncrypted = Destination is BackupDestinations.TrueCryptContainer;
                bi.HasSystemStateBackup = VssSelections.SystemStateSelected;
                bi.HasNtfsStreams = copyNTFSAttrsForThisBackup;

                foreach (var engine in embeddedEngines)
                {
                    // For an Exmerge engine that must run, the mailbox restore info is attached
                    // and its servers listed.
                    if (engine is EmbeddedExmergeEngine && engine.RequiresExecution)
                    {
                        bi.MailboxJobRestoreInfoXML = MailboxJobRestoreInfo.GetXmlStringFromJobKey(engine.JobKey);
						foreach (var mailboxJobRestoreInfoXml in bi.MailboxJobRestoreInfoXML)
						{
							var mailboxJobRestoreInfo = MailboxJobRestoreInfo.LoadFromSerializedData(mailboxJobRestoreInfoXml);
							bi.ExchangeServersBackedUp = mailboxJobRestoreInfo.Servers.Select(x => x.Server).ToList();
						}
					}
                }

                bi.CSVPaths = CSVCollection.GetAllCSVPaths();

                bi.SelectedPaths = FileSelections.CurrentSelections
                    .Cast<FileSelection>()
                    .Select(s =>
                    {
                        // Drive-only selections such as C: get a backslash so they parse as the
                        // root C:\.
                        var path = Path.FromString(s.Path.EndsWith(":") ? s.Path + "\\" : s.Path);
                        return path;
                    })
                    .ToList();

                bi.ExecutionKey = ExecutionKey;
				bi.Embedded = Embedded;
				bi.HasExchangeVss = HasExchange;
				bi.HasHyperVVss = HasHyperV;
                bi.IgnoreInvalidSpaceDotSyntaxWarnings = IgnoreInvalidSpaceDotSyntaxWarnings;
                return bi;
            }
            #endregion Creating the replicator tree
        }

		/// <summary>
		/// Holds each optional report section of a run; unset sections stay Nothing and are left
		/// out of the report.
		/// </summary>
		[Serializable]
		protected class Reports
		{
            /// <summary>
            /// Exists only once a destination check has been stored, since the DestinationCheck
            /// setter creates it.
            /// </summary>
            private Maybe<EmbeddedEnginesReportSectionsCollection> embeddedEnginesReports;

            public Maybe<DestinationCheckSection> DestinationCheck
            {
                get
                {
                    return destinationCheck;
                }
                set
                {
					// Assigning Nothing changes nothing; assigning a section stores it and starts
					// a new embedded report collection around it, dropping earlier embedded
					// sections.
					foreach (var destCheckSection in value)
                    {
                        destinationCheck = value;
                        embeddedEnginesReports = new EmbeddedEnginesReportSectionsCollection(destCheckSection);
                    }
                }
            }

            public Maybe<EmbeddedEnginesReportSectionsCollection> EmbeddedEnginesReports
            {
                get
                {
                    return embeddedEnginesReports;
                }
            }

			public Maybe<LicenseSection> LicenseSection = Maybe<LicenseSection>.Nothing;
			private Maybe<DestinationCheckSection> destinationCheck = Maybe<DestinationCheckSection>.Nothing;
			public Maybe<ExchangeCheckSection> ExchangeCheck = Maybe<ExchangeCheckSection>.Nothing;
            public Maybe<FileCopySection> FileCopySection = Maybe<FileCopySection>.Nothing;
			public Maybe<VssApplicationsSection> VssApplicationsSection = Maybe<VssApplicationsSection>.Nothing;
			public Maybe<HyperVSection> HyperVSection = Maybe<HyperVSection>.Nothing;
            public Maybe<DeleteOldBackupsSection> DeleteOldBackups = Maybe<DeleteOldBackupsSection>.Nothing;
            public Maybe<MediaUsageSection> MediaUsage = Maybe<MediaUsageSection>.Nothing;
            public Maybe<ExceptionSection> Exceptions = Maybe<ExceptionSection>.Nothing;
            public Maybe<RecoverySection> Recovery = Maybe<RecoverySection>.Nothing;
            public Maybe<RestoreSection> Restore = Maybe<RestoreSection>.Nothing;
			public Maybe<RestoreTestSection> RestoreTest = Maybe<RestoreTestSection>.Nothing;
			public Maybe<CryptoSafeGuardSection> CryptoSafeGuardSection = Maybe<CryptoSafeGuardSection>.Nothing;
			public Maybe<ForensicSection> ForensicSection = Maybe<ForensicSection>.Nothing;

            public void AddBackupCacheReport(BackupCache c)
            {
                // The first call creates the delete-old-backups section with Success; each cache
                // then adds its successful and failed deletions.
                if (DeleteOldBackups.IsEmpty)
                {
	                var dobs = new DeleteOldBackupsSection();
	                DeleteOldBackups = dobs;
					dobs.Status = BackupReportStatus.Success;
                }
                foreach (DeleteOldBackupsSection d in DeleteOldBackups)
                {
                    foreach (String s in c.SuccessfullyDeleted)
                    {
                        d.AddSuccessful(s);
                    }
                    foreach (String s in c.UnsuccessfullyDeleted)
                    {
                        d.AddUnsuccessful(s);
                    }
                }
            }

            public List<BackupReportSection> BackupReportSections
            {
                get
                {
                    // Order is fixed: exceptions, licence, Hyper-V, recovery and restore,
                    // destination check, Exchange, embedded engines, file copy, VSS applications,
                    // deletions, media usage, restore test, ransomware and forensics.
                    bool fileCopyCompleteSuccessOrWarning = false;

                    foreach (var fileCopySection in FileCopySection)
						fileCopyCompleteSuccessOrWarning =
							fileCopySection.Status == BackupReportStatus.Success ||
							fileCopySection.Status == BackupReportStatus.MinorWarnings;

					var sections = new List<BackupReportSection>();

                    foreach (var exceptionSection in Exceptions)
                        sections.Add(exceptionSection);

                    foreach (var licenseSection in LicenseSection)
                        sections.Add(licenseSection);

                    // Add into sections, there is no need to output hyperv section if there is nothing to report
                    foreach (var hyperVSection in HyperVSection)
                        sections.Add(hyperVSection);

                    // Recovery and restore sections appear only when the copy ended Success or
                    // MinorWarnings, and only when not empty.
                    if (fileCopyCompleteSuccessOrWarning)
                    {
                        foreach (var recoverySection in Recovery)
                        {
                            if (!recoverySection.IsEmpty)
                                sections.Add(recoverySection);
                        }
                        foreach (var restoreSection in Restore)
                        {
                            if (!restoreSection.IsEmpty)
                                sections.Add(restoreSection);
                        }
                    }

                    foreach (var destinationCheck in DestinationCheck)
                        sections.Add(destinationCheck);

                    foreach (var exchangeCheck in ExchangeCheck)
                        sections.Add(exchangeCheck);

                    foreach (var reportSectionsCollection in EmbeddedEnginesReports)
                        sections.AddRange(reportSectionsCollection.ReportSections);

                    foreach (var fileCopySection in FileCopySection)
                        sections.Add(fileCopySection);

					foreach (var vssAppsSection in VssApplicationsSection)
						if (!vssAppsSection.IsEmpty)
							sections.Add(vssAppsSection);

                    foreach (var deleteOldBackupsSection in DeleteOldBackups)
                        sections.Add(deleteOldBackupsSection);

					foreach (var mediaUsage in MediaUsage)
                        sections.Add(mediaUsage);

					foreach (var rt in RestoreTest)
						sections.Add(rt);

					foreach (var csgs in CryptoSafeGuardSection)
						sections.Add(csgs);

					foreach (var fs in ForensicSection)
						sections.Add(fs);

					return sections;

                }
            }
		}
	}
}
