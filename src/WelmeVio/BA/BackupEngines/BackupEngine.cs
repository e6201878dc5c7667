/*
 * Abstract base for backup engines. Subclasses build the activity tree and run the workflow, and
 * this class supplies the shared workflow steps, the license and VSS reporting helpers, and the
 * mapping from report statuses to activity statuses. ExecuteWorkflowSteps drives a queue of step
 * delegates. Each step method handles a SetupActivity command that registers its activity, a
 * RunStep command that does the work, and a SkipStep command that records the step as skipped. The
 * ransomware scan runs through StepRansomwareScan, RansomwareScan, PerformScan,
 * RansomwareScanWorker and Detect in that order, and its outcome is written to the
 * CryptoSafeGuardSection, the per-job grace period settings and the product-wide job status. Steps
 * share state through instance fields: the scan status and cancellation source exist only during a
 * scan, PathsToScan collects mounted guest volumes, and StepCollectForensics sets the forensic
 * aggregator that later steps read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.Activities;
using Activity = WelmeVio.Activities.Activity;
using WelmeVio.Settings;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Validation;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.RecoverAssist;
using WelmeVio.Replicator;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.BA.SMS;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.ForensicData;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Utils;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Common.Events;
using Path = WelmeVio.Traverser.Path;
using EventLog = WelmeVio.Logging.EventLog;
using WelmeVio.Logging;
using WelmeVio.Collections;
using WelmeVio.Diagnostics;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// The runtime fields below (scan status, cancellation source, forensic aggregator, watchdog)
    /// are not set by either constructor. The workflow steps assign them, so a member that reads
    /// them only works after the step that sets them has run.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Relaxed)]
    public abstract class BackupEngine : SettingsBase, IWorkflowWithSkip, IWorkflow, INetOnlyID, IHowExecuteOptions, ICanRequestProtectorAccess, IMachineNameJobKey, ILogCategory
    {
        /// <summary>
        /// Folder name that GetForensicsPathDestination appends to a destination path to form the
        /// place where forensic data is copied.
        /// </summary>
        [StaticSetting]
        private const string forensicsFolderName = ".forensics";
        
        /// <summary>
        /// The static constructor passes this type to StaticSettings.Load, so the values written on
        /// these static fields are only their starting values.
        /// </summary>
        [StaticSetting]
        public static string nBackupFilename = "BACKUP_FILENAME";

        /// <summary>
        /// Default for IsFullUserEnvironmentRequired. Engines that do not override that property
        /// return whatever this field holds.
        /// </summary>
        [StaticSetting]
        private static bool ForceFullUserEnvironment = false;

        [LocalizedSetting]
        public static string dBackupFilename = "Backup Filename";

        /// <summary>
        /// Extra text attached to the critical BLOCKED_BECAUSE_OF_RANSOMWARE condition that
        /// RansomwareScan adds while the product-wide job status is CriticalBackup.
        /// </summary>
        [LocalizedSetting]
        protected static string lsRansomwareSuspendedAdditionalInfo = "No backup jobs will be executed until \"Suspended\" mode is cleared";

        [LocalizedSetting]
        public static string sBackupFilename = "c:\\local directory\\2012-10-27.bak";

        /// <summary>
        /// Takes two placeholders, the snapshot's element name and the guest's element name. Each
        /// falls back to lsUnknown when null, and the result is used when a guest checkpoint cannot
        /// be deleted after a scan.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2)]
        public static string lsSnapshotFromGuest = "Snapshot '{0}' from guest '{1}'";

        /// <summary>
        /// Message for the critical VSS_INSUFFICIENT_SPACE condition that
        /// GetBackupConditionForSnapshotExceptionAndLog builds for one specific snapshot error
        /// code.
        /// </summary>
        [LocalizedSetting]
        public static string lsInsufficientVSSStorageSpaceonSourceVolume = "One or more source volumes has insufficient space for Shadow Copy Storage.";

        /// <summary>
        /// Takes one placeholder, which receives the list of source volumes whose shadow copy
        /// disappeared.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
        protected static string lsVssSnapshotDeletedDuringBackup = "Volume Shadow Copy for the following source volume(s) was deleted during backup: {0}. This is commonly caused by insufficient shadow copy storage space. Increase the limit with: vssadmin resize shadowstorage /for=<volume> /on=<volume> /maxsize=<size>";

        /// <summary>
        /// Fallback text used when no VSS name can be matched to a mounted VHD, and when a snapshot
        /// or guest name is null in the checkpoint deletion condition.
        /// </summary>
        [LocalizedSetting]
        protected static string lsUnknown = "Unknown";
        /// <summary>
        /// Heading for the list of offending paths that AddInvalidSpaceDotSyntaxWarningToLogSection
        /// writes into a log section. It is followed by a colon, and by the truncation note first
        /// when the list is partial.
        /// </summary>
        [LocalizedSetting]
        private static string lsInvalidSpaceDotSyntaxMessage = "Here is a list of paths with invalid space/dot syntax. If you are confident they restore correctly then you can hide the warning in the job settings. Otherwise rename the files or exclude them from the job";
        [LocalizedSetting]
        private static string lsInvalidSpaceDotSyntaxResultIsPartial = "(list truncated for brevity)";
        /// <summary>
        /// Text of the condition added alongside that log list.
        /// </summary>
        [LocalizedSetting]
        protected static string lsInvalidSpaceDotSyntaxWarning = "Files with unsupported space/dot syntax have been backed up but may not be recoverable, see the Log below for more details.";

        /// <summary>
        /// Matched by GetEmbeddedEngine and passed as a string to CryptoSafeGuardStatus, so each
        /// concrete engine must report a stable type.
        /// </summary>
        public abstract BackupEngineType BackupEngineType { get; }

        // Report

        /// <summary>Create report. </summary>
        protected abstract BackupReportSection CreateBackupReportSection();

        #region IWorkflow Members
        /// <summary>
        /// Starts as the unassigned key from the constructor. Assigning through JobKey also pushes
        /// the value into every embedded engine.
        /// </summary>
        [SettingAttribute]
        private string jobKey;

        [SettingAttribute]
        private bool enableParallelExecution = false;

        /// <summary>
        /// The RestoreTestOptions getter recreates this object whenever the field is null, so
        /// callers never see null.
        /// </summary>
        [SettingAttribute]
        private BackupJobs.RestoreTestOptions restoreTestOptions = new BackupJobs.RestoreTestOptions();

        /// <summary>
        /// Created afresh by StepRansomwareScan on each run. The PerformScan progress handler,
        /// RansomwareScan and SendSmsAlertsIfRequired all read it, so it must exist before a scan
        /// starts.
        /// </summary>
        [NonSettingAttribute]
        private CryptoSafeGuardStatus cryptoSafeGuardStatus;

        /// <summary>
        /// Created at the start of PerformScan and disposed in its finally block. Detect reads its
        /// Token, so Detect can only run inside PerformScan, and the progress handler cancels it
        /// when the user skips or cancels the scan.
        /// </summary>
        [NonSettingAttribute]
        private CancellationTokenSource cryptoSafeGuardCancellationTokenSource;

        /// <summary>
        /// Set by StepCollectForensics. The reference stays in place after that step's using block
        /// ends, and StepCopyForensicsToDestination and ForensicsZipFilePath read it afterwards;
        /// both treat null as "no collection ran".
        /// </summary>
        [NonSettingAttribute]
        private ForensicDataAggregator forensicDataAggregator;

        /// <summary>
        /// Name of the system-wide mutex that RansomwareScan tries to take without waiting. A
        /// second scan that finds the mutex already held is skipped instead of running in parallel.
        /// </summary>
        [NonSettingAttribute]
        private const string RansomwareScanMutexName = "muteymcmuteface";

        /// <summary>
        /// Optional. Every use goes through the null-conditional operator, and the string passed to
        /// each heartbeat names the step that is running.
        /// </summary>
        [NonSettingAttribute]
        protected OperationWatchdog _watchdog;

        /// <summary>
        /// Guest VHD volumes mounted by MountVhd are appended here. PerformScan swaps in a new list
        /// when Hyper-V writer metadata is found. FinalisePathsForRansomwareScan yields these
        /// entries after the engine's local paths.
        /// </summary>
        protected List<RansomwareDetectorPath> PathsToScan = new List<RansomwareDetectorPath>();

        /// <summary>
        /// Supplies the detector that Detect calls with the scan paths, job key, sequence number,
        /// incremental epoch and cancellation token.
        /// </summary>
        protected abstract IDetectorService DetectorService { get; }

        protected abstract IVssBackupSelections VssSelections { get; }

        /// <summary>
        /// Identifies the current run. It is passed to the scan status, the forensic aggregator and
        /// the daemon acknowledgements, and it is built into checkpoint names.
        /// </summary>
        protected abstract string ExecutionKey { get; }

        protected abstract int SequenceNumber { get; }

        protected abstract string ForensicsPathDestination { get; }

        /// <summary>
        /// A new engine starts unassigned to any job, takes its runtime type name as its log
        /// category, and then runs the Initialize hook with deserializing set to false.
        /// </summary>
        protected BackupEngine()
        {
            jobKey = BackupJob.UNASSIGNED_JOB_KEY;
            logCategory = GetType().Name;
            Initialize(false);
        }

        /// <summary>
        /// Leaves logCategory unset. OnDeserialization assigns it once the object graph is
        /// complete.
        /// </summary>
        public BackupEngine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static BackupEngine()
        {
            StaticSettings.Load(typeof(BackupEngine));
        }

        /// <summary>
        /// logCategory is NonSerialized, so it has to be recomputed here. It is set before
        /// base.OnDeserialization runs, and Initialize(true) runs after it, so subclass
        /// initialization sees restored settings.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            logCategory = GetType().Name;
            base.OnDeserialization(sender);
            Initialize(true);
        }

        /// <summary>
        /// Hook for subclasses. It is called with false from the default constructor and with true
        /// after deserialization.
        /// </summary>
        protected virtual void Initialize(bool deserializing)
        {
        }

        public bool EnableParallelExecution
        {
            get { return this.enableParallelExecution; }
            set { this.enableParallelExecution = value; }
        }

        public RestoreTestOptions RestoreTestOptions
        {
            // Creates default options lazily, so a deserialized engine whose field came back null
            // still returns an object.
            get { return restoreTestOptions ?? (restoreTestOptions = new BackupJobs.RestoreTestOptions()); }
        }
 
        /// <summary>
        /// Asks each embedded engine to upgrade its settings. The loop visits all of them even
        /// after one reports a change, and the result is true if any did. The foreach casts each
        /// IEmbeddedEngine to BackupEngine, so every non-null embedded engine must derive from this
        /// class.
        /// </summary>
        protected override bool HandleChildSettingsUpgrades()
        {
            bool changed = false;
            foreach (BackupEngine e in EmbeddedEngines)
            {
                if (e != null && e.CheckSettingsUpgrade())
                {
                    changed = true;
                }
            }
            return changed;
        }

        public abstract void CreateActivityTree(ActivityCollection root, string key, string description);
        /// <summary>
        /// Called with false through IWorkflow.ExecuteWorkflow. With true, subclasses are expected
        /// to pass the skip flag on to ExecuteWorkflowSteps so that every step receives SkipStep.
        /// </summary>
        public abstract void ExecuteWorkflow(bool skip);
        public abstract bool IsExecuteHidden { get; }
        public abstract bool IsElevatedRightsRequired { get; }
        public abstract bool IsLicensed(bool allowTrial, BackupDestination dest);
        public abstract void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber);
        public abstract BackupReportSection[] BackupReportSections { get; }
        public abstract EngineCapabilities EngineCapabilities { get; }
        public abstract SelectionsCollection CreateSelections();
        public abstract BackupDestination[] GetDestinations();
        public abstract IEmbeddedEngine[] EmbeddedEngines { get; }
        public abstract string UI_GetShortDescription();
        public abstract string UI_GetName();
        public abstract Image UI_GetSmallImage();
        public abstract Image UI_GetMediumImage();

        /// <summary>
        /// Only SkipTheBackup writes this flag, and it only ever sets it to true. Nothing in this
        /// class clears it.
        /// </summary>
        private bool _isBackupSkipped;
        public bool IsBackupSkipped
        {
            get
            {
                return _isBackupSkipped;
            }
        }

        protected void SkipTheBackup()
        {
            _isBackupSkipped = true;
        }

        /// <summary>
        /// Writes the flag to the registry first. When the value is false, it then tries to delete
        /// the property, so a cleared flag ends with no value stored. If the delete fails, the
        /// failure is logged at low level and the written false value stays in place.
        /// </summary>
        protected static void SetOneTimeFlag(string flagName, bool flagValue)
        {
            ConfigHelper.RegistryOnly.SetProperty("", flagName, flagValue);

            if (!flagValue)
            {
                try
                {
                    ConfigHelper.RegistryOnly.DeleteProperty("", flagName);
                }
                catch(Exception e)
                {
                    LoggingHelper.LogError(e, "SetOneTimeFlag.DeleteProperty failed", ErrorLevel.Low, "SetOneTimeFlag");
                }
            }
        }

        /// <summary>
        /// CancellationToken.None by default, so nothing cancels the forensic collection or the
        /// scan status unless a subclass supplies a real token.
        /// </summary>
        protected virtual CancellationToken JobCancellationToken
        {
            get
            {
                return CancellationToken.None;
            }
        }

        [NonSettingAttribute]
        private string machineName;
        /// <summary>
        /// Computed on first use and cached. A null or whitespace result is not cached, so
        /// GetMachineName is called again on the next read.
        /// </summary>
        public string MachineName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(machineName))
                {
                    machineName = GetMachineName();
                }

                return machineName;
            }
        }

        /// <summary>
        /// Override point for engines that back up on behalf of another machine. The default asks
        /// MachineNameHelper for the local default.
        /// </summary>
        protected virtual string GetMachineName()
        {
            return MachineNameHelper.GetDefaultMachineName();
        }

        /// <summary>
        /// Recomputed from MachineName on every read.
        /// </summary>
        public string ComputerName
        {
            get
            {
                return MachineNameHelper.GetComputerName(MachineName);
            }
        }

        protected bool IsForensicDataCollectionEnabled
        {
            get
            {
                return ProductConfig.IsForensicDataCollectionEnabled;
            }
        }

        /// <summary>
        /// Null until StepCollectForensics has created the aggregator in this run.
        /// </summary>
        protected virtual string ForensicsZipFilePath
        {
            get
            {
                return forensicDataAggregator?.ForensicsZipFilePath;
            }
        }

        /// <summary>
        /// Setting the key propagates it to every embedded engine, so parent and children always
        /// report the same job.
        /// </summary>
        public string JobKey
        {
            get
            {
                return jobKey;
            }
            set
            {
                jobKey = value;
                foreach (IEmbeddedEngine embeddedEngine in EmbeddedEngines)
                {
                    embeddedEngine.JobKey = value;
                }
            }
        }

        public virtual bool IsHiddenEngine
        {
            get { return false; }
        }

        public virtual bool PreventConcurrentRecoveryOrPasswordChange
        {
            get { return true; }
        }

        // Override if your engine generates changes by itself
        protected virtual DateTime CryptoSafeGuardIncrementalScanEpoch
        {
            get
            {
                // Per-job epoch kept in the CryptoSafeGuard settings. RansomwareScanWorker passes
                // it to Detect as the incremental scan start.
                return CryptoSafeGuardSettings.GetInstance().GetCryptoSafeGuardIncrementalScanEpoch(JobKey);
            }
        }

        /// <summary>
        /// Looks up a diagnostics type by its assembly-qualified name and invokes its public static
        /// AutoSubmitDiagnostics method with no arguments. If either the type or the method cannot
        /// be found, a generic Exception with a descriptive message is thrown, so a renamed type or
        /// method fails loudly instead of silently doing nothing.
        /// </summary>
        public virtual void AutoSendDiagnostics()
        {
            Type diagType = Type.GetType("WelmeVio.PrineRex.Diagnostics.Diagnostics, WelmeVio");
            if (diagType == null)
            {
                throw new Exception("MISMATCHED WelmeVio DLL/NAMESPACE");
            }

            MethodInfo m = diagType.GetMethod("AutoSubmitDiagnostics", BindingFlags.Public | BindingFlags.Static);
            if (m == null)
            {
                throw new Exception("MISMATCHED Diagnostics.AutoSubmitDiagnostics METHOD NAME");
            }

            m.Invoke(null, null);
        }

        /// <summary>
        /// Nothing by default. Engines that build a file catalogue return its path, which can come
        /// from GetCataloguePath.
        /// </summary>
        public virtual Functional.Maybe<Path> CataloguePath
        {
            get { return Functional.Maybe<Path>.Nothing; }
        }
        /// <summary>
        /// Builds the catalogue path from the key and sequence id. For example, key "J1" and
        /// sequence id "7" give the catalogue name "J1.7" in the folder CataloguesPath\J1. The
        /// returned path is whatever FileCatalogueBuilder.Instructions derives from that name and
        /// folder.
        /// </summary>
        public static Path GetCataloguePath(string key, string sequenceId)
        {
            FileCatalogueBuilder.Instructions instructions = new FileCatalogueBuilder.Instructions()
            {
                CatalogueName = string.Format("{0}.{1}", key, sequenceId),
                CatalogueDirectory = Path.FromString(Preferences.BasicPreferences.GetInstance().CataloguesPath) / new Path.Component(key)
            };
            return instructions.CataloguePath;
        }

        /// <summary>
        /// Empty by default. It is used in the scan status and in the names given to guest
        /// checkpoints.
        /// </summary>
        public virtual string JobName
        {
            get { return string.Empty; }
        }

        public virtual bool AbortBackupUponNetworkConnectionError
        {
            get { return false; }
        }

        /// <summary>
        /// Activity key for the scan step. StepRansomwareScan registers it on SetupActivity and
        /// looks it up on later commands, so the setup command must come first.
        /// </summary>
        [NonSettingAttribute]
        static public string RansomwareScanKey = "StepRansomwareScan";

        [NonSettingAttribute]
        protected static string CollectForensicsStepKey = "CollectForensicsStep";

        /// <summary>
        /// Appends the optional text after a " - " separator only when it has non-whitespace
        /// content. A base message "B" with the text "site 2" becomes "B - site 2", and with blank
        /// text it stays "B".
        /// </summary>
        public static string GetRansomwareWarningMessage(CryptoSafeGuardJobStatus newJobStatus, string optionalText)
        {
            string baseMessage = CryptoSafeGuardResourceProvider.GetSmsBaseMessage(newJobStatus);
            if (!string.IsNullOrWhiteSpace(optionalText))
            {
                baseMessage += string.Format(" - {0}", optionalText);
            }
            return baseMessage;
        }

        /// <summary>
        /// Does nothing when no SMS number is configured. Otherwise it sends one message built from
        /// the new job status and the optional preference text. Only SmsException is caught here,
        /// so any other exception propagates to RansomwareScan's outer handler.
        /// </summary>
        private void SendSms(CryptoSafeGuardJobStatus newJobStatus)
        {
            string numbers = Preferences.BasicPreferences.GetInstance().SmsNumber;

            if (string.IsNullOrEmpty(numbers))
            {
                return;
            }

            try
            {
                string message = GetRansomwareWarningMessage(newJobStatus, Preferences.BasicPreferences.GetInstance().SmsOptionalText);

                SmsMessage sms = new SmsMessage(numbers, message);
                sms.Send();

                // Statuses other than Error, Sent and Delivered are not logged.
                switch (sms.Status)
                {
                    case SmsMessage.SmsStatus.Error:
                        {
                            LogDebug(string.Format("Error '{0}' sending SMS", sms.Error));

                            break;
                        }
                    case SmsMessage.SmsStatus.Sent:
                        {
                            LogDebug(string.Format("SMS sent but not yet delivered to {0}", numbers));
                            break;
                        }
                    case SmsMessage.SmsStatus.Delivered:
                        {
                            LogDebug(string.Format("SMS delivered to {0}", numbers));
                            break;
                        }
                }
            }
            catch (SmsException e)
            {
                LogDebug("Failed to send SMS message", e.Message);
            }
        }

        /// <summary>
        /// Throws by default. RansomwareScanWorker catches that exception and reports an unexpected
        /// detection error, so an engine that runs the scan step must override this property with
        /// its local paths.
        /// </summary>
        protected virtual IEnumerable<string> PathsForRansomwareScan
        {
            get { throw new NotImplementedException(); }
        }

        protected bool CryptoSafeGuardEnabled
        {
            get
            {
                return !ProductConfig.DisableRansomwareScan;
            }
        }

        /// <summary>
        /// True when there is no backup care trial, beta or subscription. In that case
        /// StepRansomwareScan ends its activity as Skipped without scanning.
        /// </summary>
        protected bool SkipCryptoSafeGuard
        {
            get
            {
                return BAProductManager.GetInstance().HasBackupCareTrialOrBetaOrSubscription(false) == false;
            }
        }

        protected void AddBackupCareLicenseWarnings(LicenseSection licenseSection)
        {
            // The state is set to Trial or None even when a valid subscription skips the
            // warnings below.
            licenseSection.LicenseState = BAProductManager.GetInstance().IsInTrial ? LicenseCheckState.Trial : LicenseCheckState.None;
            // Warnings are only added when there is no valid subscription and the license type is
            // BackupCare. Working-from-home editions add a single major warning when expiry is 0
            // to 29 days away and add nothing once expired, returning before the CryptoSafeGuard
            // and engine-specific warnings. For example, 12 days under working from home gives
            // only the WFH expiry warning.
            if (!BAProductManager.GetInstance().HasValidSubscription(true))
            {
                int daysToExpiry;
                BackupCareLicenseType licenseType;

                BAProductManager.GetInstance().GetBackupCareExpiry(out daysToExpiry, out licenseType);
                
                if (licenseType != BackupCareLicenseType.BackupCare)
                {
                    return;
                }

                if (EditionManager.IsWorkingFromHome)
                {
                    if (daysToExpiry < 0)
                    {
                        return;
                    }
                    
                    if (0 <= daysToExpiry && daysToExpiry < 30)
                    {
                        licenseSection.AddCondition(new BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.MajorWarning, BackupConditionEnum.LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY, string.Empty, string.Empty));
                        return;
                    }
                }

                // Non-working-from-home editions, and working-from-home editions with 30 or more
                // days left, reach both calls. AddCryptoSafeGuardLicenseWarnings queries the
                // expiry again.
                AddCryptoSafeGuardLicenseWarnings(licenseSection);
                AddEngineSpecificBackupCareLicenseWarnings(licenseSection);
            }
        }

        /// <summary>
        /// Hook for engine-specific warnings. The boolean it returns is not used by
        /// AddBackupCareLicenseWarnings.
        /// </summary>
        protected virtual bool AddEngineSpecificBackupCareLicenseWarnings(LicenseSection licenseSection)
        {
            return false;
        }

        /// <summary>
        /// Adds at most one minor warning. Negative days give RANSOMWARE_UNLICENSED, and 0 to 29
        /// days give RANSOMWARE_EXPIRY_WARNING. It returns true whenever the scan is enabled, there
        /// is no valid subscription and the license type is BackupCare, even when 30 or more days
        /// remain and nothing was added.
        /// </summary>
        private bool AddCryptoSafeGuardLicenseWarnings(LicenseSection licenseSection)
        {
            if (CryptoSafeGuardEnabled && (!BAProductManager.GetInstance().HasValidSubscription(true)))
            {
                int daysToExpiry;
                BackupCareLicenseType licType;

                BAProductManager.GetInstance().GetBackupCareExpiry(out daysToExpiry, out licType);

                if (licType != BackupCareLicenseType.BackupCare)
                {
                    return false;
                }

                if (daysToExpiry < 0)
                {
                    licenseSection.AddCondition(new BackupCondition(BackupReporting.BackupConditionSeverity.MinorWarning, BackupConditionEnum.RANSOMWARE_UNLICENSED, string.Empty, string.Empty));
                }
                else if (0 <= daysToExpiry && daysToExpiry < 30)
                {
                    licenseSection.AddCondition(new BackupCondition(BackupReporting.BackupConditionSeverity.MinorWarning, BackupConditionEnum.RANSOMWARE_EXPIRY_WARNING, string.Empty, string.Empty));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the detector and converts its rating into a report status and condition. It reads
        /// the scan cancellation source, so it must be called while PerformScan holds that source.
        /// </summary>
        private void Detect(IEnumerable<RansomwareDetectorPath> paths, BackupJob job, string jobKey, DateTime incrementalScanEpoch, out BackupReportStatus status, out BackupCondition cond)
        {
            ThreatRating? threatRating;

            threatRating = DetectorService.Detect(paths, jobKey, SequenceNumber, incrementalScanEpoch, cryptoSafeGuardCancellationTokenSource.Token);
            GetBackupReportStatusAndCondition(threatRating, job, out status, out cond);
        }

        /// <summary>
        /// A null rating means the detector was cancelled and gives Cancelled with no condition.
        /// NoThreat gives Success with no condition. Any other rating gives MajorWarnings plus a
        /// condition from GetBackupCondition.
        /// </summary>
        private void GetBackupReportStatusAndCondition(ThreatRating? threatRating, BackupJob job, out BackupReportStatus status, out BackupCondition condition)
        {
            if (threatRating == null)
            {
                status = BackupReportStatus.Cancelled;
                condition = null;

                return;
            }

            if (threatRating == ThreatRating.NoThreat)
            {
                status = BackupReportStatus.Success;
                condition = null;

                return;
            }

            status = BackupReportStatus.MajorWarnings;
            condition = GetBackupCondition(job, threatRating.Value);
        }

        /// <summary>
        /// Always adds the given condition first. It then adds one informational condition about
        /// the VSS timeout registry value: VSS_TIMEOUT_IS_DEFAULT when the value is absent, or
        /// VSS_TIMEOUT_IS_LESS_THAN_RECOMMENDED when it is below 600000. A value of 600000 or more
        /// adds nothing further.
        /// </summary>
        protected void AddVssCondition(BackupCondition condition, BackupReportSection section)
        {
            section.AddCondition(condition);

            try
            {
                if (VssTimeoutUtils.IsVssTimeoutValueExistInRegistry())
                {
                    int vssTimeout = VssTimeoutUtils.GetVssTimeoutValueFromRegistry();

                    if (vssTimeout < 600000)
                    {
                        section.AddCondition
                        (
                            new BackupCondition
                            (
                                BackupConditionSeverity.Information,
                                BackupConditionEnum.VSS_TIMEOUT_IS_LESS_THAN_RECOMMENDED,
                                string.Empty,
                                string.Empty
                            )
                        );
                    }
                }
                else
                {
                    section.AddCondition
                    (
                        new BackupCondition
                        (
                            BackupConditionSeverity.Information,
                            BackupConditionEnum.VSS_TIMEOUT_IS_DEFAULT,
                            string.Empty,
                            string.Empty
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                // Shouldn't impact backup process
                Logging.EventLog.LogError(Logging.ErrorLevel.Low, "AddVssCondition", string.Empty, "Cannot add addtional conditions", ex);
            }
        }

        /// <summary>
        /// Maps the rating to a condition code and a severity, softened during the job's grace
        /// period. ConfirmedThreat gives Critical, or MinorWarning in the grace period.
        /// SuspectedThreat gives MajorWarning, or MinorWarning in the grace period. Any other
        /// rating gives MajorWarning with RANSOMWARE_UNLIKELY_DETECTION whether or not the job is
        /// in its grace period.
        /// </summary>
        private BackupCondition GetBackupCondition(BackupJob job, ThreatRating threatRating)
        {
            BackupConditionSeverity severity;
            BackupConditionEnum conditionEnum;

            bool isInGracePeriod = CryptoSafeGuardSettings.GetInstance().IsInGracePeriod(job.Key);

            if (threatRating == ThreatRating.ConfirmedThreat)
            {
                severity = isInGracePeriod ? BackupConditionSeverity.MinorWarning : BackupConditionSeverity.Critical;
                conditionEnum = BackupConditionEnum.RANSOMWARE_DETECTION;
            }
            else if (threatRating == ThreatRating.SuspectedThreat)
            {
                severity = isInGracePeriod ? BackupConditionSeverity.MinorWarning : BackupConditionSeverity.MajorWarning;
                conditionEnum = BackupConditionEnum.RANSOMWARE_POSSIBLE_DETECTION;
            }
            else
            {
                severity = BackupConditionSeverity.MajorWarning;
                conditionEnum = BackupConditionEnum.RANSOMWARE_UNLIKELY_DETECTION;
            }

            return new BackupCondition(severity, conditionEnum, string.Empty, string.Empty);
        }

        /// <summary>
        /// Returns an empty string when the destination has no destination path or the path is
        /// blank. Otherwise it returns that path with the forensics folder appended, so a
        /// destination path of "D:\Backups" gives "D:\Backups\.forensics" in normal form.
        /// </summary>
        protected string GetForensicsPathDestination(BackupDestination destination)
        {
            if (!(destination is IBackupDestinationWithDestinationPath))
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace((destination as IBackupDestinationWithDestinationPath).DestinationPath))
            {
                return string.Empty;
            }

            return GetForensicsPathDestination(Path.FromString((destination as IBackupDestinationWithDestinationPath).DestinationPath));
        }

        protected string GetForensicsPathDestination(Path backupBaseDirectory)
        {
            return backupBaseDirectory.Construct((Path.Component)forensicsFolderName).NormalPath;
        }

        protected bool StepRansomwareScan(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();

            _watchdog?.Heartbeat("StepRansomwareScan");
            // SetupActivity only registers the atomic activity. The lookup below assumes that
            // registration already happened.
            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic(RansomwareScanKey, FileBasedEngineSteps.RansomwareScan);
                LogMethodEnd();
                return true;
            }

            Activity activity = root[RansomwareScanKey];

            // A SkipStep command, or a missing backup care license, ends the activity as Skipped
            // and returns true, so later steps still run.
            if (stepCommand == StepCommand.SkipStep || SkipCryptoSafeGuard)
            {
                activity.Start();
                activity.End(ActivityStatus.Skipped);
                LogMethodEnd(true);
                return true;
            }

            // A new status object for each run. It becomes the activity's detail, and the progress
            // handler, the SMS alerts and the scan duration all read it.
            cryptoSafeGuardStatus = new CryptoSafeGuardStatus(ExecutionKey, JobKey, JobName, this.BackupEngineType.ToString(), JobCancellationToken);

            activity.Detail = cryptoSafeGuardStatus;
            activity.Start();

            // On Kamino, the status is also shown on the root activity, but only if the root has
            // no detail of its own yet.
            if (Software.Software.Instance.IsKamino && root.Detail == null)
            {
                root.Detail = cryptoSafeGuardStatus;
            }

            DateTime scanEndDateTime;

            // Returns the scan's report status and the UTC end time. The end time stays at its
            // default when no report section was available.
            var reportStatus = RansomwareScan(activity, VssSelections, ExecutionKey, out scanEndDateTime);

            // Error results, grace-period detections and unlikely detections end the activity as
            // Warning and return true, so the backup continues. A skipped scan, whether because
            // another instance held the mutex or the user chose to skip, does the same.
            CryptoSafeGuardResult? res = CryptoSafeGuardSection?.Result;
            if (res == CryptoSafeGuardResult.Error)
            {
                activity.End(ActivityStatus.Warning, scanEndDateTime);
                return true;
            }
            if (res == CryptoSafeGuardResult.DetectionDuringGracePeriod
                || res == CryptoSafeGuardResult.PossibleDetectionDuringGracePeriod
                || res == CryptoSafeGuardResult.UnlikelyDetection)
            {
                activity.End(ActivityStatus.Warning, scanEndDateTime);
                return true;
            }

            if (reportStatus == BackupReportStatus.Skipped)
            {
                activity.End(ActivityStatus.Warning, scanEndDateTime);
                return true;
            }

            // All remaining outcomes go through the status mapping. For example, a confirmed
            // threat outside the grace period yields MajorWarnings, so the activity ends as
            // Warning and the method returns false. ExecuteWorkflowSteps then passes SkipStep to
            // every later step, which stops the backup.
            FinaliseActivity(activity, reportStatus, scanEndDateTime);

            bool result = reportStatus == BackupReportStatus.Success;

            LogMethodEnd(result);
            return result;
        }

        /// <summary>
        /// Reads the file version of the protector driver from the system drivers folder (the file
        /// name depends on Kamino) and stores it per job. When SetCryptoSafeGuardVersion returns
        /// true, the settings are saved, and if an older version was stored the report shows the
        /// change: "1.2" followed by "1.3" is reported as "1.2 -&gt; 1.3".
        /// </summary>
        public void UpdateCryptoSafeGuardVersion()
        {
            var cryptoReportSection = CryptoSafeGuardSection;
            if (cryptoReportSection == null)
                return;

            BackupJob job = GetBackupJob(cryptoReportSection);
            if (job == null)
                return;

            string version = null;

            try
            {
                string path = System.IO.Path.Combine(Environment.SystemDirectory, "drivers", Software.Software.Instance.IsKamino ? "bkpprotectorER.sys" : "bkpprotector.sys");
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                version = info.FileVersion;
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e, "Unable to process the CSG driver version from file", ErrorLevel.Low, "UpdateCryptoSafeGuardVersion");
            }

            // If the version could not be read, the report's version is left untouched. If only
            // the config update fails, the report still receives the plain new version.
            if (!string.IsNullOrEmpty(version))
            {
                try
                {
                    string oldVersion = CryptoSafeGuardSettings.GetInstance().GetCryptoSafeGuardVersion(job.Key);

                    if (CryptoSafeGuardSettings.GetInstance().SetCryptoSafeGuardVersion(job.Key, version))
                    {
                        if (!string.IsNullOrEmpty(oldVersion))
                        {
                            version = string.Format("{0} -> {1}", oldVersion, version);
                        }

                        CryptoSafeGuardSettings.GetInstance().Save();
                    }
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e, "Unable to process the CSG driver version from config", ErrorLevel.Low, "UpdateCryptoSafeGuardVersion");
                }

                cryptoReportSection.CryptoSafeGuardVersion = version;
            }
        }

        /// <summary>
        /// Collects forensic data for this run into the configured destination. It returns false
        /// only when the job has been cancelled, so collection errors and timeouts lower the
        /// activity status to minor warnings but never stop later steps.
        /// </summary>
        protected bool StepCollectForensics(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();

            if (stepCommand == StepCommand.SetupActivity)
            {
                root.AddActivityAtomic(CollectForensicsStepKey, FileBasedEngineSteps.CollectForensics);
                LogMethodEnd();
                return true;
            }

            Activity activity = root[CollectForensicsStepKey];

            if (stepCommand == StepCommand.SkipStep)
            {
                activity.Start();
                activity.End(ActivityStatus.Skipped);
                LogMethodEnd(true);
                return true;
            }

            LogDebug("Start collection of forensic data.");
            activity.Start();

            bool backupSuccess = true;
            BackupReportStatus activityStatus = BackupReportStatus.Success;

            // The field, not a local variable, holds the aggregator, so
            // StepCopyForensicsToDestination and ForensicsZipFilePath can reach it after this
            // method returns.
            forensicDataAggregator = ForensicDataAggregatorFactory.CreateAggregator(ForensicsPathDestination, ExecutionKey);
            using (forensicDataAggregator)
            {
                using (CancellationTokenSource internalStopCancellation = new CancellationTokenSource())
                {
                    // The linked token fires either when the job is cancelled or when this method
                    // cancels the internal source, so the collection can be stopped from both
                    // places.
                    using (CancellationTokenSource forensicStopCancellation = CancellationTokenSource.CreateLinkedTokenSource(internalStopCancellation.Token, JobCancellationToken))
                    {
                        try
                        {
                            forensicDataAggregator.Start(forensicStopCancellation.Token);

                            // If waiting ends before everything has finished, the internal source
                            // is cancelled to stop the remaining collectors. Whatever was gathered
                            // is still saved in the finally block.
                            if (!forensicDataAggregator.WaitForCompletion(forensicStopCancellation.Token))
                            {
                                LogDebug("Forensic data aggregator didn't finish completely so saving only partial information");
                                internalStopCancellation.Cancel();
                            }

                            LogForensicCollectionTimeouts();

                            // Collector errors only lower the activity to minor warnings.
                            if (forensicDataAggregator.HasError)
                            {
                                backupSuccess = false;
                                LogForensicCollectionErrors();
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception raised after cancellation was requested counts as a
                            // normal stop, not a failure.
                            if (!forensicStopCancellation.IsCancellationRequested)
                            {
                                backupSuccess = false;
                                LogError(ErrorLevel.Medium, string.Empty, "StepCollectForensics", e);
                            }
                        }
                        finally
                        {
                            // Runs even after an exception or cancellation, so partial data is
                            // still written.
                            forensicDataAggregator.Save();
                        }
                    }
                }
            }

            // Cancellation overrides any success or warning status. For example, an error followed
            // by a job cancel ends the activity as Cancelled.
            activityStatus = backupSuccess ? BackupReportStatus.Success : BackupReportStatus.MinorWarnings;

            if (JobCancellationToken.IsCancellationRequested)
            {
                backupSuccess = false;
                activityStatus = BackupReportStatus.Cancelled;
            }

            FinaliseActivity(activity, activityStatus);
            LogMethodEnd(backupSuccess);
            return !JobCancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Logs one low-level error for each forensic data type whose collection timed out. Nothing
        /// is logged when every type completed.
        /// </summary>
        private void LogForensicCollectionTimeouts()
        {
            List<ForensicDataType> incompleteResultType = forensicDataAggregator.IncompleteResultTypes;

            if (!incompleteResultType.Any())
            {
                return;
            }

            foreach (ForensicDataType dataType in incompleteResultType)
            {
                LogError(ErrorLevel.Low, string.Empty, string.Format("Timeout collecting forensic {0} for Cyber Black Box.", dataType.ToString()));
            }
        }

        private void LogForensicCollectionErrors()
        {
            List<ForensicDataType> incompleteResultType = forensicDataAggregator.ErroredResultTypes;

            if (!incompleteResultType.Any())
            {
                return;
            }
        }

        /// <summary>
        /// Registers no activity of its own. Every command other than SetupActivity, including
        /// SkipStep, reaches the copy. The copy, with its retention policy, runs only when the
        /// engine's overall Status is below MajorWarnings in the enum's order and an aggregator
        /// exists from StepCollectForensics.
        /// </summary>
        protected bool StepCopyForensicsToDestination(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();

            if (stepCommand == StepCommand.SetupActivity)
            {
                return true;
            }

            if (Status < BackupReportStatus.MajorWarnings)
            {
                forensicDataAggregator?.CopyToDestinationAndApplyRetentionPolicy();
            }

            LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Yields a component's own files first, then recurses into each child depth-first. A
        /// component with files f1 and a child holding f2 yields f1 then f2.
        /// </summary>
        private IEnumerable<WriterMetadata.FileDesc> GetAllComponentFiles(WriterMetadata.Component c)
        {
            foreach (WriterMetadata.FileDesc file in c.Files)
            {
                yield return file;
            }

            foreach (WriterMetadata.Component child in c.Children)
            {
                foreach (WriterMetadata.FileDesc file in GetAllComponentFiles(child))
                {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// Returns null when no writer in the collection has the Hyper-V writer id. PerformScan
        /// then scans host files only.
        /// </summary>
        private static WriterMetadata GetHyperVMetadata(WriterMetadataCollection wmc)
        {
            return wmc.Writers.FirstOrDefault(x => x.WriterId == ComponentUtil.HyperVGuid);
        }

        /// <summary>
        /// Considers only top-level components, which are the guests. When the Hyper-V writer
        /// itself is explicitly selected, every guest is returned without checking per-component
        /// selection.
        /// </summary>
        private static IEnumerable<WriterMetadata.Component> SelectedHyperVGuests(WriterMetadata wm, IVssExpandedSelections expandedSelections, bool allHyperVSelected)
        {
            foreach (WriterMetadata.Component c in wm.TopLevelComponents)
            {
                if (allHyperVSelected || expandedSelections.IsComponentSelected(c))
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// The UI setting is split on commas and the registry setting on pipes. Both are trimmed
        /// and blanks dropped, and duplicates are kept. For example, UI " A, ,B" and registry "C|"
        /// give A, B, C.
        /// </summary>
        internal static List<string> ParseGuestExclusionPatterns(string uiSetting, string registrySetting)
        {
            List<string> patterns = new List<string>();

            if (!string.IsNullOrEmpty(uiSetting))
            {
                patterns.AddRange(
                    uiSetting.Split(',')
                             .Select(s => s.Trim())
                             .Where(s => s.Length > 0));
            }

            if (!string.IsNullOrEmpty(registrySetting))
            {
                patterns.AddRange(
                    registrySetting.Split('|')
                                   .Select(s => s.Trim())
                                   .Where(s => s.Length > 0));
            }

            return patterns;
        }

        /// <summary>
        /// Returns the text after the last backslash. "Host\A" gives "A", a caption with no
        /// backslash is returned whole, and a caption ending in a backslash gives an empty string.
        /// </summary>
        internal static string GetGuestNameFromCaption(string caption)
        {
            if (string.IsNullOrEmpty(caption))
                return string.Empty;

            int lastSlash = caption.LastIndexOf('\\');
            if (lastSlash < 0)
                return caption;

            return caption.Substring(lastSlash + 1);
        }

        /// <summary>
        /// Two case-insensitive tests. First the caption's last segment is compared to the pattern,
        /// but only when that segment is non-empty. Then the component name is compared after
        /// cutting it at its last " - ". For example, component name "A - 2" matches the pattern
        /// "A".
        /// </summary>
        internal static bool GuestMatchesExclusion(WriterMetadata.Component guest, string exclusionValue)
        {
            string guestName = GetGuestNameFromCaption(guest.Caption);
            if (guestName.Length > 0 &&
                string.Equals(guestName, exclusionValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string componentName = guest.ComponentName;
            if (!string.IsNullOrEmpty(componentName))
            {
                int separatorIdx = componentName.LastIndexOf(" - ", StringComparison.Ordinal);
                if (separatorIdx >= 0)
                {
                    componentName = componentName.Substring(0, separatorIdx);
                }

                if (string.Equals(componentName, exclusionValue, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes matching guests from the list in place, one pattern at a time.
        /// </summary>
        internal static void RemoveExcludedGuests(List<WriterMetadata.Component> guests, IEnumerable<string> patterns)
        {
            foreach (string pattern in patterns)
            {
                guests.RemoveAll(c => GuestMatchesExclusion(c, pattern));
            }
        }

        /// <summary>
        /// Formats each guest as "name (component)" joined by "; " for the debug log.
        /// </summary>
        private static string DescribeGuests(IEnumerable<WriterMetadata.Component> guests)
        {
            return string.Join("; ", guests.Select(g =>
                string.Format("{0} ({1})", GetGuestNameFromCaption(g.Caption), g.ComponentName)));
        }

        /// <summary>
        /// Reads exclusions from the preference and from the CSGExcludedHyperVGuests registry
        /// value, then filters the guest list in place. Any error is logged at low level, and the
        /// list is used as it stands at that point.
        /// </summary>
        private void ApplyGuestExclusions(List<WriterMetadata.Component> guests)
        {
            try
            {
                string uiSetting = Preferences.BasicPreferences.GetInstance().CryptoSafeGuardExcludedGuests;
                string registrySetting = ConfigHelper.GetProperty("", "CSGExcludedHyperVGuests", string.Empty);

                List<string> excludedPatterns = ParseGuestExclusionPatterns(uiSetting, registrySetting);
                if (excludedPatterns.Count > 0)
                {
                    EventLog.LogDebug("CSG guest exclusion", string.Format("Excluded guest names: {0}", string.Join("; ", excludedPatterns)));
                    EventLog.LogDebug("CSG guest exclusion", string.Format("Guests before exclusion: {0}", DescribeGuests(guests)));

                    RemoveExcludedGuests(guests, excludedPatterns);

                    EventLog.LogDebug("CSG guest exclusion", string.Format("Guests after exclusion: {0}", DescribeGuests(guests)));
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e, "Unable to apply CSG guest exclusions", ErrorLevel.Low, "ApplyGuestExclusions");
            }
        }

        /// <summary>
        /// Mounts one guest VHD and records the volumes to scan in PathsToScan. Drives and
        /// partitions that mount are added to the caller's lists so that PerformScan can unmount
        /// them later. A failure to mount the drive is logged and leaves the lists unchanged.
        /// </summary>
        private void MountVhd(
            Path vhdPath,
            List<MountToolLib.IMountableDrive> mountedDrives,
            List<MountToolLib.IMountablePartition> mountedPartitions,
            Dictionary<string, string> vhdsToScan)
        {
            MountToolLib.IMountableDrive iVhdMountable = null;
            string vhdNormalPath = vhdPath.NormalPath;

            try
            {
                iVhdMountable = MountToolLib.MountToolConfiguration.Instance.GetMountableForSingleVHD(vhdNormalPath);

                bool weMountedPartitions = false;

                // When the mount reports multiple volumes, this handler mounts every partition
                // with auto-assigned letters. Each partition that mounts becomes a separate scan
                // path carrying its partition index.
                iVhdMountable.HandleMultipleVolumes += (object sender, MountToolLib.MultipleVolumesEventArgs eventArgs) =>
                {
                    // Mount every partition on the drive with auto-assigned drive letters
                    bool setAutoAssigned = true;
                    // Partitions are tried largest first, so the selected partition is the largest
                    // one that actually mounted. If the largest one fails, the next size down is
                    // selected.
                    foreach (MountToolLib.IMountablePartition part in eventArgs.IVHDMountable.GetMountableVolumes().OrderByDescending(x => x.Size))
                    {
                        try
                        {
                            part.Mount(true, false);
                            weMountedPartitions = true;
                            mountedPartitions.Add(part);

                            // Only select the first (largest) partition
                            if (setAutoAssigned)
                            {
                                eventArgs.SelectedPartition = part;
                                setAutoAssigned = false;
                            }

                            string partSourcePath = part.SourcePath?.TrimEnd('\\');
                            string partExposedPath = part.ExposedPath;
                            string partVhdName = vhdPath.FileName.Name;
                            // The VSS name comes from the first vhdsToScan key that ends with this
                            // VHD's file name, or lsUnknown if none does. For example, the key
                            // "D:\VMs\A\disk.vhdx" matches partVhdName "disk.vhdx".
                            string partVssName = vhdsToScan.Where(x => x.Key.EndsWith(partVhdName, StringComparison.InvariantCultureIgnoreCase))
                                                        .Select(x => x.Value)
                                                        .FirstOrDefault()
                                                        ?? lsUnknown;

                            PathsToScan.Add(new RansomwareDetectorPath(partSourcePath, partExposedPath, partVssName, partVhdName, (int?)part.PartitionIndex));
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError
                                (
                                    ErrorLevel.Low,
                                    "crypto scan vhd partition mount",
                                    string.Empty,
                                    string.Format("Failed to mount partition {0}, {1}", part.PartitionIndex, part.VolumeName),
                                    ex
                                );
                        }
                    }
                };

                // weMountedPartitions is read after this call returns, and its value tells whether
                // the multiple-volume handler mounted anything.
                iVhdMountable.Mount(true, false);

                // Added only after a successful mount, so drives that failed to mount are never
                // unmounted.
                mountedDrives.Add(iVhdMountable);

                // When no partition was mounted through the handler, the drive's own volume path
                // is scanned instead, with partition index 1.
                if (!weMountedPartitions)
                {
                    string csgDrivePath = ((iVhdMountable as MountToolLib.Mountables.MountableDrive)?.VolumePath)?.TrimEnd('\\');
                    string csgExposedPath = iVhdMountable.ExposedPath;
                    string vhdName = vhdPath.FileName.Name;
                    string vssName = vhdsToScan.Where(x => x.Key.EndsWith(vhdName, StringComparison.InvariantCultureIgnoreCase))
                                               .Select(x => x.Value)
                                               .FirstOrDefault()
                                               ?? lsUnknown;

                    PathsToScan.Add(new RansomwareDetectorPath(csgDrivePath, csgExposedPath, vssName, vhdName, 1));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError
                    (
                        ErrorLevel.Low,
                        "Crypto guest vhd mount",
                        string.Empty,
                        string.Format("Failed to mount VHD {0} for guest volume {1}", vhdNormalPath, vhdPath),
                        ex
                    );
            }
        }

        /// <summary>
        /// Maps each VHD path used by the selected guests to that guest's caption. Any exception
        /// stops the build, and the VHDs gathered up to that point are returned.
        /// </summary>
        private Dictionary<string, string> GetVhdsToScan(IVssBackup backup, WriterMetadata hyperVWriterMetadata,
            IEnumerable<WriterMetadata.Component> guests)
        {
            Dictionary<string, string> vhdsToScan = new Dictionary<string, string>();

            try
            {
                WelmeVio.FileCatalogue.BackupManagement.IHyperVGuestInfoCollector guestInfoCollector = MountToolLib.Providers.VSS.GuestInfoCollectorFactory.NewGuestInfoCollector();

                string writerDocumentXml;
                // If the Hyper-V writer has no XML document, writerDocumentXml stays null and is
                // passed on as is.
                backup.GetWriterMetadataXML().TryGetValue(hyperVWriterMetadata.WriterId, out writerDocumentXml);

                foreach (WriterMetadata.Component guestComponent in guests)
                {
                    GetVhdsToScanForGuest(guestComponent, guestInfoCollector, writerDocumentXml, vhdsToScan);
                }
            }
            catch (Exception e)
            {
                LogError(ErrorLevel.Low, string.Empty, "Error building Hyper-V guest chains", e);
            }

            return vhdsToScan;
        }

        /// <summary>
        /// Each chain the collector returns contributes only its first entry.
        /// </summary>
        private void GetVhdsToScanForGuest(WriterMetadata.Component guestComponent,
                                           WelmeVio.FileCatalogue.BackupManagement.IHyperVGuestInfoCollector hyperVGuestInfoCollector,
                                           string writerDocumentXml,
                                           Dictionary<string, string> vhdsToScan)
        {
            string guestName = guestComponent.ComponentName;

            var vhdChains = hyperVGuestInfoCollector.DetectVirtualDisksWhichAreUsed(guestName, writerDocumentXml);

            foreach (List<string> chain in vhdChains)
            {
                string vhdPath = chain.FirstOrDefault();
                // The first guest to claim a VHD path keeps it. A later guest reporting the same
                // path does not overwrite the caption.
                if (!string.IsNullOrEmpty(vhdPath) && !vhdsToScan.ContainsKey(vhdPath))
                {
                    vhdsToScan.Add(vhdPath, guestComponent.Caption);
                }
            }
        }

        protected IEnumerable<Path> ToMinimumPaths(IEnumerable<string> allFiles)
        {
            // Dictionary containing the folders/files contained paths - list of minimum valid paths to scan
            // eg. if "E:\" and "E:\temp" were provided, then there will be only one path in the list which would be "E:\", since the child "E:\temp" is contained in it
            Dictionary<Path, List<Path>> minimumPathList = new Dictionary<Path, List<Path>>();
            // Each input is reduced to a folder. A path that is not an existing directory is
            // replaced by its parent, unless that parent is empty.
            foreach (string file in allFiles)
            {
                bool questionable = true;   // boolean to check whether the evaluated path is already contained in a previously evaluated path
                Path pathParentToConsider = null;   // variable to store the outdated parent path to update as an active parent path for further evaluation

                // Create path data object through path string to extract the parent and the volume root directory of the current path
                Path currentPath = Path.FromString(file);
                // IsFolder returns false for paths that do not exist, so a nonexistent folder is
                // treated as a file and replaced by its parent.
                if (!IsFolder(file) && !currentPath.Parent.IsEmpty)
                    currentPath = currentPath.Parent;

                Path volumeRootPath = currentPath.VolumeRoot;

                // Candidates are grouped by volume root, so containment checks only compare paths
                // on the same volume.
                if (!minimumPathList.ContainsKey(volumeRootPath))
                {
                    minimumPathList[volumeRootPath] = new List<Path>();
                }

                // The first containing or contained entry found ends the search.
                foreach (Path pathParent in minimumPathList[volumeRootPath])
                {
                    if (currentPath.IsSubPath(pathParent))          // the current path is already covered by a path in the list
                    {
                        questionable = false;
                        break;
                    }

                    if (pathParent.IsSubPath(currentPath))          // the current path covers a path in the list
                    {
                        pathParentToConsider = pathParent;          // a subpath is found from earlier, update that to be considered as an active parent path later for evaluation
                        break;
                    }
                }

                // When the new path covers an existing entry, that entry is dropped and the new
                // path is added below, so "E:\temp" followed by "E:\" leaves only "E:\".
                if (pathParentToConsider != null)               // removing a child from the eligible path has been marked earlier, remove the child from the valid path list
                {
                    minimumPathList[volumeRootPath].Remove(pathParentToConsider);
                }
                if (questionable)                               // files not found as subpath in any paths, add it as valid path to consider
                {
                    minimumPathList[volumeRootPath].Add(currentPath);
                }
            }

            // Flattens all volumes and removes duplicates. The result is lazy and reflects the
            // dictionary when it is enumerated.
            return minimumPathList.SelectMany(path => path.Value).Distinct();
        }

        /// <summary>
        /// Yields the selections' paths first, then the VSS paths. Every item in currentSelections
        /// is cast to FileSelection.
        /// </summary>
        protected IEnumerable<string> CombineAllPaths(ICollection currentSelections, IEnumerable<string> vssPaths)
        {
            foreach (FileSelection selection in currentSelections)
            {
                yield return selection.Path;
            }
            foreach (string selection in vssPaths)
            {
                yield return selection;
            }
        }

        /// <summary>
        /// Any failure, including a missing file or a denied access, returns false.
        /// </summary>
        private bool IsFolder(string fileName)
        {
            try
            {
                var attr = System.IO.File.GetAttributes(fileName);
                return ((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Registers no activity and acts only on RunStep. It always returns true, so checkpoint
        /// cleanup never stops later steps, and its errors are logged at medium level.
        /// </summary>
        protected bool StepCheckpointDelete(ActivityCollection root, StepCommand stepCommand)
        {
            LogMethodStart();

            _watchdog?.Heartbeat("StepCheckpointDelete");
            if (stepCommand != StepCommand.RunStep)
            {
                return true;
            }

            try
            {
                DeleteOldGuestCheckpoints();
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Medium, "StepCheckpointDelete", string.Empty, "Error deleting guest checkpoints", e);
            }
            LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Deletes guest checkpoints that a scan left behind after checkpoint creation failed. Each
        /// candidate must be the only checkpoint of its guest created within a past run's start and
        /// end window. That run's report must contain a CryptoSafeGuard section, and a "Failed to
        /// create guest checkpoint" log entry for that guest must fall within the same window.
        /// </summary>
        protected void DeleteOldGuestCheckpoints()
        {
            try
            {
                // Get all snapshots for guests
                var guestSnaps = HyperV.Msvm_ComputerSystem.Instances
                    .SelectMany(vm => HyperV.HyperVHelper.GetSnapshots(vm.Name).Select(snap => new { vm, snap }))
                    .Select(a => new
                    {
                        a,
                        dt = a.snap.DetermineCreationTime()
                    })
                    .Where(a => a.dt != null)
                    .Select(a => new SnapshotData { Guest = a.a.vm, Date = a.dt.Value, Snap = a.a.snap })
                    .ToList();

                // Only snapshots whose creation time could be determined are kept. Without any,
                // there is nothing to compare against.
                EventLog.LogDebug("CSG old checkpoints", string.Format("Found {0} guest checkpoints", guestSnaps.Count));
                if (guestSnaps.Count == 0)
                {
                    return;
                }

                foreach (var snap in guestSnaps)
                {
                    EventLog.LogDebug("CSG old checkpoints", string.Format("Guest: {0}, ID: {1}, Snap: {2}, Date: {3}",
                        snap.Guest.ElementName,
                        snap.Guest.Name,
                        snap.Snap.ElementName,
                        snap.Date));
                }

                // Fixed lower bound for both the log search and the report history search, so
                // older entries are ignored.
                DateTime begin = new DateTime(2017, 08, 25);

                // get log entries for guest CSG timeouts
                var guestEntries = (StandardLogService.GetInstance() as StandardLogService)
                                       ?.GetLatestEntriesFromFiles(50000, begin)
                                       ?.Where(entry => ((entry as StandardLogEntry)?.EventCategory.Contains("Failed to create guest checkpoint for ") ?? false))
                                       .Select(entry => entry as StandardLogEntry)
                                       .ToList();

                // The log filter matches the text PerformScan logs when it fails to create a guest
                // checkpoint. No such entries means no checkpoint qualifies.
                EventLog.LogDebug("CSG old checkpoints", string.Format("Found {0} csg guest timeout log entries", guestEntries.Count));
                if (guestEntries.Count == 0)
                {
                    return;
                }

                foreach (var entry in guestEntries)
                {
                    EventLog.LogDebug("CSG old checkpoints", string.Format("Entry: {0}", entry.DateTime));
                }

                // set a hard limit on fetch size
                int maxFetch = BackupHistory.GetInstance().FetchLatestSummariesByDate(string.Empty, 1000, begin).Count;
                // The number of summaries returned since the start date, requested with a count of
                // 1000, becomes the number of latest reports fetched.
                var reports = BackupHistory.GetInstance().FetchLatestReports(string.Empty, maxFetch, false);
                // Only reports that contain a CryptoSafeGuard section count, and their Hyper-V
                // sections provide the guest names.
                var allGuestInfo = reports
                    .Where(report => report.GetSections<CryptoSafeGuardSection>().Any())
                    .Select(report => new
                    {
                        Start = report.StartDateTime,
                        End = report.EndDateTime,
                        Job = report.JobName,
                        Key = report.Key,
                        Guests = report.GetSections<HyperVSection>()
                                    .Select(hvSection => hvSection.GenerateStats().GuestInfos)
                                    .Flatten()
                    })
                    .ToList();

                EventLog.LogDebug("CSG old checkpoints", string.Format("Found {0} reports with CSG sections", allGuestInfo.Count));
                if (allGuestInfo.Count == 0)
                {
                    return;
                }

                foreach (var info in allGuestInfo)
                {
                    EventLog.LogDebug("CSG old checkpoints", string.Format("Job: {0}, Start: {1}, End: {2}", info.Job, info.Start, info.End));
                    EventLog.LogDebug("CSG old checkpoints", string.Format("  Guests: {0}", info.Guests.Count()));
                }

                EventLog.LogDebug("CSG old checkpoints", "Processing...");

                // generate a list of checkpoints that "should" be gone
                List<SnapshotData> checkpointsToDelete = new List<SnapshotData>();
                // For each past run, only snapshots created between its start and end times are
                // candidates.
                foreach (var report in allGuestInfo)
                {
                    // get guest snapshots that came from the backup period
                    var possibleSnaps = guestSnaps.Where(snap => snap.Date >= report.Start && snap.Date <= report.End).ToList();
                    if (possibleSnaps.Count == 0)
                    {
                        EventLog.LogDebug("CSG old checkpoints", string.Format("No snapshots found for job '{0}' @ {1} - {2}", report.Job, report.Start, report.End));
                        continue;
                    }

                    EventLog.LogDebug("CSG old checkpoints", string.Format("Got possible snaps for {0} @ {1} - {2}", report.Job, report.Start, report.End));
                    foreach (var snap in possibleSnaps)
                    {
                        EventLog.LogDebug("CSG old checkpoints", string.Format("Guest: {0}, Snap: {1}, Date: {2}", snap.Guest.ElementName, snap.Snap.ElementName, snap.Date));
                    }

                    // for each guest in the report...
                    foreach (var guest in report.Guests)
                    {
                        // grab a list of snaps matching the guest
                        var relevantSnaps = possibleSnaps.Where(snap => guest.GuestName.Equals(snap.Guest.ElementName, StringComparison.OrdinalIgnoreCase)).ToList();
                        // Two or more snapshots of one guest in the same window cannot be told
                        // apart, so none of them is deleted.
                        if (relevantSnaps.Count > 1)
                        {
                            EventLog.LogDebug("CSG old checkpoints", string.Format("More than one snapshot found for guest {0} between {1} - {2}. Not deleting.", guest.GuestName, report.Start, report.End));
                            continue;
                        }

                        // grab the corresponding guest log timeout entries
                        foreach (var snap in relevantSnaps)
                        {
                            EventLog.LogDebug("CSG old checkpoints", string.Format("Checking snapshot {0} for log entries between {1} - {2}", snap.Snap.ElementName, report.Start, report.End));
                            // Log entries are matched to the snapshot's guest by its Name, and the
                            // entry must fall within the same run window.
                            foreach (var entry in guestEntries.Where(entry => entry.EventCategory.Contains(snap.Guest.Name)))
                            {
                                if (entry.DateTime >= report.Start && entry.DateTime <= report.End)
                                {
                                    EventLog.LogDebug("CSG old checkpoints", string.Format("Found old snapshot {0} for guest {1} with timed out log entry.", snap.Snap.ElementName, guest.GuestName));
                                    checkpointsToDelete.Add(snap);
                                    // One matching entry is enough, so each snapshot is added at
                                    // most once per report.
                                    break;
                                }
                            }
                        }
                    }
                }

                // delete any leftover snapshots in reverse chronological order
                foreach (var snap in checkpointsToDelete.OrderByDescending(x => x.Date))
                {
                    try
                    {
                        EventLog.LogDebug("CSG old checkpoints", string.Format("Deleting snapshot {0}", snap.Snap.ElementName));
                        // Snapshots are deleted newest first. A failure for one is logged and the
                        // loop moves on to the next.
                        HyperV.HyperVHelper.DeleteGuestSnapshot(snap.Snap, snap.Guest);
                        EventLog.LogDebug("CSG old checkpoints", string.Format("Deleted guest snapshot {0}", snap.Snap.ElementName));
                    }
                    catch (Exception e)
                    {
                        EventLog.LogError(ErrorLevel.Low, "CSG old checkpoints", "", "Failed to delete old checkpoint", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Can ignore if no Hyper-V
                EventLog.LogDebug("CSG old checkpoints", "No Hyper-V or error - skipping guest checkpoint deletion check.", e.ToString());
            }
        }

        /// <summary>
        /// Holds a snapshot with its guest. Date is filled when old checkpoints are listed and
        /// orders their deletion; PerformScan leaves it at its default because it only needs Snap
        /// and Guest for cleanup.
        /// </summary>
        private class SnapshotData
        {
            public DateTime Date { get; set; }
            public HyperV.Msvm_ComputerSystem Guest { get; set; }
            public HyperV.Msvm_VirtualSystemSettingData Snap { get; set; }
        }

        /// <summary>
        /// Runs the detector, and when guest scanning applies, first checkpoints and mounts the
        /// selected Hyper-V guests' VHDs so they are scanned as well. The outcome is returned,
        /// together with the condition and any skip or cancel status that the progress handler
        /// recorded. Mounts and checkpoints are always released in the finally blocks.
        /// </summary>
        private BackupReportStatus PerformScan(string executionKey, Activity myActivity, CryptoSafeGuardSection cryptoReportSection, BackupJob job, out BackupReportStatus? cryptoSafeGuardSkippedOrCancelledStatus, IVssBackupSelections vssSelections, out BackupCondition cond)
        {
            int csgStatus = 0;
            EventHandler<RansomwareDetectorProgressEventArgs> onScanningPathHandler;
            BackupReportStatus backupReportStatus = BackupReportStatus.None;
            cond = null;

            // Subscribed to a static event, so it receives progress for every detector run in the
            // process for as long as it stays subscribed. The finally block unsubscribes it.
            onScanningPathHandler = delegate (object sender, RansomwareDetectorProgressEventArgs args)
            {
                _watchdog?.Heartbeat("PerformScan");
                cryptoSafeGuardStatus.Progress(myActivity,
                    new RansomwareScannerProgress()
                    {
                        Action = RansomwareScannerAction.Scanning,
                        Args = args
                    });

                // FileCount only grows. It keeps the largest total seen, because progress reports
                // can arrive out of order.
                if (cryptoReportSection != null)
                {
                    cryptoReportSection.FileCount = Math.Max(cryptoReportSection.FileCount, args.PeriodicProgressData.TotalFiles);
                }

                // A status other than Okay means the user skipped or cancelled the scan. The
                // status is stored atomically because this handler can run on another thread, the
                // detector's token is cancelled, and the daemon is told which of the two happened.
                CryptoSafeGuardScanStatus status = cryptoSafeGuardStatus.ScanStatus;
                if (status != CryptoSafeGuardScanStatus.Okay)
                {
                    Interlocked.Exchange(ref csgStatus, (int)status);
                    if (!cryptoSafeGuardCancellationTokenSource.IsCancellationRequested)
                    {
                        cryptoSafeGuardCancellationTokenSource.Cancel();
                    }

                    if (cryptoReportSection != null)
                    {
                        // Cached conditions are only added to the section in the finally block, so
                        // skip and cancel conditions raised during the scan land in the report
                        // after it ends.
                        cryptoReportSection.AddCachedBackupCondition(new BackupCondition(BackupReporting.BackupConditionSeverity.MinorWarning, BackupConditionEnum.SKIPPED_RANSOMWARE_DETECTION, string.Empty, Category));
                    }

                    if (status == CryptoSafeGuardScanStatus.Skipped)
                    {
                        LogDebug("CryptoSafeGuard scan skipped");

                        FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeSkipCryptoSafeGuardScan(executionKey);
                    }
                    else
                    {
                        LogDebug("CryptoSafeGuard scan cancelled");

                        FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(executionKey);

                        if (cryptoReportSection != null)
                        {
                            cryptoReportSection.AddCachedBackupCondition(new BackupCondition(BackupReporting.BackupConditionSeverity.Critical, BackupConditionEnum.USER_CANCELLED_BACKUP, string.Empty, Category));
                        }
                    }
                }
            };

            RansomwareDetectorProgressNotifier.RansomwareDetectorProgressed += onScanningPathHandler;
            cryptoSafeGuardStatus.Progress(myActivity, new RansomwareScannerProgress() { Action = RansomwareScannerAction.Starting });

            try
            {
                cryptoSafeGuardCancellationTokenSource = new CancellationTokenSource();

                // Guest scanning needs the preference turned on and active VSS selections that
                // include files. Otherwise only the host paths are scanned.
                if (WelmeVio.Preferences.BasicPreferences.GetInstance().EnableCryptoSafeGuardGuestScan && vssSelections != null && vssSelections.HasActiveSelections && vssSelections.IncludeFiles)
                {
                    cryptoSafeGuardStatus.Progress(myActivity, new RansomwareScannerProgress() { Action = RansomwareScannerAction.QueryingGuestConfiguration });

                    using (var backup = VssFactory.CreateForBackup())
                    {
                        var wmc = backup.GetWriterMetadata();
                        var wm = GetHyperVMetadata(wmc);
                        var expandedSelections = wmc.ExpandSelections(vssSelections);

                        // Explicitly selecting the whole Hyper-V writer selects every guest.
                        bool allHyperVSelected = vssSelections.ExplicitlySelectedWriters.Contains(ComponentUtil.HyperVGuid);

                        List<WriterMetadata.Component> guests = new List<WriterMetadata.Component>();
                        Dictionary<string, string> vhdsToScan = new Dictionary<string, string>();
                        if (wm != null)
                        {
                            guests = SelectedHyperVGuests(wm, expandedSelections, allHyperVSelected).ToList();
                            ApplyGuestExclusions(guests);
                            vhdsToScan = GetVhdsToScan(backup, wm, guests);
                            // PathsToScan is reset only when Hyper-V metadata exists, so the
                            // mounted volumes from this run are the only guest paths scanned.
                            PathsToScan = new List<RansomwareDetectorPath>();
                        }

                        // With no VHDs to scan, no checkpoints are taken and only the host paths
                        // are scanned.
                        if (vhdsToScan.Count > 0)
                        {
                            // Origin point for checkpoint / snapshot structure
                            List<SnapshotData> snapData = new List<SnapshotData>();

                            // Hyper-V Guests
                            foreach (var selectedHyperVGuest in guests)
                            {
                                try
                                {
                                    EventLog.LogDebug("CSG guest checkpoint", string.Format("Creating checkpoint for guest {0} - {1}", selectedHyperVGuest.Caption, selectedHyperVGuest.ComponentName));
                                    _watchdog?.Heartbeat("PerformScan");

                                    // Create a snapshot of the machine so it cannot be mutated during the scan, which would cause inconsistency
                                    // Doesn't matter if it has children, or is running, which is the point
                                    HyperV.Msvm_VirtualSystemSettingData snap = HyperV.HyperVHelper.CreateGuestSnapshot(selectedHyperVGuest.ComponentName);

                                    // A null snapshot is neither renamed nor recorded, so nothing
                                    // is deleted for that guest afterwards.
                                    if (snap != null)
                                    {
                                        try
                                        {
                                            string snapName = string.Format("CryptoSafeGuard - {0} - {1} ({2} - {3})", JobName, executionKey, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
                                            // Cut to the first 100 characters, so a 130-character
                                            // name keeps 100 characters.
                                            if (snapName.Length > 100)
                                            {
                                                // hyper-v truncates these names anyway so we may as well do it to prevent exceptions
                                                snapName = snapName.Substring(0, 100);
                                            }
                                            HyperV.HyperVHelper.RenameGuestSnapshot(selectedHyperVGuest.ComponentName, snap, snapName);
                                        }
                                        catch (Exception ex)
                                        {
                                            EventLog.LogError
                                                (
                                                    ErrorLevel.Low,
                                                    string.Format("Failed to rename guest snapshot {0}", selectedHyperVGuest.ComponentName),
                                                    string.Empty,
                                                    "guest checkpoint naming",
                                                    ex
                                                );
                                        }
                                        // Guest is looked up by its component id. If no matching
                                        // system is found, it is null, and the failure condition
                                        // later shows lsUnknown.
                                        HyperV.Msvm_ComputerSystem guest = HyperV.HyperVHelper.GetComputerSystemFromId(selectedHyperVGuest.ComponentName).FirstOrDefault();

                                        // For cleanup afterwards
                                        snapData.Add(new SnapshotData { Snap = snap, Guest = guest });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    EventLog.LogError
                                        (
                                            ErrorLevel.Low,
                                            string.Format("Failed to create guest checkpoint for {0}", selectedHyperVGuest.ComponentName),
                                            string.Empty,
                                            "guest checkpoint creation",
                                            ex
                                        );

                                    // A guest whose checkpoint could not be created still has its
                                    // VHDs mounted and scanned. Only this major warning, tagged
                                    // with the guest's component name, marks it.
                                    cryptoReportSection?.AddCondition
                                        (
                                            new BackupCondition
                                                (
                                                    WelmeVio.BA.BackupReporting.BackupConditionSeverity.MajorWarning,
                                                    BackupConditionEnum.RANSOMWARE_GUEST_CHECKPOINT_TIMEOUT,
                                                    selectedHyperVGuest.ComponentName,
                                                    Category
                                                )
                                        );
                                }
                            }

                            // Groups the VHD paths by volume root, so mounting proceeds volume by
                            // volume.
                            Dictionary<Path, List<Path>> commonRoots = CombinePathsToCommonRoots(vhdsToScan.Keys);
                            try
                            {
                                // Mount them all
                                List<MountToolLib.IMountableDrive> mountedDrives = new List<MountToolLib.IMountableDrive>();
                                List<MountToolLib.IMountablePartition> mountedPartitions = new List<MountToolLib.IMountablePartition>();
                                try
                                {
                                    foreach (var vhdVolume in commonRoots)
                                    {
                                        foreach (var vhdPath in vhdVolume.Value)
                                        {
                                            _watchdog?.Heartbeat("PerformScan");
                                            MountVhd(vhdPath, mountedDrives, mountedPartitions, vhdsToScan);
                                        }
                                    }

                                    // The scan runs only after every VHD has been tried. MountVhd
                                    // catches its own failures, so a bad VHD only leaves its
                                    // volumes out of PathsToScan.
                                    backupReportStatus = RansomwareScanWorker(job, out cond);
                                }
                                catch (Exception ex)
                                {
                                    EventLog.LogError(ErrorLevel.Medium, "Crypto vss snapshot", "", "Failed to get device path for snapshot", ex);
                                }
                                finally
                                {
                                    // Partitions are unmounted before their drives, and each
                                    // unmount is tried even if an earlier one failed.
                                    cryptoSafeGuardStatus.Progress(myActivity, new RansomwareScannerProgress() { Action = RansomwareScannerAction.UnmountingGuestVhds });

                                    // Unmount
                                    foreach (var vhd in mountedPartitions)
                                    {
                                        try
                                        {
                                            _watchdog?.Heartbeat("PerformScan");
                                            if (vhd != null)
                                            {
                                                vhd.Unmount(true);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            EventLog.LogError
                                                (
                                                    ErrorLevel.Medium,
                                                    "Crypto VSS unmount",
                                                    string.Empty,
                                                    string.Format("Failed to unmount partition {0}", vhd?.ExposedPath),
                                                    ex
                                                );
                                        }
                                    }

                                    foreach (var vhd in mountedDrives)
                                    {
                                        try
                                        {
                                            _watchdog?.Heartbeat("PerformScan");
                                            if (vhd != null)
                                            {
                                                vhd.Unmount(true);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            EventLog.LogError
                                                (
                                                    ErrorLevel.Medium,
                                                    "Crypto VSS unmount",
                                                    string.Empty,
                                                    string.Format("Failed to unmount drive {0}", vhd?.ExposedPath),
                                                    ex
                                                );
                                        }
                                    }

                                    // Checkpoints are removed only after the VHDs are unmounted. A
                                    // failed deletion adds a major warning naming the snapshot and
                                    // guest, and the checkpoint stays behind for
                                    // DeleteOldGuestCheckpoints to consider.
                                    foreach (var guest in snapData)
                                    {
                                        try
                                        {
                                            _watchdog?.Heartbeat("PerformScan");
                                            HyperV.HyperVHelper.DeleteGuestSnapshot(guest.Snap, guest.Guest);
                                        }
                                        catch (Exception ex)
                                        {
                                            cryptoReportSection?.AddCondition
                                                (
                                                    new BackupCondition
                                                        (
                                                            WelmeVio.BA.BackupReporting.BackupConditionSeverity.MajorWarning,
                                                            BackupConditionEnum.RANSOMWARE_GUEST_CHECKPOINT_NOT_DELETED,
                                                            string.Format(lsSnapshotFromGuest, guest.Snap?.ElementName ?? lsUnknown, guest.Guest?.ElementName ?? lsUnknown), 
                                                            Category
                                                        )
                                                );
                                            EventLog.LogError
                                                (
                                                    ErrorLevel.Low,
                                                    string.Format("Failed to delete guest checkpoint {0} ({1}) for guest {2}", guest.Snap?.ElementName ?? "unknown", guest.Snap?.ConfigurationID ?? "unknown", guest.Guest?.ElementName ?? "unknown"),
                                                    string.Empty,
                                                    "guest checkpoint deletion",
                                                    ex
                                                );
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If anything outside the inner handlers fails, for example
                                // grouping the paths, the detector still runs over whatever paths
                                // PathsToScan holds.
                                EventLog.LogError(ErrorLevel.Medium, "Crypto vss snapshot", "", "Failed creating snapshot of Hyper-V guests - guests will not be scanned. Host files will be scanned.", ex);
                                backupReportStatus = RansomwareScanWorker(job, out cond);
                            }
                        }
                        else
                        {
                            backupReportStatus = RansomwareScanWorker(job, out cond);
                        }
                    }
                }
                else
                {
                    backupReportStatus = RansomwareScanWorker(job, out cond);
                }
            }
            finally
            {
                System.Threading.Thread.Sleep(3000); // give event listener some time to pick last events
                // The source is disposed, but the field still references it until the next
                // PerformScan creates a new one.
                cryptoSafeGuardCancellationTokenSource.Dispose();
                RansomwareDetectorProgressNotifier.RansomwareDetectorProgressed -= onScanningPathHandler;

                // CompareExchange with identical values is an atomic read of the status that the
                // handler wrote. csgStatus starts at 0 and the handler only writes it when the
                // scan status is not Okay.
                CryptoSafeGuardScanStatus skipOrCancelStatus = (CryptoSafeGuardScanStatus)Interlocked.CompareExchange(ref csgStatus, 0, 0);

                if (skipOrCancelStatus == CryptoSafeGuardScanStatus.Okay)
                {
                    cryptoSafeGuardSkippedOrCancelledStatus = null;
                }
                else
                {
                    // A user skip becomes Skipped and anything else recorded becomes Cancelled.
                    // RansomwareScan lets this value override the detector's status.
                    cryptoSafeGuardSkippedOrCancelledStatus = skipOrCancelStatus == CryptoSafeGuardScanStatus.Skipped ? BackupReportStatus.Skipped : BackupReportStatus.Cancelled;
                }

                if (cryptoReportSection != null)
                {
                    // Moves the skip and cancel conditions cached during the scan into the
                    // section.
                    cryptoReportSection.AddConditions(cryptoReportSection.CachedBackupConditions);
                }
            }

            return backupReportStatus;
        }

        /// <summary>
        /// Runs one scan for the job and records its outcome. While the product status is
        /// CriticalBackup, no scan runs and the backup is blocked. Otherwise the scan runs under
        /// the mutex. The condition then updates the job status and sends SMS alerts, and the
        /// result updates the grace period.
        /// </summary>
        private BackupReportStatus RansomwareScan(Activity myActivity, IVssBackupSelections vssSelections, string executionKey, out DateTime endDateTime)
        {
            endDateTime = default(DateTime);
            BackupReportStatus status = BackupReportStatus.None;

            BackupReportStatus? cryptoSafeGuardSkippedOrCancelledStatus = null;
            CryptoSafeGuardSection cryptoReportSection = CryptoSafeGuardSection;
            BackupJob job = GetBackupJob(cryptoReportSection);

            // The job could not be fetched. GetBackupJob has already set the section's Result to
            // Error, so StepRansomwareScan ends as Warning and continues.
            if (job == null)
            {
                return BackupReportStatus.MajorWarnings;
            }

            try
            {
                BackupCondition cond = null;
                // Suspended mode: without scanning, a critical blocking condition is added and
                // MajorWarnings is returned.
                if (ProductConfig.CryptoSafeGuardJobStatus == CryptoSafeGuardJobStatus.CriticalBackup)
                {
                    cond = new BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.Critical, BackupConditionEnum.BLOCKED_BECAUSE_OF_RANSOMWARE, lsRansomwareSuspendedAdditionalInfo);
                    status = BackupReportStatus.MajorWarnings;
                }
                else
                {
                    // Check will not run if another instance is running
                    bool completedWithoutSkip = true;
                    Mutex mutex = null;
                    try
                    {
                        // Opens the named mutex if it exists, and creates it otherwise. Creating
                        // it with initiallyOwned false means ownership comes only from WaitOne.
                        if (!Mutex.TryOpenExisting(RansomwareScanMutexName, out mutex))
                        {
                            mutex = new Mutex(false, RansomwareScanMutexName);
                        }

                        LogDebug(string.Format("Waiting on mutex {0}", RansomwareScanMutexName));

                        // WaitOne(0) does not wait. False means another scan holds the mutex, so
                        // this scan is skipped. If opening or creating the mutex threw, the flag
                        // stays true and the scan runs without holding the lock.
                        completedWithoutSkip = mutex != null ? mutex.WaitOne(0) : true;
                    }
                    catch(Exception)
                    {
                        mutex = null;
                    }

                    if (completedWithoutSkip)
                    {
                        LogDebug(string.Format("Mutex {0} says yes", RansomwareScanMutexName));
                        try
                        {
                            status = PerformScan(executionKey, myActivity, cryptoReportSection, job, out cryptoSafeGuardSkippedOrCancelledStatus, vssSelections, out cond);
                        }
                        finally
                        {
                            try
                            {
                                LogDebug(string.Format("Releasing mutex {0}", RansomwareScanMutexName));
                                // Released in a finally block even when the scan throws, so the
                                // next scan can take the mutex.
                                mutex?.ReleaseMutex();
                            }
                            catch(Exception ex)
                            {
                                LogError(ErrorLevel.Medium, string.Empty, string.Format("Failed to release mutex {0}", RansomwareScanMutexName), ex);
                            }
                        }
                    }
                    else
                    {
                        // Another scan was running. The informational condition is added, and
                        // Skipped is returned without touching the job status.
                        cond = new BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.Information, BackupConditionEnum.RANSOMWARE_SKIPPED_BECAUSE_MULTIPLE_INSTANCES);
                        status = BackupReportStatus.Skipped;
                    }
                }

                if (cond != null)
                {
                    cryptoReportSection?.AddCondition(cond);
                    // Unexpected errors and multiple-instance skips leave the job status alone.
                    // Every other condition is treated as a detection that can move the job toward
                    // grace period or CriticalBackup.
                    if (cond.Code != BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR && cond.Code != BackupConditionEnum.RANSOMWARE_SKIPPED_BECAUSE_MULTIPLE_INSTANCES)
                    {
                        CryptoSafeGuardJobStatus oldJobStatus = ProductConfig.CryptoSafeGuardJobStatus;
                        CryptoSafeGuardJobStatus newJobStatus = GetNewJobStatus(job, cond.Code);

                        // SMS alerts are checked against the old status before the new one is
                        // written.
                        SendSmsAlertsIfRequired(myActivity, oldJobStatus, newJobStatus);
                        SetCryptoSafeGuardJobStatus(oldJobStatus, newJobStatus);
                    }
                }

                if (cryptoSafeGuardStatus != null)
                {
                    // The Finished progress is reported only when the user neither skipped nor
                    // cancelled.
                    if (cryptoSafeGuardStatus.ScanStatus == CryptoSafeGuardScanStatus.Okay)
                    {
                        cryptoSafeGuardStatus?.Progress(myActivity, new RansomwareScannerProgress() { Action = RansomwareScannerAction.Finished });
                    }

                    if (cryptoReportSection != null)
                    {
                        endDateTime = DateTimeEx.UtcNow;
                        // Result, end time and duration are only set when a status object and a
                        // report section both exist.
                        cryptoReportSection.Result = GetCryptoSafeGuardResult(cryptoSafeGuardSkippedOrCancelledStatus, job, cond);
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Medium, "RansomwareScan", string.Empty, "An unexpected error occurred inside RansomwareScan method", e);
                cryptoReportSection?.AddCondition(new BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.MajorWarning, BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR));
                cryptoReportSection.Result = CryptoSafeGuardResult.Error;
            }

            // The grace period bookkeeping runs after every path through this method except the
            // early return for a missing job. Any result other than Clear counts as an unsafe
            // scan.
            UpdateCryptoSafeGuardGracePeriod(cryptoReportSection.Result, job);

            if (endDateTime != default(DateTime))
            {
                cryptoReportSection.ScanDuration = endDateTime - cryptoSafeGuardStatus.StartTime;
            }
            // A recorded skip or cancel overrides the detector's status. For example, a user skip
            // during a clean scan returns Skipped.
            return cryptoSafeGuardSkippedOrCancelledStatus.GetValueOrDefault(status);
        }

        /// <summary>
        /// An alert goes out when the job leaves NoIssue, or when it moves from grace period to
        /// CriticalBackup. NoIssue to InGracePeriod sends one, and InGracePeriod staying
        /// InGracePeriod sends none.
        /// </summary>
        private void SendSmsAlertsIfRequired(Activity myActivity, CryptoSafeGuardJobStatus oldJobStatus, CryptoSafeGuardJobStatus newJobStatus)
        {
            bool isDegrading = oldJobStatus == CryptoSafeGuardJobStatus.NoIssue && newJobStatus != CryptoSafeGuardJobStatus.NoIssue;
            bool isHardening = oldJobStatus == CryptoSafeGuardJobStatus.InGracePeriod && newJobStatus == CryptoSafeGuardJobStatus.CriticalBackup;
            if (isDegrading || isHardening)
            {
                cryptoSafeGuardStatus?.Progress(myActivity, new RansomwareScannerProgress() { Action = RansomwareScannerAction.SendingAlerts });
                SendSms(newJobStatus);
            }
        }

        /// <summary>
        /// A skip or cancel takes priority over the condition. With neither, no condition means
        /// Clear, and an unexpected error means Error. Possible detections and any other condition
        /// codes depend on the grace period, while an unlikely detection is reported the same way
        /// either way.
        /// </summary>
        private CryptoSafeGuardResult GetCryptoSafeGuardResult(BackupReportStatus? cryptoSafeGuardSkippedOrCancelledStatus, BackupJob job, BackupCondition cond)
        {
            CryptoSafeGuardResult result;

            if (!cryptoSafeGuardSkippedOrCancelledStatus.HasValue)
            {
                bool isInGracePeriod = CryptoSafeGuardSettings.GetInstance().IsInGracePeriod(job.Key);

                if (cond == null)
                {
                    result = CryptoSafeGuardResult.Clear;
                }
                else if (cond.Code == BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR)
                {
                    result = CryptoSafeGuardResult.Error;
                }
                else if (cond.Code == BackupConditionEnum.RANSOMWARE_POSSIBLE_DETECTION)
                {
                    result = isInGracePeriod
                        ? CryptoSafeGuardResult.PossibleDetectionDuringGracePeriod
                        : CryptoSafeGuardResult.PossibleDetection;
                }
                else if (cond.Code == BackupConditionEnum.RANSOMWARE_UNLIKELY_DETECTION)
                {
                    result = CryptoSafeGuardResult.UnlikelyDetection;
                }
                else
                {
                    result = isInGracePeriod
                        ? CryptoSafeGuardResult.DetectionDuringGracePeriod
                        : CryptoSafeGuardResult.Detection;
                }
            }
            else
            {
                if (cryptoSafeGuardSkippedOrCancelledStatus == BackupReportStatus.Skipped)
                {
                    result = CryptoSafeGuardResult.Skipped;
                }
                else
                {
                    result = CryptoSafeGuardResult.Cancelled;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null if the daemon call throws. In that case an unexpected-error condition is
        /// added and the section's Result is set to Error.
        /// </summary>
        private BackupJob GetBackupJob(CryptoSafeGuardSection cryptoReportSection)
        {
            try
            {
                return FlexibleBADaemonProxy.Instance.Jobs.FetchJob(JobKey);
            }
            catch (Exception exception)
            {
                EventLog.LogError(ErrorLevel.Medium, "RansomwareScan", string.Empty, string.Format("Error occurred during ransomware scan - exception when fetching backup job with key {0}", JobKey), exception);
                cryptoReportSection?.AddCondition(new BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.MajorWarning, BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR));
                cryptoReportSection.Result = CryptoSafeGuardResult.Error;
                return null;
            }
        }

        /// <summary>
        /// Only a Clear result counts as a safe scan. Skipped, cancelled and error results are all
        /// recorded as unsafe, and the settings are saved each time.
        /// </summary>
        private void UpdateCryptoSafeGuardGracePeriod(CryptoSafeGuardResult result, BackupJob job)
        {
            CryptoSafeGuardSettings cryptoSafeGuardSettings = CryptoSafeGuardSettings.GetInstance();

            if (result == CryptoSafeGuardResult.Clear)
            {
                cryptoSafeGuardSettings.SafeScanComplete(job.Key);
            }
            else
            {
                cryptoSafeGuardSettings.UnsafeScanComplete(job.Key);
            }

            cryptoSafeGuardSettings.Save();
        }

        /// <summary>
        /// Writes only real changes. Once the status is CriticalBackup, this method never moves it
        /// to anything else.
        /// </summary>
        private void SetCryptoSafeGuardJobStatus(CryptoSafeGuardJobStatus oldJobStatus, CryptoSafeGuardJobStatus newJobStatus)
        {
            if (oldJobStatus != newJobStatus && oldJobStatus != CryptoSafeGuardJobStatus.CriticalBackup)
            {
                ProductConfig.CryptoSafeGuardJobStatus = newJobStatus;
            }
        }

        /// <summary>
        /// A detection outside the grace period gives CriticalBackup. An unlikely detection, or any
        /// detection inside the grace period, gives InGracePeriod.
        /// </summary>
        private CryptoSafeGuardJobStatus GetNewJobStatus(BackupJob job, BackupConditionEnum condition)
        {
            bool isInGracePeriod = CryptoSafeGuardSettings.GetInstance().IsInGracePeriod(job.Key);
            bool ignoreUnlikeliness = condition == BackupConditionEnum.RANSOMWARE_UNLIKELY_DETECTION;

            if (!isInGracePeriod && !ignoreUnlikeliness)
            {
                return CryptoSafeGuardJobStatus.CriticalBackup;
            }

            return CryptoSafeGuardJobStatus.InGracePeriod;
        }

        /// <summary>
        /// Each local path is used as both source and exposed path, with no VSS name, VHD or
        /// partition. Mounted guest volumes follow. The sequence is lazy, so PathsToScan is read
        /// when Detect enumerates it.
        /// </summary>
        protected IEnumerable<RansomwareDetectorPath> FinalisePathsForRansomwareScan(IEnumerable<string> locals)
        {
            foreach (string localPath in locals)
            {
                yield return new RansomwareDetectorPath(localPath, localPath, null, null, null);
            }

            foreach (RansomwareDetectorPath path in PathsToScan)
            {
                yield return path;
            }
        }

        /// <summary>
        /// Any exception here, including the one thrown by an engine that does not override
        /// PathsForRansomwareScan, becomes MajorWarnings with an unexpected-error condition. That
        /// condition does not change the job status.
        /// </summary>
        private BackupReportStatus RansomwareScanWorker(BackupJob job, out BackupCondition cond)
        {
            BackupReportStatus status;
            try
            {
                IEnumerable<RansomwareDetectorPath> paths = FinalisePathsForRansomwareScan(PathsForRansomwareScan);
                Detect(paths, job, JobKey, CryptoSafeGuardIncrementalScanEpoch, out status, out cond);
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Medium, "CryptoSafeGuard detection", string.Empty, "An unexpected error occurred during the CryptoSafeGuard detection step", e);

                cond = new BackupCondition(BackupReporting.BackupConditionSeverity.MajorWarning, BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR);
                status = BackupReportStatus.MajorWarnings;
            }

            return status;
        }

        // Which engines can run concurrently with this engine by engine type (e.g. IMAGE)
        public virtual BackupEngineType[] CompatibleEnginesForConcurrentBackup
        {
            // Empty by default, so no other engine type may run concurrently unless a subclass
            // lists it.
            get { return new BackupEngineType[]{}; }
        }

        // The engines which can run concurrently are standard engines
        public virtual BackupEngineType[] CompatibleStandardEnginesForConcurrentBackup
        {
            get { return new BackupEngineType[] { }; }
        }

        /// <summary>
        /// The interface entry point always runs the workflow without skipping.
        /// </summary>
        void IWorkflow.ExecuteWorkflow()
        {
            ExecuteWorkflow(false);
        }

        public virtual bool IsFullUserEnvironmentRequired
        {
            get
            {
                return ForceFullUserEnvironment;
            }
        }

        public virtual string BackupSubFolder
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual CryptoSafeGuardSection CryptoSafeGuardSection
        {
            get { return null; }
        }

        public virtual ForensicSection ForensicSection
        {
            get { return null; }
        }
        #endregion
        #region INetOnlyID Members

        public virtual bool IsNetOnlyIDRequired { get { return false; } }

        /// <summary>
        /// The base class never needs these credentials. Reading or writing them fails a debug
        /// assertion and then throws, so an engine that returns true from IsNetOnlyIDRequired must
        /// override all three.
        /// </summary>
        public virtual string NetOnlyIDUserName { get { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDUserName"); } set { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDUserName");} }
        public virtual string NetOnlyIDDomain { get { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDDomain"); } set { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDDomain");} }
        public virtual string NetOnlyIDPassword { get { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDPassword"); } set { Debug.Assert(IsNetOnlyIDRequired); throw new InvalidOperationException("IsNetOnlyIDRequired is false, don't call NetOnlyIDPassword");} }  
        #endregion

        public virtual bool LogSBS08BackupEvents
        {
            get { return true; }
        }

        /// <summary>
        /// By default the service never prevents the backup and supplies no prevention section.
        /// </summary>
        public virtual void PreExecutionConfigureByService(out bool preventBackup, out BackupReportSection preventionSection)
        {
            preventBackup = false;
            preventionSection = null;
        }

        /// <summary>
        /// The default option is Skip, so the base class returns just the overall and restore
        /// dependencies. With Queue, a sequential dependency on the job is added first.
        /// </summary>
        public virtual BackupJobDependency[] GetDependencies(BackupJob job)
        {
            List<BackupJobDependency> dependencies = new List<BackupJobDependency>();

            if (this.JobParallelExecutionOption == ParallelExecutionOption.Queue)
            {
                dependencies.Add(new SequentialJobDependency(job));
            }

            dependencies.Add(new OverallDependency());
            dependencies.Add(BackupJobs.Dependencies.RestoreDependency.GetInstance());
            return dependencies.ToArray();
        }

        public virtual ParallelExecutionOption JobParallelExecutionOption
        {
            get { return ParallelExecutionOption.Skip; }
        }

        /// <summary>
        /// Takes the highest section status in the enum's numeric order, starting from Unknown.
        /// With no sections the result is Unknown.
        /// </summary>
        public BackupReportStatus Status
        {
            get
            {
                BackupReportStatus result = BackupReportStatus.Unknown;
                foreach (BackupReportSection report in BackupReportSections)
                {
                    if (report.Status > result)
                        result = report.Status;
                }
                return result;
            }
        }

        /// <summary>
        /// Groups paths by volume root and keeps input order within each group. "D:\a.vhdx",
        /// "E:\b.vhdx" and "D:\c.vhdx" give D:\ with two paths and E:\ with one.
        /// </summary>
        protected Dictionary<Path, List<Path>> CombinePathsToCommonRoots(IEnumerable<string> paths)
        {
            Dictionary<Path, List<Path>> commonRoots = new Dictionary<Path, List<Path>>();
            foreach (string path in paths)
            {
                Path newPath = Path.FromString(path);
                Path volumeRoot = newPath.VolumeRoot;

                if (!commonRoots.ContainsKey(volumeRoot))
                {
                    commonRoots[volumeRoot] = new List<Path>();
                }

                commonRoots[volumeRoot].Add(newPath);
            }
            return commonRoots;
        }

        /// <summary>
        /// Runs each step in queue order. Enumerating the queue does not dequeue, so the same queue
        /// can be reused. After a step returns false or throws, every later step receives SkipStep,
        /// and with skip set every step does. Exceptions are collected, and myExceptionSection is
        /// replaced only when one occurred.
        /// </summary>
        protected void ExecuteWorkflowSteps(bool skip, ActivityCollection myActivities, Queue mySteps, BackupConditionEnum unhandledExceptionConditionCode, ref ExceptionSection myExceptionSection)
        {
            ExceptionSection es = new ExceptionSection();
            bool errorOccured = false;

            LogMethodStart();
            bool skipStep = skip;
            foreach (GenericStep step in mySteps)
            {
                // Normal execution
                if (!skipStep)
                {
                    try
                    {
                        if (step(myActivities, StepCommand.RunStep) == false)
                        {
                            // Step failed, skip all remaining steps
                            skipStep = true;
                        }
                    }
                    catch (Exception e)
                    {
                        errorOccured = true;

                        es.AddException(unhandledExceptionConditionCode, e);
                        LogError(ErrorLevel.Medium, unhandledExceptionConditionCode, e);

                        // Step failed, skip all remaining steps
                        skipStep = true;
                    }
                }
                // Not execution, ie. "Skip because previous error" or "Skip"
                else
                {
                    try
                    {
                        // Exceptions thrown while skipping are recorded, but skipping simply
                        // continues.
                        step(myActivities, StepCommand.SkipStep);
                    }
                    catch (Exception e)
                    {
                        errorOccured = true;

                        es.AddException(unhandledExceptionConditionCode, e);
                        LogError(ErrorLevel.Medium, unhandledExceptionConditionCode, e);
                    }
                }
            }

            if (errorOccured)
            {
                myExceptionSection = es;
            }

            LogMethodEnd();
        }

        /// <summary>
        /// A licensed engine passes unless the product acts as working from home without a backup
        /// care trial, beta or subscription, which reports LICENSING_NO_WFH_SUBSCRIPTION. An
        /// unlicensed engine reports the unlicensed code, or the feature-not-supported code on
        /// alternate editions.
        /// </summary>
        public bool DoLicenseCheck(BackupDestination dest, BACapabilities capability, BackupConditionEnum unlicensed, BackupConditionEnum featureNotSupported, out BackupConditionEnum condition)
        {
            condition = unlicensed;
            if (IsLicensed(true, dest))
            {
                if (EditionManager.ActAsWorkingFromHome == false)
                {
                    return true;
                }

                if (BAProductManager.GetInstance().HasBackupCareTrialOrBetaOrSubscription(false))
                {
                    return true;
                }

                condition = BackupConditionEnum.LICENSING_NO_WFH_SUBSCRIPTION;
                return false;
            }

            condition = AdjustConditionForAlternateEdition(unlicensed, featureNotSupported, capability);
            return false;
        }

        /// <summary>
        /// Picks the alternate-edition code only when the edition is alternate and its capabilities
        /// do not allow this feature.
        /// </summary>
        public static BackupConditionEnum AdjustConditionForAlternateEdition(BackupConditionEnum fullVersion, BackupConditionEnum alternateEdition, BACapabilities capability)
        {
            if (EditionManager.IsAlternateEdition && !BALicenseManager.GetInstance().EditionCapabilitiesAllowed(capability))
            {
                return alternateEdition;
            }

            return fullVersion;
        }

        /// <summary>
        /// A null activity is ignored. Otherwise the end time is passed through, and it may be the
        /// default value.
        /// </summary>
        protected void FinaliseActivity(Activity activity, BackupReportStatus status, DateTime endDateTime = default(DateTime))
        {
            _watchdog?.Heartbeat("FinaliseActivity");

            if (activity != null)
            {
                activity.End(GetActivityStatusForReport(status), endDateTime);
            }
        }

        /// <summary>
        /// Returns true when the caller should return at once: after registering the activity on
        /// setup, or after ending it as Skipped. Returns false once the activity has started and
        /// the caller should do the work.
        /// </summary>
        protected bool ProcessAtomicStep(ActivityCollection root, StepCommand stepCommand, string activityKey, string activityDescription, out Activity activity)
        {
            if (stepCommand == StepCommand.SetupActivity)
            {
                activity = root.AddActivityAtomic(activityKey, activityDescription);
                return true;
            }

            activity = root[activityKey];
            if (stepCommand == StepCommand.SkipStep)
            {
                activity.Start();
                activity.End(ActivityStatus.Skipped);
                return true;
            }

            activity.Start();
            return false;
        }

        public virtual bool PostStepActive(BackupJob job)
        {
            return false;
        }

        public virtual ArrayList UI_PostStepControl(BackupJob job)
        {
            return null;
        }

        #region Required Services

        /// <summary>
        /// Only a startup type of exactly "Disabled" counts as not enabled. If the service status
        /// cannot be read, VSS is assumed to be enabled.
        /// </summary>
        public virtual bool IsVssEnabled()
        {
            bool running = false;
            try
            {
                running = (BAService.GetStartupType(BAServiceType.VSS) != "Disabled");
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Medium, "BackupEngine", "IsVSSEnabled", "Error determining service status for VSS", e);
                running = true;
            }

            return running;
        }
        #endregion
        public virtual IReportCollator ReportCollator
        {
            get { return null; }
        }

        /// <summary>
        /// Throws by default, and the destination overload forwards here, so an engine with
        /// settings UI must override one of the two.
        /// </summary>
        public virtual AutosizingSettingContainer GetEngineControl()
        {
            throw new NotImplementedException(string.Format("{0}() not implemented", nameof(GetEngineControl)));
        }

        public virtual AutosizingSettingContainer GetEngineControl(BackupDestination destination)
        {
            return GetEngineControl();
        }

        public virtual void InitializeReliabilityDefaults(BackupDestination destination)
        {
            //Do nothing as default
        }

        /// <summary>
        /// Returns the first embedded engine of the given type, or null. Each embedded engine is
        /// cast to BackupEngine.
        /// </summary>
        public BackupEngine GetEmbeddedEngine(BackupEngineType type)
        {
            foreach (BackupEngine e in this.EmbeddedEngines)
            {
                if (e.BackupEngineType == type)
                {
                    return e;
                }
            }

            return null;
        }

        public virtual bool SupportsFilesAndFoldersForDestination(BackupDestination destination)
        {
            return true;
        }

        /// <summary>
        /// Converts the condition to its error number and title, so log entries and report
        /// conditions share the same codes.
        /// </summary>
        protected void LogError(ErrorLevel level, BackupConditionEnum condition)
        {
            base.LogError(level, BackupConditionData.ToErrorNumber(condition), BackupConditionData.ToErrorTitle(condition));
        }

        protected void LogError(ErrorLevel level, BackupConditionEnum condition, Exception e)
        {
            base.LogError(level, BackupConditionData.ToErrorNumber(condition), BackupConditionData.ToErrorTitle(condition), e);
        }

        public virtual EngineOperationMode OperationMode
        {
            get { return EngineOperationMode.Main; }
        }

        public virtual string UI_GetEngineOptionsCaption()
        {
            return this.UI_GetName();
        }

        public virtual Image UI_GetImage(int size)
        {
            return null; 
        }

        /// <summary>
        /// Converts the report section status to what should be reported in the activity
        /// </summary>
        public static ActivityStatus GetActivityStatusForReport(BackupReportStatus status)
        {
            // MajorWarnings has no case of its own and, like any unlisted status, falls to
            // Warning.
            switch (status)
            {
                case BackupReportStatus.None:
                    return ActivityStatus.NotStarted;

                case BackupReportStatus.Errors:
                    return ActivityStatus.Error;

                case BackupReportStatus.Success:
                    return ActivityStatus.Success;

                case BackupReportStatus.Skipped:
                    return ActivityStatus.Skipped;

                case BackupReportStatus.Cancelled:
                    return ActivityStatus.Cancelled;

                case BackupReportStatus.MinorWarnings:
                    return ActivityStatus.Warning;

                default:
                    return ActivityStatus.Warning;
            }
        }

        public static ActivityStatus GetActivityStatusForReport(BackupReportSection report)
        {
            // A missing report counts as not started.
            return GetActivityStatusForReport(report == null ? BackupReportStatus.None : report.Status);
        }

        /// <summary>
        /// Converts the report section statuses to what should be reported in the activity
        /// </summary>
        public static ActivityStatus GetActivityStatusForReport(BackupReportSection[] reports)
        {
            // Later sections can override earlier ones. Errors always sets Error, Cancelled always
            // sets Cancelled, warnings never replace Error, and Skipped only replaces Success or
            // Cancelled. For example, Errors then Cancelled gives Cancelled, while Cancelled then
            // Errors gives Error.
            if (reports == null || reports.Length == 0)
            {
                return ActivityStatus.NotStarted;
            }

            ActivityStatus act = ActivityStatus.Success;
            foreach (BackupReportSection report in reports)
            {
                if (report.Status == BackupReportStatus.Cancelled)
                    act = ActivityStatus.Cancelled;

                if (report.Status == BackupReportStatus.Errors)
                    act = ActivityStatus.Error;

                if (report.Status == BackupReportStatus.MajorWarnings && act != ActivityStatus.Error)
                    act = ActivityStatus.Warning;

                if (report.Status == BackupReportStatus.MinorWarnings && act != ActivityStatus.Error && act != ActivityStatus.Warning)
                    act = ActivityStatus.Warning;

                if (report.Status == BackupReportStatus.Skipped && act != ActivityStatus.Error && act != ActivityStatus.Warning && act != ActivityStatus.Warning)
                    act = ActivityStatus.Skipped;
            }

            return act;
        }

        /// <summary>
        /// Returns an empty list until PopulateDictionary has supplied a dictionary.
        /// </summary>
        public List<ReplaceableVariable> GetVariables()
        {
            return executionDictionary != null
                ? executionDictionary.GetVariables()
                : new List<ReplaceableVariable>();
        }

        /// <summary>
        /// Not serialized, so a deserialized engine has no dictionary until PopulateDictionary is
        /// called again.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private ExecutionDictionary executionDictionary;

        public virtual void PopulateDictionary(ExecutionDictionary dictionary)
        {
            executionDictionary = dictionary;
        }

        /// <summary>
        /// Throws by default. Engines that use StepPerformBackup must override it for every step
        /// command.
        /// </summary>
        protected virtual bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps the engine's backup step. After a run, it builds the report section and, when that
        /// section has errors, adds a VSS writer instability hint. The hint is a minor warning when
        /// writers failed in this run, or informational when only the previous run reported
        /// failures.
        /// </summary>
        protected bool StepPerformBackup(ActivityCollection root, StepCommand stepCommand)
        {
            if (stepCommand == StepCommand.RunStep)
            {
                _watchdog?.Heartbeat("StepPerformBackup");
            }

            bool success = StepPerformBackupImpl(root, stepCommand);

            if (stepCommand == StepCommand.RunStep)
            {
                // Built after the implementation has run, so the section reflects this run's
                // results.
                BackupReportSection backupReportSection = CreateBackupReportSection();

                if (backupReportSection.Status == BackupReportStatus.Errors)
                {
                    bool hasPrevBackupVssWriterFailures = false;

                    try
                    {
                        // Only the latest saved summary for this job is checked. A failure to read
                        // it is logged and treated as no earlier failure.
                        BackupJobExecutionSummary[] lastSummary = BackupHistory.GetInstance().FetchLatestSummaries(JobKey, 1);

                        if (lastSummary.Length > 0)
                        {
                            hasPrevBackupVssWriterFailures = lastSummary[0].HasVssWriterFailures;
                        }
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogError(e, string.Format("Unable to retrieve {0}", nameof(hasPrevBackupVssWriterFailures)), ErrorLevel.Low, "StepPerformBackup");
                    }

                    if (this.HasVssWriterFailures || hasPrevBackupVssWriterFailures)
                    {
                        BackupConditionSeverity severity = this.HasVssWriterFailures ? BackupConditionSeverity.MinorWarning : BackupConditionSeverity.Information;
                        this.AddVssCondition(new BackupCondition(severity, BackupConditionEnum.VSS_WRITER_STATE_UNSTABLE), backupReportSection);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Set only by AddVssWriterFailure, and only ever to true.
        /// </summary>
        public bool HasVssWriterFailures { get; private set; }

        protected void AddVssWriterFailure(VssWriterFailure vssWriterFailure)
        {
            Logging.EventLog.LogError(Logging.ErrorLevel.Low, "VSS Debug", string.Empty, string.Format("{0} - {1}", "AddVssWriterFailure", vssWriterFailure));

            HasVssWriterFailures = true;
        }

        static protected BackupConditionEnum vssError2BackupConditionEnum(int err)
        {
            // The signed code is cast to uint so that error values stored as negative ints match
            // the hexadecimal case labels. Any code not listed maps to the catch-all
            // VSS_0xffffffff.
            switch ((uint)err)
            {
                case 0x80042301: return BackupConditionEnum.VSS_0x80042301;
                case 0x80042303: return BackupConditionEnum.VSS_0x80042303;
                case 0x80042304: return BackupConditionEnum.VSS_0x80042304;
                case 0x80042306: return BackupConditionEnum.VSS_0x80042306;
                case 0x80042307: return BackupConditionEnum.VSS_0x80042307;
                case 0x80042308: return BackupConditionEnum.VSS_0x80042308;
                case 0x8004230c: return BackupConditionEnum.VSS_0x8004230c;
                case 0x8004230d: return BackupConditionEnum.VSS_0x8004230d;
                case 0x8004230e: return BackupConditionEnum.VSS_0x8004230e;
                case 0x8004230f: return BackupConditionEnum.VSS_0x8004230f;
                case 0x80042310: return BackupConditionEnum.VSS_0x80042310;
                case 0x80042311: return BackupConditionEnum.VSS_0x80042311;
                case 0x80042312: return BackupConditionEnum.VSS_0x80042312;
                case 0x80042313: return BackupConditionEnum.VSS_0x80042313;
                case 0x80042314: return BackupConditionEnum.VSS_0x80042314;
                case 0x80042315: return BackupConditionEnum.VSS_0x80042315;
                case 0x80042316: return BackupConditionEnum.VSS_0x80042316;
                case 0x80042317: return BackupConditionEnum.VSS_0x80042317;
                case 0x80042318: return BackupConditionEnum.VSS_0x80042318;
                case 0x80042319: return BackupConditionEnum.VSS_0x80042319;
                case 0x8004231a: return BackupConditionEnum.VSS_0x8004231a;
                case 0x8004231b: return BackupConditionEnum.VSS_0x8004231b;
                case 0x8004231d: return BackupConditionEnum.VSS_0x8004231d;
                case 0x8004231e: return BackupConditionEnum.VSS_0x8004231e;
                case 0x8004231f: return BackupConditionEnum.VSS_0x8004231f;
                case 0x80042320: return BackupConditionEnum.VSS_0x80042320;
                case 0x80042321: return BackupConditionEnum.VSS_0x80042321;
                case 0x80042322: return BackupConditionEnum.VSS_0x80042322;
                case 0x80042323: return BackupConditionEnum.VSS_0x80042323;
                case 0x80042324: return BackupConditionEnum.VSS_0x80042324;
                case 0x80042325: return BackupConditionEnum.VSS_0x80042325;
                case 0x80042326: return BackupConditionEnum.VSS_0x80042326;
                case 0x80042327: return BackupConditionEnum.VSS_0x80042327;
                case 0x80042336: return BackupConditionEnum.VSS_0x80042336L;
                case 0x800423f0: return BackupConditionEnum.VSS_0x800423f0L;
                case 0x800423f1: return BackupConditionEnum.VSS_0x800423f1L;
                case 0x800423f2: return BackupConditionEnum.VSS_0x800423f2L;
                case 0x800423f3: return BackupConditionEnum.VSS_0x800423f3L;
                case 0x800423f4: return BackupConditionEnum.VSS_0x800423f4L;
                case 0x800423f5: return BackupConditionEnum.VSS_0x800423f5L;
                case 0x80042404: return BackupConditionEnum.VSS_0x80042404L;
                case 0x8000ffff: return BackupConditionEnum.VSS_0x8000ffffL;
                case 0x80070102: return BackupConditionEnum.VSS_0x8000ffffL;
                default:
                    return BackupConditionEnum.VSS_0xffffffff;
            }
        }

        protected BackupCondition GetBackupConditionForSnapshotExceptionAndLog(SnapshotException se)
        {
            BackupConditionEnum beVal = vssError2BackupConditionEnum(se.ErrorCode);
            BackupCondition cond;

            // One error code becomes the critical insufficient-space condition. Every other code
            // becomes an UltraCritical condition that carries the exception's message and source.
            if (se.ErrorCode == unchecked((int)0x8004231f))
            {
                cond = new BackupCondition(BackupReporting.BackupConditionSeverity.Critical, BackupConditionEnum.VSS_INSUFFICIENT_SPACE, lsInsufficientVSSStorageSpaceonSourceVolume);
            }
            else
            {
                // If it's the catch-all "we no can't VSS", customise it
                if (beVal == BackupConditionEnum.VSS_0xffffffff)
                {
                    beVal = BackupConditionEnum.WINIMAGE_UNABLE_VSS;
                }

                BackupConditionEnum condEnum = beVal;

                // For two error codes, the condition becomes the pending-reboot code when the
                // registry switch is on (it defaults to true) and a servicing reboot is pending.
                if (se.ErrorCode == unchecked((int)0x80042301)
                    || se.ErrorCode == unchecked((int)0x80042306))
                {
                    if (((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool("", "VssDetectPendingRebootOnSnapshotFailure", true)
                        && VssBackupHelper.IsPendingWindowsServicingReboot())
                    {
                        condEnum = BackupConditionEnum.VSS_PENDING_REBOOT_SNAPSHOT_FAILURE;
                    }
                }

                cond = new BackupCondition(BackupReporting.BackupConditionSeverity.UltraCritical, condEnum, se.Message, se.Source);
            }

            // The log entry uses beVal, so it records the mapped or WINIMAGE_UNABLE_VSS code even
            // when the condition uses the pending-reboot code.
            LogError(ErrorLevel.Medium, beVal, se);
            return cond;
        }

        #region ICanRequestProtectorAccess
        /// <summary>
        /// The destination is required. The default policy is KeepNew, and the accessor is whatever
        /// the destination grants to this engine.
        /// </summary>
        protected WelmeVio.BA.CryptoSafeGuard.ProtectedDestinationAccessor GrantProtectorAccess(BackupDestination destination, WelmeVio.BA.CryptoSafeGuard.ProtectorFilterHandlingPolicy policy = WelmeVio.BA.CryptoSafeGuard.ProtectorFilterHandlingPolicy.KeepNew)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            return destination.GrantProtectorAccess(this, policy);
        }

        /// <summary>
        /// Appends to the section's own log, with a blank line first only when the log already has
        /// text. The same section also receives the condition.
        /// </summary>
        protected void AddInvalidSpaceDotSyntaxWarningToLogSection(GenericLogSection logSection, IList<Path> invalidPaths, bool truncated = false, BackupConditionSeverity severity = BackupConditionSeverity.MinorWarning)
        {
            AddInvalidSpaceDotSyntaxWarningToLogSection(logSection, s => logSection.Log += s, !String.IsNullOrEmpty(logSection.Log), invalidPaths, truncated, severity);
        }

        /// <summary>
        /// The text is an optional blank line, then the heading, with the truncation note when
        /// truncated is true, ending in a colon, then one normal path per line. For example, two
        /// paths without truncation give three lines. A condition is added on every call, and one
        /// low-level error is logged.
        /// </summary>
        protected void AddInvalidSpaceDotSyntaxWarningToLogSection(BackupReportSection conditionSection, Action<string> logSectionAdd, bool addEmptyLine, IList<Path> invalidPaths, bool truncated = false, BackupConditionSeverity severity = BackupConditionSeverity.MinorWarning)
        {
            StringBuilder sb = new StringBuilder();

            if (addEmptyLine)
            {
                sb.AppendLine();
            }

            sb.AppendLine(truncated ? lsInvalidSpaceDotSyntaxMessage + " " + lsInvalidSpaceDotSyntaxResultIsPartial + ":" : lsInvalidSpaceDotSyntaxMessage + ":");
            foreach (Path path in invalidPaths)
            {
                sb.AppendLine(path.NormalPath);
            }
            logSectionAdd(sb.ToString());

            // We only save the condition code once so if there is more than one place where they can occur we need to add it explicitly in code and not by returning it to the caller
            conditionSection.AddCondition(new BackupCondition(severity, BackupConditionEnum.BACKUP_FOUND_INVALID_SPACE_DOT_SYNTAX, BackupEngine.lsInvalidSpaceDotSyntaxWarning, string.Empty, string.Empty, true));
            LogError(ErrorLevel.Low, BackupConditionEnum.BACKUP_FOUND_INVALID_SPACE_DOT_SYNTAX);
        }

        #endregion ICanRequestProtectorAccess

        /// <summary>
        /// Not serialized. The constructor and OnDeserialization both set it to the runtime type
        /// name.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        protected string logCategory;

        /// <summary>
        /// Tags the conditions this class raises during a scan and checkpoint cleanup with the
        /// engine's category.
        /// </summary>
        public string Category { get { return logCategory; } }

        /// <summary>The engine's log category (the engine itself), as its subclasses read it.</summary>
        public ILogCategory LogCategory { get { return this; } }
    }
}
