/*
 * A hidden engine that runs a license check and, depending on configuration, a guest checkpoint
 * delete and a ransomware scan over the job's selections, instead of copying data. SetupEngine
 * must run first: it stores the job's runtime, destination, medium, selections and open-file
 * settings, derives the execution key and fills the step queue. CreateActivityTree then lets each
 * queued step set up its activity, and ExecuteWorkflow hands the same queue and activities to the
 * base class's step executor. Report sections sit in one lazily created reports object that the
 * license step, the image section and the scan section all share. Scan paths are the file
 * selections plus, in VSS mode, the paths that the selected writers require and the cluster shared
 * volume paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.CryptoSafeGuard;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Licensing;
using WelmeVio.Config;
using WelmeVio.Custom;
using WelmeVio.DependencyInjection;
using WelmeVio.Globalization;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;
using IDesign;

using Ninject;

using SystemDrawing = System.Drawing;

namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard {
    /// <summary>
    /// Per-run state lives in the NonSetting fields and is filled by SetupEngine. The serialization
    /// constructor fills none of it, so a deserialized engine also needs SetupEngine before it can
    /// build or run its workflow.
    /// </summary>
    [Serializable]
    [ClassSetting(section: ClassSectionType.FileSelections)]
    public class CryptoSafeGuardEngine : BackupEngine,
                                         IBackupEngine {
        /// <summary>
        /// Returned both as the UI name and as the IBackupEngine protection type name. The static
        /// constructor passes this type to LocalizedSettings.Load.
        /// </summary>
        [LocalizedSetting]
        public static string lsName = "CryptoSafeGuard™ Engine";

        [LocalizedSetting]
        public static string lsShortDescription = "CryptoSafeGuard™ Scanning Engine";

        [NonSetting]
        private EngineCapabilities _engineCapabilities = new CryptoSafeGuardEngineCapabilities();

        public static readonly Guid UnknownVolumeGuid = new Guid("c9c07234-ce53-49e1-8087-b61e928b4e14");

        [NonSetting] private BackupSchemes.RuntimeInstance _runtimeInstance;

        [NonSetting] private BackupDestination             _destination;

        [NonSetting] private GenericMedium                 _medium;

        [NonSetting] private CryptoSafeGuardEngineSelectionsCollection _selections;

        [NonSetting] private VolumeSelections _volumeSelections;

        [NonSetting] private OpenFileSettings _openFileSettings;

        [NonSetting] private SystemSelections _systemSelections;

        [NonSetting]
        private string _backupJobKey;

        [NonSetting]
        private string _backupJobName;

        [NonSetting]
        private int _backupJobSeqNumber;

        [NonSetting]
        private string _executionKey;

        /// <summary>
        /// Holds GenericStep delegates in the order SetupSteps enqueues them. CreateActivityTree
        /// and ExecuteWorkflow both walk it in that order.
        /// </summary>
        [NonSetting] private Queue mySteps = new Queue();

        /// <summary>
        /// Stays null until CreateActivityTree stores its root here; ExecuteWorkflow passes this
        /// same collection to the step executor.
        /// </summary>
        [NonSetting]
        private ActivityCollection myActivities;

        /// <summary>
        /// The reports object is created on first access through BackupReports, so every section
        /// accessor below shares a single instance.
        /// </summary>
        [NonSetting]
        private Lazy<CryptoSafeGuardEngineReports> reports =
            new Lazy<CryptoSafeGuardEngineReports>(() => new CryptoSafeGuardEngineReports());

        /// <summary>
        /// SetupEngine sets this flag again, so it holds whichever constructor built the engine.
        /// </summary>
        public CryptoSafeGuardEngine() {
            EnableParallelExecution = true;
        }

        static CryptoSafeGuardEngine() {
            LocalizedSettings.Load(typeof(CryptoSafeGuardEngine));
        }

        /// <summary>
        /// Defers entirely to the base class; field initializers still run, so the step queue and
        /// the lazy reports exist, but the job fields stay null until SetupEngine.
        /// </summary>
        public CryptoSafeGuardEngine(System.Runtime.Serialization.SerializationInfo info
                                   , System.Runtime.Serialization.StreamingContext  context) : base(info, context) { }

        public override BackupEngineType BackupEngineType {
            get { return BackupEngineType.CryptoScannerEngine; }
        }

        public override SystemDrawing.Image
        UI_GetSmallImage() {
            return SmallImage;
        }

        public override SystemDrawing.Image UI_GetMediumImage() {
            return WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType48.RansomewareEngine);
        }

        public override string UI_GetName() {
            return lsName;
        }

        public override string UI_GetShortDescription() {
            return lsShortDescription;
        }

        /// <summary>
        /// Both the 16 and 48 branches assign null, so every size gives null.
        /// </summary>
        public override SystemDrawing.Image UI_GetImage(int size) {
            SystemDrawing.Image returnValue = null;

            if (size == 16) {
                returnValue = null;
            } else if (size == 48) {
                returnValue = null;
            }

            return returnValue;
        }

        public override BackupDestination[] GetDestinations() {
            return new BackupDestination[] {new CryptoSafeGuardDestination(EngineCapabilities, this)};
        }

        public override AutosizingSettingContainer GetEngineControl() {
            return null;
        }

        /// <summary>
        /// Fails fast with a logged ApplicationException when the queue is empty, which means
        /// SetupEngine was not called. Otherwise it keeps the root for ExecuteWorkflow and sends
        /// SetupActivity to each step in queue order.
        /// </summary>
        public override void CreateActivityTree(ActivityCollection root, string key, string description) {
            LogMethodStart(root, key, description);

            if (mySteps.Count == 0) {
                var ex = new ApplicationException("CryptoSafeGuardEngine: CreateActivityTree was called without the engine having been set up. Call SetupEngine first.");
                LogUnhandledException("CAT", ex);
                throw ex;
            }

            myActivities = root;

            foreach (GenericStep step in mySteps) {
                step.Invoke(myActivities, StepCommand.SetupActivity);
            }

            LogMethodEnd();
        }

        public override SelectionsCollection CreateSelections() {
            return new CryptoSafeGuardEngineSelectionsCollection();
        }

        public override void ExecuteWorkflow(bool skip) {
            // The reports' exception list goes by reference so the base executor can add to it.
            // The ransomware unexpected-error condition is the one reported for failures it
            // catches.
            ExecuteWorkflowSteps(skip, myActivities, mySteps, BackupReporting.BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR, ref BackupReports.Exceptions);
        }

        public override void SetupEngine(BackupSchemes.RuntimeInstance         runtimeInstance
                                       , BackupDestination                     destination
                                       , GenericMedium                         medium
                                       , SelectionsCollection                  selections
                                       , OpenFileSettings                      openFileSettings
                                       , string                                backupJobKey
                                       , string                                backupJobName
                                       , int                                   backupJobSeqNumber) {

            LogMethodStart(runtimeInstance, destination, medium, selections, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);

            EnableParallelExecution = true;
            // Null settings fall back to VSS, which makes UseVss true and lets VssFiles add writer
            // paths to the scan.
            _openFileSettings = openFileSettings ?? new OpenFileSettings {OFM = BackupJobs.OpenFileManagerType.VSS};
            _runtimeInstance  = runtimeInstance;
            _destination      = destination;
            _medium           = medium;
            // Any other selections type makes this cast throw InvalidCastException. A null
            // selections passes the cast but fails on the next line.
            _selections       = (CryptoSafeGuardEngineSelectionsCollection)selections;
            _systemSelections = _selections.SystemSelections;
            _volumeSelections = _selections.VolumeSelections;
            _backupJobKey     = backupJobKey;
            _backupJobName    = backupJobName;
            _backupJobSeqNumber = backupJobSeqNumber;
            // Built from the same job key and sequence number that are stored above; the
            // ExecutionKey and SequenceNumber overrides return these values.
            _executionKey     = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;

            // Must follow the assignments, and it appends to the queue without clearing it.
            SetupSteps();

            // Runs after _backupJobKey is set, because UpdateUserSaveDate fetches the job by that
            // key.
            if (Software.Software.Instance.IsKamino) {
                UpdateUserSaveDate();
            }

            LogMethodEnd();
        }

        public override IEmbeddedEngine[] EmbeddedEngines {
            get { return new IEmbeddedEngine[0]; }
        }

        public override EngineCapabilities EngineCapabilities {
            get {
                return _engineCapabilities;
            }
        }

        public override BackupReportSection[] BackupReportSections {
            get {
                return BackupReports.BackupReportSections;
            }
        }

        public override bool IsElevatedRightsRequired { get { return true; } }

        public override bool IsExecuteHidden { get { return true; } }

        public override bool AbortBackupUponNetworkConnectionError {
            get {
                return true;
            }
        }

        /// <summary>
        /// Assignments are ignored; the getter always returns lsName.
        /// </summary>
        string IBackupEngine.ProtectionTypeName {
            get { return lsName; }
            set { /*Empty Setter*/ }
        }

        SystemDrawing.Image IBackupEngine.TitleImage {
            get { return null; }
            set { /*Empty Setter*/ }
        }

        /// <summary>
        /// Returns an empty array on each call, so no destination type is listed.
        /// </summary>
        ICollection<Type> IBackupEngine.SupportedDestinationTypes {
            get { return new Type[]{}; }
        }

        void IBackupEngine.OnFinalizingExecution() {
            // Empty Method
        }

        public static SystemDrawing.Image SmallImage {
            get {
                return WelmeVio.BA.Images.EngineImages.GetImage(WelmeVio.BA.Images.EngineImagesType.RansomewareEngine);
            }
        }

        /// <summary>
        /// Check the license for the engine type.
        /// </summary>
        /// <param name="allowTrial">if true, a trial license is accepted</param>
        /// <param name="dest">the destination we want an engine for</param>
        /// <returns>true, if the engine is licensed</returns>
        public override bool IsLicensed(bool allowTrial, BackupDestination dest) {
            // CryptoSafeGuard comes with the subscription (as the engines' own CryptoSafeGuard
            // check has it); allowTrial has no part in it.
            return BAProductManager.GetInstance().HasValidSubscription(true);
        }

        public override bool SupportsFilesAndFoldersForDestination(BackupDestinations.BackupDestination destination) {
            return false;
        }

        private CryptoSafeGuardEngineReports BackupReports {
            get {
                return reports.Value;
            }
        }

        /// <summary>
        /// The license check is always first. The checkpoint delete is added only when
        /// ProductConfig.CheckGuestCheckpoints is set, and the scan only when
        /// CryptoSafeGuardEnabled is true. With both false, the queue holds just the license check.
        /// </summary>
        private void SetupSteps() {
            mySteps.Enqueue(new GenericStep(StepLicenseCheck));
            if (ProductConfig.CheckGuestCheckpoints) {
                mySteps.Enqueue(new GenericStep(StepCheckpointDelete));
            }

            if (CryptoSafeGuardEnabled) {
                mySteps.Enqueue(new GenericStep(StepRansomwareScan));
            }
        }

        /// <summary>
        /// Fetches the job through the daemon proxy, stamps UserSaveDate with the current UTC time
        /// and writes the whole job back.
        /// </summary>
        void UpdateUserSaveDate() {
            var jobService = FlexibleBADaemonProxy.Instance.Jobs;
            //// Get current values.
            ////
            var job = jobService.FetchJob(_backupJobKey);

            job.UserSaveDate = DateTime.UtcNow;  // Update UserSave date to be considered when job executes via help mode so that Kami GUI gets refreshed.

            jobService.UpdateJob(job);
        }

        public override String BackupSubFolder {
            get {
                return BackupDestinations.BackupDestination.BackupSubFolder;
            }
        }

        /// <summary>
        /// Return instance of the licence report section. If null, then it will create an instance and return.
        /// </summary>
        private LicenseSection LicenseSection {
            // Creates the section on first use and stores it in the shared reports, so later
            // conditions land in the same section.
            get {
                if (BackupReports.LicenseSection == null) {
                    BackupReports.LicenseSection = new LicenseSection();
                }

                return BackupReports.LicenseSection;
            }
        }

        protected override DateTime CryptoSafeGuardIncrementalScanEpoch {
            get {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Only RunStep does any work. Any other command, including SetupActivity from
        /// CreateActivityTree, returns true at once.
        /// </summary>
        private bool
        StepLicenseCheck(ActivityCollection root
                       , StepCommand        stepCommand) {
            LogMethodStart(stepCommand);

            switch (stepCommand) {
                case StepCommand.RunStep:
                    break;

                default:
                    return true;
            }

            bool returnValue = true;

            //// test for valid license. if this fails, then we do not need to continue
            ////
            if (!IsLicensed(true, _destination)) {
                LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.RANSOMWARE_UNLICENSED, string.Empty, string.Empty));
                returnValue = false;
            }
            // check if warning timer is still active
            else if (BALicenseManager.GetInstance().IsWarningPeriodForSubscription()) {
                // A valid subscription in its warning period adds a MajorWarning but still returns
                // true. For example, a subscription in its warning period gives one warning and
                // true.
                LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.RANSOMWARE_EXPIRY_WARNING, string.Empty, string.Empty));
            }

            // Runs on every RunStep, whatever the outcome of the checks above.
            AddBackupCareLicenseWarnings(LicenseSection);

            LogMethodEnd(returnValue);

            return returnValue;
        }

        public override string JobName {
            get { return _backupJobName; }
        }

        protected override BackupReportSection CreateBackupReportSection() {
            // Created on first call and kept in the shared reports, so repeated calls return the
            // same section.
            if (BackupReports.Image == null) {
                BackupReports.Image = new ImageSection();
            }

            return BackupReports.Image;
        }

        /// <summary>
        /// The null-coalescing assignment creates the section once and stores it, and each later
        /// read returns that instance.
        /// </summary>
        public override CryptoSafeGuardSection CryptoSafeGuardSection =>
            BackupReports.CryptoSafeGuardSection ??
            (BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection());

        /// <summary>
        /// true if the engine should use vss files as a subset of the selections
        /// false if use selections as they were provided into engine
        /// </summary>
        private bool UseVss => _openFileSettings?.OFM == OpenFileManagerType.VSS;

        /// <summary>
        ///     The files from the VSS backup using Raw VSS
        /// </summary>
        public IEnumerable<string> VssFiles {
            // An iterator, so nothing runs until it is enumerated, and each new enumeration
            // queries the metadata and cluster again. It yields only when VSS is the open file
            // manager and the VSS selections are active and include files; otherwise it is empty.
            get {
                if (UseVss && _selections.VssSelections.HasActiveSelections && _selections.VssSelections.IncludeFiles) {
                    // Get the metadata collection
                    WriterMetadataCollection wmc = VssFactory.VssApplicationSupport.MetadataCollection;
                    IVssExpandedSelections selections = wmc.ExpandSelections(_selections.VssSelections);
                    foreach (var tPath in wmc.LookupRequiredPaths(selections)) {
                        yield return tPath;
                    }

                    // CSV's are weird because they don't show up until you enumerate the cluster database.
                    //
                    var csvs = new ClusterSharedVolumeCollection(_selections.VssSelections, wmc);
                    // Yields the logical path of each cluster shared volume found for the VSS
                    // selections, after the writer paths.
                    foreach (var backupVolume in csvs.GetAllCSVs()) {
                        yield return backupVolume.CSVPath.LogicalPath;
                    }
                }
            }
        }

        public override bool IsHiddenEngine { get { return true; } }

        public override bool PreventConcurrentRecoveryOrPasswordChange {
            get {
                return false;
            }
        }

        /// <summary>
        /// Combines the current file selections with VssFiles, passes the result to ToMinimumPaths
        /// and returns the LogicalPath of each remaining entry. Evaluation is deferred like
        /// VssFiles.
        /// </summary>
        protected override IEnumerable<string> PathsForRansomwareScan =>
            ToMinimumPaths(CombineAllPaths(_selections.FileSelections.CurrentSelections, VssFiles))
              .Select(x => x.LogicalPath);

        /// <summary>
        /// Resolved from the Ninject kernel on every access rather than cached.
        /// </summary>
        protected override IDetectorService DetectorService => NinjectKernel.Instance.Get<IDetectorService>();

        protected override IVssBackupSelections VssSelections => _selections.VssSelections;

        protected override String ExecutionKey {
            get {
                return _executionKey;
            }
        }

        protected override int SequenceNumber {
            get {
                return _backupJobSeqNumber;
            }
        }

        /// <summary>
        /// Uses the destination stored by SetupEngine, so reading it before setup passes null.
        /// </summary>
        protected override String ForensicsPathDestination {
            get {
                return GetForensicsPathDestination(_destination);
            }
        }
    }
}
