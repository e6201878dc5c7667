using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupEngines.WinImage.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WinImage;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;
using MountToolLib.Mountables;
using Ninject;
using Activity = WelmeVio.Activities.Activity;
using OperatingSystem = WelmeVio.BA.WinImage.OperatingSystem;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    /// <summary>
    /// Image backup through the operating system's own image tool (wbadmin): the selected
    /// volumes, or files and VSS applications where the destination takes them, go to the
    /// destination as VHD images, and a file catalogue of the image is made after the backup.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BackupEngine)]
    public partial class WinImageEngine
    {
        [LocalizedSetting]
        private static string lsName = "Imaging";

        [LocalizedSetting]
        private static string lsShortDescription = "Image backup of whole volumes, system state and applications using Windows Server Backup";

        [LocalizedSetting]
        internal static string lsCSVBackup = "Back up virtual machines on cluster shared volumes";

        [Setting]
        private bool fullVSSMode = false;
        [Setting]
        private bool useUnboundedShadowStorage = false;
        [Setting]
        private bool keepBackupsEnabled = false;
        [Setting]
        private int numberOfBackupsToKeep = 10;
        [Setting]
        private bool createFullCatalogue = true;
        /// <summary>
        /// Copies the virtual machines on cluster shared volumes, which the image can't hold.
        /// </summary>
        [Setting]
        private EmbeddedFileCopyEngine csvFileCopyEngine = new EmbeddedFileCopyEngine();

        [NonSetting]
        private string executionKey;
        [NonSetting]
        protected Instructions instructions;
        [NonSetting]
        private Queue<GenericStep> mySteps;
        [NonSetting]
        private ActivityCollection myActivities;
        [NonSetting]
        private Lazy<Reports> reports = new Lazy<Reports>(() => new Reports());

        // State of the catalogue step, filled as the step goes.
        [NonSetting]
        private Path vhdDirectory = Path.Empty;
        [NonSetting]
        private string catalogueName = string.Empty;
        [NonSetting]
        private Path originalRootPath = Path.Empty;
        [NonSetting]
        private bool avoidFullCatalogueDueToPossibleHang;
        [NonSetting]
        private bool createdCatalogue;
        [NonSetting]
        private bool downgradedToShortCatalogue;
        [NonSetting]
        private List<string> listBackupVersions = new List<string>();
        [NonSetting]
        private List<IVssSnapshotProperties> mostRecentVssSnapshot = new List<IVssSnapshotProperties>();
        [NonSetting]
        private string[] nonRecursiveIncludePaths;

        public WinImageEngine()
        {
        }

        public WinImageEngine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static WinImageEngine()
        {
            StaticSettings.Load(typeof(WinImageEngine));
        }

        #region Settings

        /// <summary>
        /// A full VSS backup (the applications truncate their logs) rather than a copy backup.
        /// </summary>
        public bool FullVSSMode
        {
            get { return this.fullVSSMode; }
            set { this.fullVSSMode = value; }
        }

        public bool UseUnboundedShadowStorage
        {
            get { return this.useUnboundedShadowStorage; }
            set { this.useUnboundedShadowStorage = value; }
        }

        /// <summary>
        /// With this on, the versions beyond NumberOfBackupsToKeep are deleted after each backup.
        /// </summary>
        public bool KeepBackupsEnabled
        {
            get { return this.keepBackupsEnabled; }
            set { this.keepBackupsEnabled = value; }
        }

        public int NumberOfBackupsToKeep
        {
            get { return this.numberOfBackupsToKeep; }
            set { this.numberOfBackupsToKeep = value; }
        }

        /// <summary>
        /// A full catalogue mounts each volume's VHD and lists its files; it is not tried where
        /// mounting may hang the machine, and then the short catalogue (the live volumes) is made.
        /// </summary>
        private bool CreateFullCatalogue
        {
            get { return this.createFullCatalogue && !this.avoidFullCatalogueDueToPossibleHang; }
        }

        private bool VSSSnapshotFound { get; set; }

        #endregion

        #region Reports

        private Reports BackupReports
        {
            get { return this.reports.Value; }
        }

        private LicenseSection LicenseSection
        {
            get
            {
                if (this.BackupReports.LicenseSection == null)
                    this.BackupReports.LicenseSection = new LicenseSection();
                return this.BackupReports.LicenseSection;
            }
        }

        protected override BackupReportSection CreateBackupReportSection()
        {
            if (this.BackupReports.Image == null)
                this.BackupReports.Image = new ImageSection();
            return this.BackupReports.Image;
        }

        public override BackupReportSection[] BackupReportSections
        {
            get { return this.BackupReports.BackupReportSections.ToArray(); }
        }

        public override CryptoSafeGuardSection CryptoSafeGuardSection
        {
            get
            {
                if (this.BackupReports.CryptoSafeGuardSection == null)
                    this.BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection();
                return this.BackupReports.CryptoSafeGuardSection;
            }
        }

        public override ForensicSection ForensicSection
        {
            get
            {
                if (this.BackupReports.ForensicSection == null)
                    this.BackupReports.ForensicSection = new ForensicSection();
                return this.BackupReports.ForensicSection;
            }
        }

        /// <summary>
        /// A later run of the same report period takes the place of the earlier one: its image
        /// sections replace those of the main report.
        /// </summary>
        public BackupReport CollateReport(BackupReport mainReport, BackupReport reportToCollate)
        {
            IList<ImageSection> images = reportToCollate.GetSections<ImageSection>();
            if (images.Count > 0)
                mainReport.ReplaceSections(images);
            return mainReport;
        }

        #endregion

        #region Engine description

        public override BackupEngineType BackupEngineType => BackupEngineType.WinImageEngine;

        public override EngineCapabilities EngineCapabilities => new WinImageEngineCapabilities();

        public override SelectionsCollection CreateSelections()
        {
            return new WinImageEngineSelectionsCollection();
        }

        public override IEmbeddedEngine[] EmbeddedEngines
        {
            get
            {
                if (this.csvFileCopyEngine == null)
                    this.csvFileCopyEngine = new EmbeddedFileCopyEngine();
                return new IEmbeddedEngine[] { this.csvFileCopyEngine };
            }
        }

        /// <summary>
        /// wbadmin runs only with administrator rights.
        /// </summary>
        public override bool IsElevatedRightsRequired => true;

        public override bool IsExecuteHidden => false;

        public override bool IsLicensed(bool allowTrial, BackupDestination dest)
        {
            return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.ERImagingClassic);
        }

        /// <summary>
        /// The places wbadmin can write an image to; iSCSI only where the initiator is installed.
        /// </summary>
        public override BackupDestination[] GetDestinations()
        {
            List<BackupDestination> dests = new List<BackupDestination>();
            dests.Add(new BackupDestinations.Portable.HardDrivePoolForImaging(EngineCapabilities, this));
            dests.Add(new LocalDriveForImaging(EngineCapabilities, this));
            dests.Add(new NASForImaging(EngineCapabilities, this));
            if (ISCSI.IsServiceInstalled())
                dests.Add(new ISCSIForImaging(EngineCapabilities, this));
            return dests.ToArray();
        }

        public override string JobName
        {
            get { return this.instructions.JobName; }
        }

        protected override IDetectorService DetectorService
        {
            get { return NinjectKernel.Instance.Get<IDetectorService>(); }
        }

        protected override IVssBackupSelections VssSelections
        {
            get { return this.instructions.VssSelections; }
        }

        protected override string ExecutionKey
        {
            get { return this.executionKey; }
        }

        protected override int SequenceNumber
        {
            get { return this.instructions.SequenceNumber; }
        }

        protected override string ForensicsPathDestination
        {
            get { return this.GetForensicsPathDestination(this.instructions.Destination); }
        }

        public override string UI_GetShortDescription()
        {
            return lsShortDescription;
        }

        public override string UI_GetName()
        {
            return lsName;
        }

        public override Image UI_GetSmallImage()
        {
            return EngineImages.GetImage(EngineImagesType.WinImage);
        }

        public override Image UI_GetMediumImage()
        {
            return MenuImages.GetImage(MenuImagesType48.SystemProtection);
        }

        public ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination destination)
        {
            return new ExpandableSettingControl[] { new ImagingStorageControl(this, destination) };
        }

        public SettingContainer UI_GetDestinationWizardControl(BackupDestination destination)
        {
            return new ImagingStorageControlForWizard(this, destination);
        }

        #endregion

        #region Setup and workflow

        /// <summary>
        /// Selections come before the hardware: the destination decides whether files and
        /// folders can be imaged. The queue order is the order the steps run in.
        /// </summary>
        public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
        {
            this.LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);

            this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
            this.instructions = new Instructions(this, backupJobKey);
            this.instructions.Destination = destination;
            this.instructions.SetupRuntimeInstance(instance, backupJobName, backupJobSeqNumber);
            this.instructions.SetupSelectionInstructions(selectionsCollection, this, this.EmbeddedEngines);
            this.instructions.SetupHardware(destination, medium, this.FullVSSMode);

            this.mySteps = new Queue<GenericStep>();
            this.mySteps.Enqueue(this.StepLicenseCheck);
            if (this.IsForensicDataCollectionEnabled)
                this.mySteps.Enqueue(this.StepCollectForensics);
            if (this.CryptoSafeGuardEnabled)
                this.mySteps.Enqueue(this.StepRansomwareScan);
            if (this.instructions.Destination.Actions.SupportsDestinationCheck)
                this.mySteps.Enqueue(this.StepDestinationCheck);
            bool embeddedToRun = false;
            foreach (IEmbeddedEngine embeddedEngine in this.EmbeddedEngines)
            {
                if (embeddedEngine.RequiresExecution)
                {
                    this.mySteps.Enqueue(this.GetEmbeddedEngineStep(embeddedEngine));
                    embeddedToRun = true;
                }
            }
            this.mySteps.Enqueue(this.StepPerformBackup);
            if (this.KeepBackupsEnabled)
                this.mySteps.Enqueue(this.StepDeleteOldBackups);
            this.mySteps.Enqueue(this.StepCreateFileCatalogue);
            if (embeddedToRun)
                this.mySteps.Enqueue(this.StepCleanupEmbedded);
            if (this.IsForensicDataCollectionEnabled)
                this.mySteps.Enqueue(this.StepCopyForensicsToDestination);

            this.LogMethodEnd();
        }

        public override void CreateActivityTree(ActivityCollection root, string key, string description)
        {
            this.LogMethodStart(root, key, description);
            if (this.instructions == null)
            {
                Exception exception = new ApplicationException("WinImageEngine: CreateActivityTree was called without the engine having been setup. Call SetupEngine first.");
                LogUnhandledException("CAT", exception);
                throw exception;
            }

            this.myActivities = root;
            foreach (GenericStep step in this.mySteps)
                step(this.myActivities, StepCommand.SetupActivity);
            this.LogMethodEnd();
        }

        public override void ExecuteWorkflow(bool skip)
        {
            Queue skipSteps = new Queue(this.mySteps);
            ExceptionSection exception = null;
            base.ExecuteWorkflowSteps(skip, this.myActivities, skipSteps, BackupConditionEnum.UNHANDLED_EXCEPTION_WINIMAGE_ENGINE, ref exception);
            if (exception != null)
                this.BackupReports.Exceptions = exception;
        }

        /// <summary>
        /// The returned step reports false once the embedded engine has completed, and true
        /// otherwise.
        /// </summary>
        private GenericStep GetEmbeddedEngineStep(IEmbeddedEngine engine)
        {
            return delegate(ActivityCollection root, StepCommand command)
            {
                bool completed = false;
                switch (command)
                {
                    case StepCommand.SetupActivity:
                        engine.SetupEngine(root, this.instructions);
                        break;
                    case StepCommand.SkipStep:
                        engine.Skip(root);
                        break;
                    case StepCommand.RunStep:
                        BackupReportSection[] result = engine.Execute(root, out completed);
                        this.BackupReports.EmbeddedEnginesReports.AddBackupReportSections(result);
                        break;
                }
                return !completed;
            };
        }

        private bool StepCleanupEmbedded(ActivityCollection root, StepCommand stepCommand)
        {
            this.LogMethodStart();
            if (stepCommand == StepCommand.RunStep)
            {
                foreach (IEmbeddedEngine engine in this.EmbeddedEngines)
                {
                    if (engine.RequiresExecution)
                        engine.CleanupEmbedded();
                }
            }
            this.LogMethodEnd(true);
            return true;
        }

        protected bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
        {
            this.LogMethodStart();
            if (stepCommand != StepCommand.RunStep)
                return true;

            BackupConditionEnum errorCode;
            if (!this.DoLicenseCheck(this.instructions.Destination, BACapabilities.ERImagingClassic, BackupConditionEnum.LICENSE_MISSING_WINIMAGE_ENGINE, BackupConditionEnum.LICENSE_NOT_AVAILABLE_WINIMAGE_ENGINE, out errorCode))
            {
                this.LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, errorCode, string.Empty, string.Empty));
                this.LogMethodEnd(false);
                return false;
            }

            this.AddBackupCareLicenseWarnings(this.LicenseSection);
            this.LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// The destination's own check joins the conditions the selections raised during setup.
        /// </summary>
        protected bool StepDestinationCheck(ActivityCollection root, StepCommand stepCommand)
        {
            this.LogMethodStart();
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic("StepCheckDestination", WinImageEngineSteps.CheckingDestination);
                this.LogMethodEnd(true);
                return true;
            }

            Activity activity = root["StepCheckDestination"];
            if (stepCommand == StepCommand.SkipStep)
            {
                activity.Skip();
                this.LogMethodEnd(true);
                return true;
            }

            activity.Start();
            DestinationCheckSection check = this.instructions.Destination.Actions.DestinationCheck(new DestinationCheckArgs(this.instructions.Medium, this.instructions.BackupMode));
            DestinationCheckSection report = this.BackupReports.DestinationCheck;
            report.AddConditions(check.Conditions);
            if (report.Status < check.Status)
                report.Status = check.Status;
            bool destinationCheckOkay = report.Status < BackupReportStatus.Errors;
            this.FinaliseActivity(activity, report.Status);
            this.LogMethodEnd(destinationCheckOkay);
            return destinationCheckOkay;
        }

        /// <summary>
        /// Runs wbadmin with what the instructions name; the parser of its output fills the image
        /// section.
        /// </summary>
        protected override bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
        {
            this.LogMethodStart();
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic("StepPerformBackup", WinImageEngineSteps.PerformBackup);
                this.LogMethodEnd(true);
                return true;
            }

            Activity activity = root["StepPerformBackup"];
            if (stepCommand == StepCommand.SkipStep)
            {
                activity.Skip();
                this.LogMethodEnd(true);
                return true;
            }

            activity.Start();
            ImageSection section = (ImageSection)this.CreateBackupReportSection();
            if (!WbadminWrapper.IsInstalled())
            {
                section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.WINIMAGE_NOT_INSTALLED, string.Empty, this.LogCategory.Category));
                this.FinaliseActivity(activity, section.Status);
                this.LogMethodEnd(false);
                return false;
            }

            this.nonRecursiveIncludePaths = this.instructions.NonrecursiveIncludePaths;
            section.AddConditions(this.instructions.MissingIncludeConditions);

            WbadminWrapper wrapper = new WbadminWrapper(OperatingSystem.Autodetect, null, this.executionKey);
            wrapper.Backup(
                this.instructions.targetPath,
                this.instructions.SourcePaths,
                this.instructions.ExcludePaths,
                this.nonRecursiveIncludePaths,
                this.instructions.NonrecursiveExcludePatterns,
                this.instructions.VirtualMachineIDs,
                this.instructions.OpenFileSettings.VssBackupType == VssBackupType.VSS_BT_FULL,
                this.instructions.AllCritical,
                this.instructions.SystemState,
                new BackupHistoryManagementSettings(),
                this.MachineName,
                this.TargetCapacity,
                section);

            // The snapshot wbadmin leaves on the destination is the newest one; the catalogue
            // step falls back to it when the version names none.
            this.mostRecentVssSnapshot.Clear();
            IVssSnapshotProperties snapshot = WelmeVio.BA.WinImage.VssApplicationSupport.GetMostRecentSnapshot();
            if (snapshot != null)
                this.mostRecentVssSnapshot.Add(snapshot);

            bool success = section.Status < BackupReportStatus.Errors;
            this.FinaliseActivity(activity, section.Status);
            this.LogMethodEnd(success);
            return success;
        }

        /// <summary>
        /// Keeps the newest NumberOfBackupsToKeep versions on the destination.
        /// </summary>
        protected bool StepDeleteOldBackups(ActivityCollection root, StepCommand stepCommand)
        {
            this.LogMethodStart();
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic("StepDeleteOldBackups", WinImageEngineSteps.DeleteOldBackups);
                this.LogMethodEnd(true);
                return true;
            }

            Activity activity = root["StepDeleteOldBackups"];
            activity.Start();
            if (stepCommand == StepCommand.SkipStep)
            {
                activity.End(ActivityStatus.Skipped);
                this.LogMethodEnd(true);
                return true;
            }

            WbadminWrapper wrapper = new WbadminWrapper(OperatingSystem.Autodetect, null, this.executionKey);
            bool deleted = wrapper.DeleteBackups(this.instructions.targetPath, this.MachineName, this.NumberOfBackupsToKeep);
            if (!deleted)
                this.LogEvent(EventLevel.Warning, string.Format("Old image backups in '{0}' could not be deleted", this.instructions.targetPath));
            activity.End(deleted ? ActivityStatus.Success : ActivityStatus.Error);
            this.LogMethodEnd(deleted);
            return true;
        }

        /// <summary>
        /// The size of the destination volume; wbadmin's shadow storage is measured against it.
        /// Zero where the size can't be read.
        /// </summary>
        private ulong TargetCapacity
        {
            get
            {
                try
                {
                    return (ulong)new System.IO.DriveInfo(this.instructions.targetPath).TotalSize;
                }
                catch (Exception ex)
                {
                    this.LogEvent(EventLevel.Debug, string.Format("Capacity of '{0}' not read: {1}", this.instructions.targetPath, ex.Message));
                    return 0;
                }
            }
        }

        #endregion

        #region Catalogue helpers

        /// <summary>
        /// Where wbadmin keeps this machine's backups on the destination.
        /// </summary>
        private Path BackupBaseDirectory
        {
            get { return Path.FromString(this.instructions.targetPath) / (Path.Component)"WindowsImageBackup" / (Path.Component)this.MachineName; }
        }

        /// <summary>
        /// The local folder of this job's catalogues.
        /// </summary>
        private Path CatalogueDirectory
        {
            get { return Path.FromString(BasicPreferences.GetInstance().CataloguesPath).Construct((Path.Component)this.instructions.Key); }
        }

        /// <summary>
        /// The copy of the catalogues kept beside the backups on the destination.
        /// </summary>
        private Path BackupCatalogueDirectory
        {
            get { return Path.FromString(this.instructions.targetPath) / (Path.Component)".catalogues"; }
        }

        private FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions()
        {
            FileCatalogueBuilder.Instructions result = new FileCatalogueBuilder.Instructions();
            result.CatalogueName = this.catalogueName;
            result.CatalogueDirectory = this.CatalogueDirectory;
            result.Medium = FileCatalogue.FileCatalogue.MediumType.WinImage;
            result.BackupFileName = new Path.Component(this.catalogueName);
            result.BackupPath = Maybe<ICygwinPath>.Just(this.BackupBaseDirectory);
            result.BackupCatalogueDirectory = Maybe<ICygwinPath>.Just(this.BackupCatalogueDirectory);
            result.JobId = this.instructions.Key;
            result.Label = this.instructions.RuntimeInstance.UI_CustomizedBackupLabel;
            result.JobName = this.instructions.JobName;
            result.ComputerName = this.MachineName;
            result.MachineName = this.MachineName;
            result.JobRunTime = this.instructions.RuntimeInstance.StartTime;
            result.HasSystemStateBackup = this.instructions.SystemState;
            return result;
        }

        /// <summary>
        /// The newest version wbadmin lists for this machine on the destination; every listed
        /// version is kept in listBackupVersions, so catalogues of deleted versions can go.
        /// </summary>
        private BackupVersion GetLastVersion()
        {
            WbadminWrapper wrapper = new WbadminWrapper(OperatingSystem.Autodetect, null, this.executionKey);
            BackupVersion[] versions = wrapper.GetVersions(this.instructions.targetPath, this.MachineName);
            this.listBackupVersions = versions.Select(v => v.VersionID).ToList();
            return versions.Length == 0 ? null : versions[versions.Length - 1];
        }

        private WinImageBackupVolumes GetBackedupVolumes(BackupVersion version)
        {
            WbadminWrapper wrapper = new WbadminWrapper(OperatingSystem.Autodetect, null, this.executionKey);
            bool successful;
            string log = wrapper.GetItems(version, out successful);
            if (!successful)
                throw new WbadminGetBackupVolumesException(string.Format("Cannot list the volumes of backup version '{0}'.", version.VersionID), null);
            return new GetItemsParser(OperatingSystem.Autodetect).ParseLogForCatalogue(log);
        }

        private VssSnapshotProperties GetVSSSnapshot(Guid snapshotId)
        {
            return WelmeVio.BA.WinImage.VssApplicationSupport.DetectFromImageBackup(snapshotId) as VssSnapshotProperties;
        }

        /// <summary>
        /// Mounts a volume image read only. With a snapshot the image is read from the shadow copy
        /// of the destination taken with the backup, so later backups can't change it meanwhile.
        /// </summary>
        private MountableDrive MountVHD(string vhdPath, Maybe<Guid> snapshotId, bool allowNoPartitions)
        {
            string path = vhdPath;
            foreach (Guid id in snapshotId)
            {
                IVssSnapshotProperties snapshot = WelmeVio.BA.WinImage.VssApplicationSupport.DetectFromImageBackup(id);
                if (snapshot != null)
                {
                    Path vhd = Path.FromString(vhdPath);
                    path = vhd.Reparent(vhd.VolumeRoot, Path.FromString(snapshot.SnapshotDeviceObject)).LogicalPath;
                }
            }

            MountableDrive drive = new MountableDrive(path);
            drive.Mount(true, allowNoPartitions);
            return drive;
        }

        private void UnmountVHD(MountableDrive drive, bool force)
        {
            drive.Unmount(force);
        }

        private void SaveVssMetadata(VssMetadataProvider provider, IVssMetadataSaver saver)
        {
            saver.HasSystemStateBackup = provider.HasSystemStateBackup;
            saver.SaveBackupDocument(provider.BackupDocumentXml);
            foreach (KeyValuePair<Guid, string> writer in provider.WriterMetadataXmlDictionary)
                saver.SaveWriterMetadata(writer.Key, writer.Value);
        }

        /// <summary>
        /// Each participating writer and each selected component goes to the VSS applications
        /// section: a component whose files all lie on backed up volumes is reported backed up,
        /// one with some of them Some, one with none None.
        /// </summary>
        private void CreateVssApplicationsReportSection(VssMetadataProvider provider, WinImageBackupVolumes backedupVolumes)
        {
            if (!this.instructions.VssSelections.HasActiveSelections)
                return;

            var volumes = new List<Path>();
            foreach (WinImageBackupVolumeInfo volume in backedupVolumes.GetAllVolumes())
            {
                if (volume.DriveLetter != null && volume.DriveLetter != DriveLetter.None)
                    volumes.Add(Path.FromDriveLetter(volume.DriveLetter, true));
            }

            VssApplicationsSection section = new VssApplicationsSection(provider.HasSystemStateBackup);
            foreach (WriterMetadata writer in this.instructions.ParticipatingVssWriters)
                section.AddWriter(writer.WriterId, writer.WriterName, writer.IsSystemStateWriter);

            foreach (WriterMetadata.Component component in WelmeVio.Replicator.VssFactory.VssApplicationSupport.MetadataCollection.Components)
            {
                if (!this.instructions.VssExpandedSelections.IsComponentSelected(component))
                    continue;
                int files = 0;
                int onImage = 0;
                foreach (WriterMetadata.FileDesc file in component.AllFiles)
                {
                    files++;
                    Path root = Path.FromString(file.Path).VolumeRoot;
                    if (volumes.Contains(root))
                        onImage++;
                }
                VssSuccessStatus status = onImage == files ? VssSuccessStatus.All : (onImage == 0 ? VssSuccessStatus.None : VssSuccessStatus.Some);
                section.AddComponent(component, status);
            }

            this.BackupReports.VssApplications = section;
        }

        #endregion
    }
}
