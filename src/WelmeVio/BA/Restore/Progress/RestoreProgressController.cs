/*
 * Runs one recovery, or a download when built for reconstruction. It builds a tree of activities,
 * checks the destination folder and the backup location, then runs a restorer under a system
 * mutex. While the restorer runs, its events become progress updates, report rows, a file list and
 * a final status. SetupParameters must come before DoActivities, because Activities and every step
 * read restoreOptions, fileCatalogueTraverser and restorer, which it sets. Statuses are merged by
 * keeping the larger value, in overallActivityStatus for the whole run and restoringActivityStatus
 * for the copy task. Reset clears per-run state and disposes the restorer so the controller can
 * run again.
 */
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Images;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Restore.RestoreObjects;
using ReportEventArgs = WelmeVio.BA.Restore.Reporting.ReportEventArgs;
using WelmeVio.Cloud;
using WelmeVio.Core;
using WelmeVio.Diagnostics;
using WelmeVio.ErrorHandling;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Restore.RestoreErrors;
using WelmeVio.Threading;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.Restore.Progress
{
    public class RestoreProgressController
    {
        /// <summary>
        /// Format text for the root activity name when recovering to a chosen folder; the
        /// constructor picks the download or the recover text.
        /// </summary>
        private string operationToSpecifiedLocation;

        /// <summary>
        /// Serves as both the name and the key of the copy activity. Activities creates the child
        /// under this text, and DoActivities, SetupRestore and restorer_RestoreCompleted look it up
        /// by the same value.
        /// </summary>
        private string operationTaskActivity;

        /// <summary>
        /// This text is both the name and the key of its child activity, so the Activities[...]
        /// lookups in DoActivities depend on the two staying equal.
        /// </summary>
        [LocalizedSetting]
        private static string lsDestinationCheckActivity = "Destination check";

        [LocalizedSetting]
        private static string lsBackupCheckActivity = "Backup check";

        [LocalizedSetting]
        private static string lsRestoreTaskActivity = "Recovering";

        /// <summary>
        /// The attribute argument matches the two placeholders; LogErrorMessage fills {0} with the
        /// item's logical path and {1} with the error.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsLogError2 = "Error copying {0}. Details: {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsLogInformation = "Copying {0}. Details: {1}";

        /// <summary>
        /// Three placeholders, filled by LogException with the caller's text, all messages of the
        /// exception chain and the stack trace.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        private static string lsLogException = "{0} Details: {1}\nStack trace: {2}";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsRestoreToSpecifiedLocation = "Recover to {0}";

        [LocalizedSetting]
        private static string lsRestoreToOriginalLocation = "Recover to original location";

        [LocalizedSetting]
        private static string lsCantGenerateFileList = "Failed to generate list of processed files.";

        [LocalizedSetting]
        private static string lsRestoreCompleted = "Recover completed";

        [LocalizedSetting]
        private static string lsRestoreCompletedWithWarnings = "Recover completed with warnings";

        [LocalizedSetting]
        private static string lsRestoreFailed = "Recover not completed due to errors";

        [LocalizedSetting]
        private static string lsRestoreCancelled = "Recover was cancelled.";

        [LocalizedSetting]
        private static string lsError = "Error occurred";

        [LocalizedSetting]
        private static string lsInformation = "Information";

        /// <summary>
        /// Used by the category property with the native backup path; each report row filed under
        /// it is grouped by that text.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsRestoreCategory = "Recover of {0}";

        [LocalizedSetting]
        private static string lsNoFilesRestored = "No files were recovered. Please ensure that the correct backup media is attached.";

        [LocalizedSetting]
        private static string lsOperationCancelled = "The operation was cancelled.";

        [LocalizedSetting]
        private static string lsCannotRunRecovery = "Unable to perform recovery as a backup or password change is currently in progress.";

        [LocalizedSetting]
        private static string lsDownloadTaskActivity = "Downloading";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsDownloadToSpecifiedLocation = "Download to {0}";

        [LocalizedSetting]
        public static string lsDownloadForensicsRequiresSpcificLocation = "Forensics can only be downloaded when specific location is set.";

        private FileSelections fileSelections;

        /// <summary>
        /// Created lazily by the Activities getter and set back to null by Reset, so each run gets
        /// a new tree.
        /// </summary>
        private ActivityCollection root;

        /// <summary>
        /// Called by Reset, and so by the constructor, to give every run a new RestoreProgress.
        /// </summary>
        private Func<RestoreProgress> progressFactory;

        private RestoreProgress progress;

        /// <summary>
        /// Collects report rows and counters during a run; CreateRestoreReport fills in the header
        /// fields and saves it.
        /// </summary>
        private ReportSettings reportSettings;

        /// <summary>
        /// Holds text added by LogException; ReplicatorLog puts it ahead of the per-file lines in
        /// logsb, and DoActivities clears both at the start of a run.
        /// </summary>
        private StringBuilder exceptions;

        private StringBuilder logsb;

        /// <summary>
        /// Raised by LogException and by UltraCritical item errors. A nonzero value makes
        /// restorer_RestoreCompleted force the overall status to Error.
        /// </summary>
        private uint errorCount;

        private uint warningCount;

        /// <summary>
        /// Worst status over all steps of a run, and the status the root activity ends with.
        /// Comparisons use &gt; and &lt;, so a larger ActivityStatus value counts as a worse
        /// outcome throughout.
        /// </summary>
        private WelmeVio.Activities.ActivityStatus overallActivityStatus = WelmeVio.Activities.ActivityStatus.NotStarted;

        /// <summary>
        /// Worst status of the copy task alone. restorer_Error and restorer_EndTask only raise it,
        /// and restorer_RestoreCompleted settles it.
        /// </summary>
        private WelmeVio.Activities.ActivityStatus restoringActivityStatus = WelmeVio.Activities.ActivityStatus.NotStarted;

        private WelmeVio.Restore.Restorer restorer;

        private RestoreOptions restoreOptions;

        /// <summary>
        /// Records successful and failed items. CopyFileList disposes it and sets it to null, so
        /// SetupRestore recreates it when needed.
        /// </summary>
        private RestoreFileList restoreFileList = new RestoreFileList();

        private Path restoreFileListPath = Path.Empty;

        private Activity currentActivity;

        /// <summary>
        /// Source of the catalogue. Many members dereference it without a null check, so
        /// SetupParameters must have run first.
        /// </summary>
        private FileCatalogueTraverser fileCatalogueTraverser;

        /// <summary>
        /// Counts of swallowed errors for code 145, code 183 and volume-root paths.
        /// restorer_StartTask zeroes them for every task, and KnownErrorsSuppressed reads them.
        /// </summary>
        private int suppressed145ErrorCount;

        private int suppressed183ErrorCount;

        private int suppressedRootPathErrorCount;

        /// <summary>
        /// Logical path of the last reported failure; a repeat for the same non-empty path is
        /// dropped by restorer_Error.
        /// </summary>
        private string lastFailedItemPath = "";

        /// <summary>
        /// Backing delegate of the BackupDestinationSettingsUpdate event, handed unchanged to
        /// BackupAccessInfo in CheckBackupLocation.
        /// </summary>
        private EventHandler<BackupDestinaionSettingsUpdateEventArgs> backupDestinationSettingsUpdate;

        /// <summary>
        /// When true, prompts go through the PasswordRequest and BackupLocationCheckFailed events,
        /// and CreateReportAndFinaliseUI pushes the report key into progress.
        /// </summary>
        private readonly bool noUi;

        /// <summary>
        /// Counts UpdateUI calls with Interlocked so that request statistics are fetched only on
        /// every third call.
        /// </summary>
        private long _numberOfProgressUpdates = 0;

        /// <summary>
        /// Lazy, so the backup job is fetched at most once, when CreateRestoreReport first reads
        /// Value.
        /// </summary>
        private Lazy<BackupJob> backupJob;

        public System.Windows.Forms.Form ProgressForm { get; set; }

        /// <summary>
        /// Set by CopyFileList before StepCopy's finally block writes the report, so the report's
        /// FileList points at the copied log, or at the source list when the copy failed.
        /// </summary>
        public string RestoreLogFullPath { get; private set; }

        public uint ErrorCount
        {
            get
            {
                return errorCount;
            }
            set
            {
                errorCount = value;
            }
        }

        public uint WarningCount
        {
            get
            {
                return warningCount;
            }
            set
            {
                warningCount = value;
            }
        }

        /// <summary>
        /// Null when no traverser has been set, for example after Reset.
        /// </summary>
        public FileCatalogue.FileCatalogue Catalogue => fileCatalogueTraverser?.FileCatalogue;

        public RestoreProgress Progress => progress;

        public BackupDestination AlternateSourceLocation { get; set; }

        /// <summary>
        /// Builds the tree on first use, in this order: a destination check (only for a chosen
        /// folder), a backup check (not for a Hyper-V guest granular restore), then the copy task
        /// (only when a restorer exists). When IsKamino is true, the tree is also registered, with
        /// ActivityService inside the service process or through the daemon proxy otherwise.
        /// Reading this before SetupParameters fails, because restoreOptions is null.
        /// </summary>
        public ActivityCollection Activities
        {
            get
            {
                if (root == null)
                {
                    root = CreateRootActivity();
                    if (!restoreOptions.RestoreToOriginalLocation)
                    {
                        root.AddActivityAtomic(lsDestinationCheckActivity, lsDestinationCheckActivity);
                    }
                    if (!IsHyperVGuestGranularRestore)
                    {
                        root.AddActivityAtomic(lsBackupCheckActivity, lsBackupCheckActivity);
                    }
                    if (restorer != null)
                    {
                        root.AddActivityAtomic(operationTaskActivity, operationTaskActivity);
                    }
                    if (Software.Software.Instance.IsKamino)
                    {
                        if (ExceptionCatchingProgram.IsBAService)
                        {
                            ActivityService.GetInstance().AddActivity(root);
                        }
                        else
                        {
                            FlexibleBADaemonProxy.Instance.Activities.AddActivity(root);
                        }
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Has a private getter; SetUpRestorer reads it, may fill it from PasswordRequest, and
        /// copies it to the restorer. A value set after SetupParameters does not reach the
        /// restorer.
        /// </summary>
        public Maybe<string> Password { private get; set; } = Maybe<string>.Nothing;

        public bool HasPassword => !Password.IsEmpty;

        /// <summary>
        /// Exception text first, then per-file log lines, with no separator between them.
        /// </summary>
        public string ReplicatorLog => string.Format("{0}{1}", exceptions.ToString(), logsb);

        /// <summary>
        /// True only when SetUpRestorer wrapped the restorer in SimpleFileReplicationRestorer for a
        /// HyperVGuestTraverser; such runs skip the backup check.
        /// </summary>
        private bool IsHyperVGuestGranularRestore
        {
            get
            {
                if (restorer != null)
                {
                    return restorer is SimpleFileReplicationRestorer;
                }
                return false;
            }
        }

        /// <summary>
        /// True after exactly one code 145 or one code 183 error, or any volume-root error, was
        /// swallowed. For example, two code 145 errors in one task give a count of 2: the first was
        /// swallowed and the second reported, so the 145 part of this test no longer holds.
        /// </summary>
        private bool KnownErrorsSuppressed => suppressed145ErrorCount == 1 || suppressed183ErrorCount == 1 || suppressedRootPathErrorCount > 0;

        /// <summary>
        /// Includes restoreOptions.UniqueId, so each restore's root activity gets its own key.
        /// </summary>
        private string RootActivityKey => GetRootActivityKey(restoreOptions.UniqueId);

        public event Action<Exception, string> IrrecoverableError;

        public event ZipRestorer.ChangeMediumHandler ChangeOfMediumRequired;

        /// <summary>Without a UI: answers a failed backup location check (Abort when nobody does).</summary>
        public event EventHandler<BackupLocationCheckEventArgs> BackupLocationCheckFailed;

        /// <summary>Without a UI: asked when no password was given; a Yes with a password sets it.</summary>
        public event EventHandler<PasswordRequestEventArgs> PasswordRequest;

        public event Action<Path, ulong> FileRestored;

        public event Action<Path, RestoreError> FileRestoreFailed;

        /// <summary>
        /// Uses explicit accessors so the combined delegate stays in a field that
        /// CheckBackupLocation can hand to BackupAccessInfo.
        /// </summary>
        public event EventHandler<BackupDestinaionSettingsUpdateEventArgs> BackupDestinationSettingsUpdate
        {
            add
            {
                backupDestinationSettingsUpdate = (EventHandler<BackupDestinaionSettingsUpdateEventArgs>)Delegate.Combine(backupDestinationSettingsUpdate, value);
            }
            remove
            {
                backupDestinationSettingsUpdate = (EventHandler<BackupDestinaionSettingsUpdateEventArgs>)Delegate.Remove(backupDestinationSettingsUpdate, value);
            }
        }

        /// <summary>
        /// Loads the localized ls* values for this type once, before any instance or static text is
        /// used.
        /// </summary>
        static RestoreProgressController()
        {
            LocalizedSettings.Load(typeof(RestoreProgressController));
        }

        public RestoreProgressController(bool noUi = false, bool isReconstruction = false)
            : this(() => new RestoreProgress(), noUi, isReconstruction)
        {
        }

        /// <summary>
        /// Reset runs first and builds the progress object through the factory; isReconstruction
        /// then chooses the download or the recover texts for the root and copy activities.
        /// </summary>
        public RestoreProgressController(Func<RestoreProgress> progressFactory, bool noUi = false, bool isReconstruction = false)
        {
            this.progressFactory = progressFactory;
            this.noUi = noUi;
            Reset();
            if (isReconstruction)
            {
                operationToSpecifiedLocation = lsDownloadToSpecifiedLocation;
                operationTaskActivity = lsDownloadTaskActivity;
            }
            else
            {
                operationToSpecifiedLocation = lsRestoreToSpecifiedLocation;
                operationTaskActivity = lsRestoreTaskActivity;
            }
        }

        /// <summary>
        /// Works depth first: children of a collection are skipped before the collection itself,
        /// and an activity that has already ended keeps its status.
        /// </summary>
        private void SkipActivity(Activity act)
        {
            if (act is ActivityCollection)
            {
                ActivityCollection activityCollection = act as ActivityCollection;
                for (int i = 0; i < activityCollection.NumSubActivities; i++)
                {
                    SkipActivity(activityCollection[i]);
                }
            }
            if (!act.HasEnded)
            {
                act.End(ActivityStatus.Skipped);
            }
        }

        /// <summary>
        /// Checks the backup location with no UI parent and no prior exception. The result is only
        /// Success or Error, so the method returns true exactly when the location was reached; a
        /// failure also adds a critical report row.
        /// </summary>
        private bool StepBackupCheck(Activity activity)
        {
            ActivityStatus activityStatus = ActivityStatus.NotStarted;
            activity.Start();
            activityStatus = (CheckBackupLocation(null, null) ? ActivityStatus.Success : ActivityStatus.Error);
            if (activityStatus == ActivityStatus.Error)
            {
                reportSettings.AddReportArg(new ReportEventArgs(lsBackupCheckActivity, string.Empty, new Result(ResultImagesType.Critical), new string[2]
                {
                    category,
                    ReportCategoryType.ErrorsWarnings
                }));
            }
            activity.End(activityStatus);
            if (activityStatus > overallActivityStatus)
            {
                overallActivityStatus = activityStatus;
            }
            return activityStatus <= ActivityStatus.Success;
        }

        /// <summary>
        /// Creates the chosen folder when it is missing. A creation exception is logged, which also
        /// raises ErrorCount, and a critical row is reported. The final status comes only from
        /// whether the folder exists afterwards, so a folder that already existed passes.
        /// </summary>
        private bool StepDestinationCheck(Activity activity)
        {
            ActivityStatus activityStatus = ActivityStatus.NotStarted;
            activity.Start();
            try
            {
                if (!Directory.Exists(restoreOptions.SpecificRestoreDestinationPath.LogicalPath))
                {
                    Directory.CreateDirectory(restoreOptions.SpecificRestoreDestinationPath.LogicalPath);
                    activityStatus = ActivityStatus.Success;
                }
            }
            catch (Exception exception)
            {
                LogException(lsDestinationCheckActivity, exception);
                activityStatus = ActivityStatus.Error;
                reportSettings.AddReportArg(new ReportEventArgs(lsDestinationCheckActivity, exception.Message, new Result(ResultImagesType.Critical), new string[2]
                {
                    category,
                    ReportCategoryType.ErrorsWarnings
                }));
            }
            // This existence test overrides any status set in the try or catch block above.
            if (!Directory.Exists(restoreOptions.SpecificRestoreDestinationPath.LogicalPath))
            {
                activityStatus = ActivityStatus.Error;
            }
            else
            {
                activityStatus = ActivityStatus.Success;
            }
            activity.End(activityStatus);
            if (activityStatus > overallActivityStatus)
            {
                overallActivityStatus = activityStatus;
            }
            // Warning counts as passing here, and so does Success. Error stops the run.
            if (activityStatus != ActivityStatus.Success && activityStatus != ActivityStatus.Warning)
            {
                return activityStatus == ActivityStatus.Warning;
            }
            return true;
        }

        /// <summary>
        /// DeleteExisting is always off and timestamps are always copied. An OverwriteFileType
        /// other than overwriteExisting or overwriteNewer leaves both overwrite flags false.
        /// </summary>
        private void SetRestorerOptions()
        {
            if (restorer != null)
            {
                restorer.DeleteExisting = false;
                restorer.OverwriteExistingFiles = restoreOptions.OverwriteFileType == OverwriteFileType.overwriteExisting;
                restorer.RestoreNewerFilesOnly = restoreOptions.OverwriteFileType == OverwriteFileType.overwriteNewer;
                restorer.RestoreNtfsStreams = restoreOptions.RestoreNTFSStreams;
                restorer.TakeOwnership = restoreOptions.TakeOwnership;
                restorer.CopyTimeStamps = true;
                restorer.NewOwnerName = restoreOptions.NewOwnerName;
            }
        }

        /// <summary>
        /// Public and static so that other code can find a run's root activity; an id of "x" gives
        /// "RestoreRootActivityx".
        /// </summary>
        public static string GetRootActivityKey(string uniqueActivityId)
        {
            return $"RestoreRootActivity{uniqueActivityId}";
        }

        /// <summary>
        /// The lambda reads fileCatalogueTraverser only when backupJob.Value is first read, so it
        /// uses whatever traverser is set at that time. Password must already be set, because
        /// SetUpRestorer copies it here.
        /// </summary>
        public void SetupParameters(SelectionsCollection selectionsCollection, RestoreOptions options, FileCatalogueTraverser catalogueTraverser, IPasswordPrompter<CatalogueID> passwordPrompter, Traverser.Traverser backupTraverser)
        {
            restoreOptions = options;
            fileCatalogueTraverser = catalogueTraverser;
            backupJob = new Lazy<BackupJob>(() => GetBackupJob(fileCatalogueTraverser.FileCatalogue.ExecutionKey));
            SetUpRestorer(options, selectionsCollection, catalogueTraverser, passwordPrompter, backupTraverser);
        }

        /// <summary>
        /// Both checks are evaluated even when the first fails; only RestoreToOriginalLocation or a
        /// Hyper-V guest restore skips one. A failed check skips the copy task and ends the root as
        /// Error. With finalise false, the root is left open for Unmount to end.
        /// </summary>
        public void DoActivities(bool finalise)
        {
            exceptions.Clear();
            logsb.Clear();
            overallActivityStatus = ActivityStatus.NotStarted;
            Activities.Start();
            bool destinationCheckPassed = restoreOptions.RestoreToOriginalLocation || StepDestinationCheck(Activities[lsDestinationCheckActivity]);
            bool backupCheckPassed = IsHyperVGuestGranularRestore || StepBackupCheck(Activities[lsBackupCheckActivity]);
            if (!destinationCheckPassed || !backupCheckPassed)
            {
                Activities[operationTaskActivity].End(ActivityStatus.Skipped);
                Activities.End(ActivityStatus.Error);
                CreateReportAndFinaliseUI();
                Activities.Detail = Progress;
                return;
            }
            try
            {
                // StepCopy runs while this system mutex is held. A SystemMutexWrapperException
                // ends the run as Cancelled with the message that a backup or password change is
                // in progress. StepCopy has not run in that case, so the report is written here.
                using (SystemMutexWrapper systemMutexWrapper = new SystemMutexWrapper(0, JobSystemMutexConfig.GetBackupRecoveryPasswordChangeMutexId(fileCatalogueTraverser.FileCatalogue.BackupSummary)))
                {
                    StepCopy();
                }
            }
            catch (SystemMutexWrapperException)
            {
                reportSettings.AddReportArg(new ReportEventArgs(lsError, lsCannotRunRecovery, new Result(ResultImagesType.Error), new string[2]
                {
                    category,
                    ReportCategoryType.ErrorsWarnings
                }));
                Activities[operationTaskActivity].End(ActivityStatus.Skipped);
                Activities.End(ActivityStatus.Cancelled);
                CreateReportAndFinaliseUI();
                Activities.Detail = Progress;
                return;
            }
            if (finalise)
            {
                Activities.End(overallActivityStatus);
                Activities.Detail = Progress;
            }
        }

        /// <summary>
        /// Meant to follow DoActivities(false): it unmounts the backup destination, then ends the
        /// root with the status gathered so far.
        /// </summary>
        public void Unmount()
        {
            StepUnmount();
            Activities.End(overallActivityStatus);
        }

        private void UpdateUI()
        {
            UpdateUI(forceStatsUpdate: false);
        }

        /// <summary>
        /// Only restorers that provide cloud limiter statistics are polled. A forced call always
        /// fetches them; otherwise the third, sixth, ninth and later calls do.
        /// </summary>
        private void UpdateUI(bool forceStatsUpdate)
        {
            ICloudLimiterStatsProvider cloudLimiterStatsProvider = restorer as ICloudLimiterStatsProvider;
            if (cloudLimiterStatsProvider != null)
            {
                long updateCount = System.Threading.Interlocked.Increment(ref _numberOfProgressUpdates);
                if (forceStatsUpdate || updateCount % 3 == 0L)
                {
                    progress.RequestsStats = cloudLimiterStatsProvider.GetRequestsStats();
                }
            }
            progress.Progress(currentActivity);
        }

        /// <summary>
        /// Disposes the previous restorer when it is IDisposable. Password,
        /// AlternateSourceLocation, backupJob and RestoreLogFullPath keep their values.
        /// </summary>
        public void Reset()
        {
            fileSelections = new FileSelections();
            progress = progressFactory();
            reportSettings = new ReportSettings();
            exceptions = new StringBuilder();
            logsb = new StringBuilder();
            root = null;
            overallActivityStatus = ActivityStatus.NotStarted;
            restoringActivityStatus = ActivityStatus.NotStarted;
            errorCount = 0u;
            warningCount = 0u;
            (restorer as IDisposable)?.Dispose();
            restorer = null;
            restoreOptions = null;
            restoreFileList = new RestoreFileList();
            restoreFileListPath = Path.Empty;
            currentActivity = null;
            fileCatalogueTraverser = null;
            lastFailedItemPath = "";
            suppressed145ErrorCount = 0;
            suppressed183ErrorCount = 0;
            suppressedRootPathErrorCount = 0;
        }

        /// <summary>
        /// Adds Forensics.zip under the virtual volume for the cloud backup root as a directory
        /// selection, in the collection's FileSelections.
        /// </summary>
        public void AddForensicDataToSelections(SelectionsCollection selectionsCollection)
        {
            FileSelections selection = selectionsCollection.GetSelection<FileSelections>();
            PathInfo forensicsPathInfo = new PathInfo((Path.FromVolumeGuid(Volume.CloudBackupRootVirtualVolumeGuid) / (Path.Component)"Forensics.zip").NormalPath);
            FileSelection item = new FileSelection(forensicsPathInfo, true, isDirectory: true);
            selection.AddSelection(item);
        }

        /// <summary>
        /// Lets outside code send an error through restorer_Error, so the same de-duplication,
        /// suppression and counting apply.
        /// </summary>
        public void ReportRestoreError(Path path, RestoreError restoreError)
        {
            restorer_Error(path, restoreError);
        }

        /// <summary>
        /// Returns null when the execution is not found or the fetch throws; the exception is only
        /// logged, and the report then has no selections.
        /// </summary>
        private static BackupJob GetBackupJob(string executionKey)
        {
            BackupJob result = null;
            try
            {
                result = FlexibleBADaemonProxy.Instance.History.FetchExecution(executionKey)?.BackupJob;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, "", ErrorLevel.Low);
            }
            return result;
        }

        private void StepCopy()
        {
            // progress is registered as the restorer's canceller for the copy, and removed again
            // in the finally block.
            restorer.RegisterCanceller(progress);
            RegisterStepCopyEvents();
            try
            {
                // The finally block writes the report and unhooks events even when SetupRestore
                // throws; that exception still leaves DoActivities, which catches only mutex
                // errors.
                SetupRestore();
                PerformRestore();
                CopyFileList();
            }
            finally
            {
                CreateReportAndFinaliseUI();
                UnregisterStepCopyEvents();
                restorer.UnregisterCanceller(progress);
            }
        }

        /// <summary>
        /// Without a UI, the report key is copied to progress and a forced update includes the
        /// latest request statistics.
        /// </summary>
        private void CreateReportAndFinaliseUI()
        {
            CreateRestoreReport();
            if (noUi)
            {
                progress.Key = reportSettings.Key;
                UpdateUI(true);
            }
        }

        /// <summary>
        /// Totals are set before the copy activity starts, so progress has its denominators;
        /// currentActivity is what UpdateUI reports against.
        /// </summary>
        private void SetupRestore()
        {
            restoringActivityStatus = ActivityStatus.NotStarted;
            if (restoreFileList == null)
            {
                restoreFileList = new RestoreFileList();
            }
            int numFilesToRestore;
            ulong bytesToRestore = restorer.GetRestoreSize(out numFilesToRestore);
            progress.SetTotals(numFilesToRestore, bytesToRestore);
            SetRestorerOptions();
            restoringActivityStatus = ActivityStatus.Executing;
            currentActivity = Activities[operationTaskActivity];
            currentActivity.Start();
            progress.Start(currentActivity);
        }

        /// <summary>
        /// On the normal path, the copy activity ends only if the restorer raises RestoreCompleted.
        /// On an exception, the handler is called here directly. A cancellation sets Cancelled; any
        /// other exception is reported as irrecoverable and sets Error.
        /// </summary>
        private void PerformRestore()
        {
            try
            {
                restorer.Restore();
                progress.Finish(currentActivity);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    progress.Cancel(currentActivity);
                    restoringActivityStatus = ActivityStatus.Cancelled;
                }
                else
                {
                    OnIrrecoverableError(ex, "");
                    progress.Fail(currentActivity);
                    restoringActivityStatus = ActivityStatus.Error;
                }
                restorer_RestoreCompleted();
            }
        }

        /// <summary>
        /// The list is always disposed and set to null, even when finalising or copying fails; such
        /// a failure is logged and raises ErrorCount.
        /// </summary>
        private void CopyFileList()
        {
            try
            {
                Path path = restoreFileList.Finalise();
                RestoreLogFullPath = CopyFileList(path.LogicalPath);
            }
            catch (Exception exception)
            {
                LogException(lsCantGenerateFileList, exception);
            }
            finally
            {
                restoreFileList.Dispose();
                restoreFileList = null;
            }
        }

        /// <summary>
        /// Hooks every restorer event this controller handles; UnregisterStepCopyEvents removes
        /// them in StepCopy's finally block, so no handler stays attached after the copy.
        /// </summary>
        private void RegisterStepCopyEvents()
        {
            restorer.StartTask += restorer_StartTask;
            restorer.EndTask += restorer_EndTask;
            restorer.RestoreCompleted += restorer_RestoreCompleted;
            restorer.FileRestoring += restorer_FileRestoring;
            restorer.FileRestored += restorer_FileRestored;
            restorer.FilesRestored += restorer_FilesRestored;
            restorer.Error += restorer_Error;
            restorer.RestoringOngoing += restorer_RestoringOngoing;
            restorer.DownloadOngoing += restorer_DownloadOngoing;
            restorer.LogMessage += restorer_LogMessage;
            restorer.ServiceStarted += restorer_ServiceStarted;
            restorer.ServiceStopped += restorer_ServiceStopped;
            restorer.ServiceStartError += restorer_ServiceStartError;
            restorer.ServiceStopError += restorer_ServiceStopError;
            restorer.ChangeBackupMediumEvent += restorer_ChangeBackupMediumEvent;
            restorer.VssComponentRestore += restorer_VssComponentRestore;
            restorer.AddToTotals += restorer_AddToTotals;
        }

        private void UnregisterStepCopyEvents()
        {
            restorer.StartTask -= restorer_StartTask;
            restorer.EndTask -= restorer_EndTask;
            restorer.RestoreCompleted -= restorer_RestoreCompleted;
            restorer.FileRestoring -= restorer_FileRestoring;
            restorer.FileRestored -= restorer_FileRestored;
            restorer.FilesRestored -= restorer_FilesRestored;
            restorer.Error -= restorer_Error;
            restorer.RestoringOngoing -= restorer_RestoringOngoing;
            restorer.DownloadOngoing -= restorer_DownloadOngoing;
            restorer.Error -= restorer_Error;
            restorer.LogMessage -= restorer_LogMessage;
            restorer.ServiceStarted -= restorer_ServiceStarted;
            restorer.ServiceStopped -= restorer_ServiceStopped;
            restorer.ServiceStartError -= restorer_ServiceStartError;
            restorer.ServiceStopError -= restorer_ServiceStopError;
            restorer.ChangeBackupMediumEvent -= restorer_ChangeBackupMediumEvent;
            restorer.VssComponentRestore -= restorer_VssComponentRestore;
            restorer.AddToTotals -= restorer_AddToTotals;
        }

        /// <summary>
        /// All maps to Success, Some and None both map to Critical, and any other status keeps
        /// Normal. The row names the component and is grouped under the writer's display name.
        /// </summary>
        private void restorer_VssComponentRestore(object sender, VssComponentVisitorArgs e)
        {
            ResultImagesType imageType = ResultImagesType.Normal;
            if (e.Status == VssSuccessStatus.All)
            {
                imageType = ResultImagesType.Success;
            }
            if (e.Status == VssSuccessStatus.None)
            {
                imageType = ResultImagesType.Critical;
            }
            if (e.Status == VssSuccessStatus.Some)
            {
                imageType = ResultImagesType.Critical;
            }
            string objectName = null;
            reportSettings.AddReportArg(new ReportEventArgs(RestoreObject.lsComponentRestored, ComponentUtil.GetComponentName(e.ComponentInfo, out objectName), new Result(imageType), new string[1]
            {
                e.WriterMetadata.DisplayWriterName
            }));
        }

        /// <summary>
        /// Service stop and start failures are reported with the CompressionOther image, grouped by
        /// the writer's display name.
        /// </summary>
        private void restorer_ServiceStopError(object sender, RestoreManager.ServiceErrorEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(RestoreObject.lsServiceStopFailed, e.ErrorMessage, new Result(ResultImagesType.CompressionOther), new string[1]
            {
                e.WriterMetadata.DisplayWriterName
            }));
        }

        private void restorer_ServiceStartError(object sender, RestoreManager.ServiceErrorEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(RestoreObject.lsServiceStartFailed, e.ErrorMessage, new Result(ResultImagesType.CompressionOther), new string[1]
            {
                e.WriterMetadata.DisplayWriterName
            }));
        }

        private void restorer_ServiceStarted(object sender, RestoreManager.ServiceEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(RestoreObject.lsStarted, e.ServiceName, new Result(ResultImagesType.Success), new string[1]
            {
                e.WriterMetadata.DisplayWriterName
            }));
        }

        private void restorer_ServiceStopped(object sender, RestoreManager.ServiceEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(RestoreObject.lsStopped, e.ServiceName, new Result(ResultImagesType.Success), new string[1]
            {
                e.WriterMetadata.DisplayWriterName
            }));
        }

        /// <summary>
        /// A plain report row with the restorer's text and no result, grouped by category.
        /// </summary>
        private void restorer_LogMessage(string obj)
        {
            reportSettings.AddReportArg(new ReportEventArgs(obj, string.Empty, new string[1]
            {
                category
            }));
        }

        /// <summary>
        /// Casts the catalogue's destination to BackupDestination, so another destination type
        /// throws here.
        /// </summary>
        public DestinationType DestinationType
        {
            get
            {
                return ((BackupDestination)fileCatalogueTraverser.FileCatalogue.BackupDestination).DestinationType;
            }
        }

        /// <summary>
        /// EndDateTime falls back to the current time when progress never finished, as after a
        /// failed check. Reading backupJob.Value here triggers the one-time job fetch.
        /// </summary>
        private void CreateRestoreReport()
        {
            reportSettings.JobName = fileCatalogueTraverser.FileCatalogue.JobName;
            reportSettings.ComputerName = fileCatalogueTraverser.FileCatalogue.ComputerName;
            reportSettings.BackupDateTime = fileCatalogueTraverser.FileCatalogue.JobRunTime;
            BackupDestination backupDestination = (BackupDestination)fileCatalogueTraverser.FileCatalogue.BackupDestination;
            reportSettings.BackupDestination = backupDestination.DestinationType;
            reportSettings.BackupDestinationDescription = backupDestination.UI_DescriptionShort;
            reportSettings.StartDateTime = progress.StartTime;
            reportSettings.EndDateTime = progress.FinishTime ?? DateTimeEx.UtcNow;
            reportSettings.Version = BasicPreferences.GetInstance().VersionNumber;
            reportSettings.FileList = RestoreLogFullPath;
            reportSettings.ExecutionKey = fileCatalogueTraverser.FileCatalogue.ExecutionKey;
            reportSettings.BackupSelections = backupJob?.Value?.Selections;
            reportSettings.Load();
            reportSettings.SaveSettings();
        }

        /// <summary>
        /// Creates the reports folder if needed and names the copy after the local time to the
        /// second; overwrite: true replaces a file of the same name. On failure, the original list
        /// path is returned instead.
        /// </summary>
        private string CopyFileList(string path)
        {
            string largeFileListsPath = BasicPreferences.GetInstance().RestoreReportsPath;
            if (!Directory.Exists(largeFileListsPath))
            {
                Directory.CreateDirectory(largeFileListsPath);
            }
            string fileName = string.Format("Restore Log {0}.txt", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
            string copiedFileListPath = System.IO.Path.Combine(largeFileListsPath, fileName);
            try
            {
                File.Copy(path, copiedFileListPath, overwrite: true);
            }
            catch (Exception exception)
            {
                string error = $"Error copying {path} to {copiedFileListPath}.";
                LogException(error, exception);
                return path;
            }
            return copiedFileListPath;
        }

        /// <summary>
        /// Download throttling is applied only when the catalogue's destination supports it. For a
        /// HyperVGuestTraverser, the factory's restorer is wrapped as the inner restorer of
        /// SimpleFileReplicationRestorer.
        /// </summary>
        private void SetUpRestorer(WelmeVio.Restore.RestoreOptions options, SelectionsCollection selectionsCollection, FileCatalogueTraverser catalogueTraverser, IPasswordPrompter<CatalogueID> passwordPrompter, Traverser.Traverser backupTraverser)
        {
            ICanSetCloudThrottleSettings backupLocationForFileCatalogues =
            catalogueTraverser.FileCatalogue.BackupDestination as ICanSetCloudThrottleSettings;
            if (backupLocationForFileCatalogues != null)
            {
                backupLocationForFileCatalogues.DownloadSpeedLimitEnabled =
                options.IsCloudRestoreLimitEnabled;
                backupLocationForFileCatalogues.DownloadSpeedLimit_BytesPerSecond =
                options.DownloadSpeedLimitBytesPerSecond;
            }
            RestoreSelections restoreSelections = new RestoreSelections(catalogueTraverser,
            selectionsCollection);
            restorer = RestorerFactory.Instance.Create(restoreSelections, passwordPrompter);
            if (backupTraverser is HyperVGuestTraverser)
            {
                restorer = new SimpleFileReplicationRestorer(restoreSelections, backupTraverser,
                restorer);
            }
            restorer.IsReconstruction = options.IsReconstruction;
            if (options.RestoreToOriginalLocation)
            {
                restorer.RestoreDestination = new OriginalRestoreDestination();
            }
            else
            {
                restorer.RestoreDestination = new SpecificPathRestoreDestination(options.SpecificRestoreDestinationPath);
            }
            restorer.DryRun = options.DryRun;
            ICloudLimiterSettingsAware cloudLimiterSettingsAware = restorer as ICloudLimiterSettingsAware;
            if (cloudLimiterSettingsAware != null)
            {
                cloudLimiterSettingsAware.SetMaxGetRequestsPerSecond(options.CloudMaxGetRequestsPerSecond);
            }
            // The prompt fires only without a UI, with no password yet and with a subscriber; a
            // Yes with a null password leaves Password empty.
            if (noUi && Password.IsEmpty && PasswordRequest != null)
            {
                var args = new PasswordRequestEventArgs(null, Sources.ResponseType.None);
                PasswordRequest(this, args);
                if (args.Response == Sources.ResponseType.Yes && args.Password != null)
                {
                    Password = Maybe<string>.Just(args.Password);
                }
            }
            // Iterating the Maybe runs zero or one time, so restorer.Password is set only when a
            // password exists.
            foreach (string password in Password)
            {
                restorer.Password = password;
            }
        }

        private DestinationActions GetDestinationActions(IBackupDestinationForFileCatalogues backupLocation)
        {
            return ((BackupDestination)backupLocation).Actions;
        }

        /// <summary>
        /// When AlternateSourceLocation is set, it is put on the catalogue before access. It is
        /// swapped back only if access fails, so after a success the catalogue keeps the alternate
        /// location.
        /// </summary>
        public bool CheckBackupLocation(System.Windows.Forms.IWin32Window uiParent, Exception openingBackupException)
        {
            BackupFinder backupFinder = new BackupFinder();
            BackupAccessInfo backupAccessInfo = new BackupAccessInfo();
            backupAccessInfo.UIParent = (noUi ? null : uiParent);
            backupAccessInfo.Catalogue = fileCatalogueTraverser.FileCatalogue;
            if (openingBackupException != null)
            {
                backupAccessInfo.Errors.Add(openingBackupException);
            }
            backupAccessInfo.Restorer = restorer;
            if (noUi)
            {
                // Abort is set before the public event is raised, so it stands unless a subscriber
                // changes Response.
                backupAccessInfo.BackupLocationCheckFailed += delegate (object sender, BackupLocationCheckEventArgs args)
                {
                    args.Response = Sources.ResponseType.Abort;
                    BackupLocationCheckFailed?.Invoke(sender, args);
                };
            }
            else
            {
                backupAccessInfo.BackupLocationCheckFailed += backupFinder.OnBackupLocationCheckFailed;
            }
            backupAccessInfo.BackupDestinationSettingsUpdate = backupDestinationSettingsUpdate;
            IBackupDestinationForFileCatalogues backupDestination = backupAccessInfo.Catalogue.BackupDestination;
            if (AlternateSourceLocation != null)
            {
                backupAccessInfo.Catalogue.SetBackupDestination(AlternateSourceLocation);
            }
            bool destinationAccessed = backupFinder.AccessDestination(backupAccessInfo);
            if (!destinationAccessed && AlternateSourceLocation != null)
            {
                backupAccessInfo.Catalogue.SetBackupDestination(backupDestination);
            }
            return destinationAccessed;
        }

        /// MajorWarnings and MinorWarnings both map to Warning (ActivityStatus has one warning value);
        /// restorer_RestoreCompleted maps Warning back to MinorWarnings, so the two must change together.
        /// restorer_RestoreCompleted maps them back the same way, so the two must change together.
        /// </summary>
        private static ActivityStatus taskOutcome2ActivityStatus(TreeReplicator.TaskOutcome outcome)
        {
            // Any outcome not listed maps to Unknown.
            switch (outcome)
            {
                case TreeReplicator.TaskOutcome.Succeeded:
                    return ActivityStatus.Success;
                case TreeReplicator.TaskOutcome.Failed:
                    return ActivityStatus.Error;
                case TreeReplicator.TaskOutcome.MinorWarnings:
                    return ActivityStatus.Warning;
                case TreeReplicator.TaskOutcome.MajorWarnings:
                    return ActivityStatus.Warning;
                case TreeReplicator.TaskOutcome.Cancelled:
                    return ActivityStatus.Cancelled;
                default:
                    return ActivityStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns "Recover of &lt;native path&gt;" when the location info has a path. It falls
        /// back to the catalogue's BackupLocation string when the path holds no value, and to an
        /// empty string when the catalogue or location info is missing.
        /// </summary>
        private string category
        {
            get
            {
                Maybe<ICygwinPath>? path = Catalogue?.BackupLocationInfo?.Path;
                if (!path.HasValue)
                {
                    return string.Empty;
                }
                Maybe<string> nativePathCategory = path.Value.Select((ICygwinPath p) => string.Format(lsRestoreCategory,
                p.NativePath));
                return nativePathCategory.FromMaybe(Catalogue?.BackupLocation ?? string.Empty);
            }
        }

        /// <summary>
        /// FileRestoreFailed is raised for every call, before de-duplication. Then a repeat error
        /// for the same non-empty path is dropped, while an empty path is never treated as a
        /// repeat.
        /// </summary>
        private void restorer_Error(Path path,
        RestoreError restoreError)
        {
            if (FileRestoreFailed != null)
            {
                FileRestoreFailed(path, restoreError);
            }
            string logicalPath = path.LogicalPath;
            if (path.IsEmpty || !(logicalPath == lastFailedItemPath))
            {
                WelmeVio.Restore.RestoreErrors.FileReplicationRestoreError fileReplicationRestoreError = restoreError as
                WelmeVio.Restore.RestoreErrors.FileReplicationRestoreError;
                // Suppression applies only when overwriting. Volume-root errors are always
                // swallowed, and the first 145 or 183 of a task is too. For example, three 183
                // errors give counts 1 (swallowed), 2 (reported) and 3 (reported).
                if (restoreOptions.OverwriteFileType == OverwriteFileType.overwriteExisting ||
                restoreOptions.OverwriteFileType == OverwriteFileType.overwriteNewer)
                {
                    if (!path.IsEmpty && path.IsVolumeRoot)
                    {
                        suppressedRootPathErrorCount++;
                        return;
                    }
                    if (fileReplicationRestoreError != null)
                    {
                        switch (fileReplicationRestoreError.ErrorCode)
                        {
                            case 145:
                                {
                                    if (++suppressed145ErrorCount < 2)
                                    {
                                        return;
                                    }
                                    break;
                                }
                            case 183:
                                {
                                    if (++suppressed183ErrorCount < 2)
                                    {
                                        return;
                                    }
                                    break;
                                }
                        }
                    }
                }
                // Swallowed errors return before this line, so they never become the last failed
                // path.
                lastFailedItemPath = logicalPath;
                string reportMessage = $"{restoreError.Message} ({path.LogicalPath})";
                // Information-level errors are only logged and reported as info; they do not count
                // as failed items or change the status.
                if (restoreError.Severity == BackupConditionSeverity.Information)
                {
                    LogInformation(path, restoreError.Message);
                    reportSettings.AddReportArg(new ReportEventArgs(lsInformation, reportMessage, new Result(ResultImagesType.Info), new string[2]
                    {
                        category,
                        ReportCategoryType.ErrorsWarnings
                    }));
                }
                else
                {
                    progress.OnItemRestoreFailed();
                    LogErrorMessage(path, restoreError);
                    restoreFileList.AddUnsuccessfulFile(path, restoreError);
                    reportSettings.AddFailedFile();
                    reportSettings.AddReportArg(new ReportEventArgs(lsError, reportMessage, new Result(
                    BackupConditionExtensions.ToResultImagesType(restoreError.Severity)), new string[2]
                    {
                        category,
                        ReportCategoryType.ErrorsWarnings
                    }));
                    // The severity's status only raises restoringActivityStatus, never lowers it.
                    ActivityStatus activityStatus = BackupConditionExtensions.ToActivityStatus(restoreError.Severity);
                    if (activityStatus > restoringActivityStatus)
                    {
                        restoringActivityStatus = activityStatus;
                    }
                }
            }
        }

        private void restorer_FileRestored(Path path,
        ulong size)
        {
            // Progress, the file list and the report are updated before subscribers hear of the
            // file.
            progress.OnItemsRestored(size);
            restoreFileList.AddSuccessfulFile(path);
            reportSettings.AddRestoredFile(path, size);
            UpdateUI();
            if (FileRestored != null)
            {
                FileRestored(path, size);
            }
        }

        /// <summary>
        /// One progress update covers the batch; for example, sizes 10 and 20 give
        /// OnMultipleItemsRestored(2, 30). FileRestored is still raised once per file.
        /// </summary>
        private void restorer_FilesRestored(IDictionary<Path, ulong> restoredFiles)
        {
            ulong totalSize = 0uL;
            foreach (KeyValuePair<Path, ulong> restoredFile in restoredFiles)
            {
                totalSize += restoredFile.Value;
                reportSettings.AddRestoredFile(restoredFile.Key, restoredFile.Value);
            }
            progress.OnMultipleItemsRestored(restoredFiles.Count, totalSize);
            restoreFileList.AddSuccessfulFiles(restoredFiles.Keys);
            UpdateUI();
            if (FileRestored != null)
            {
                foreach (KeyValuePair<Path, ulong> restoredFile in restoredFiles)
                {
                    FileRestored(restoredFile.Key, restoredFile.Value);
                }
            }
        }

        private void restorer_EndTask(RestoreTask task,
        TreeReplicator.TaskOutcome taskOutcome)
        {
            // While known errors are suppressed, the outcome is treated as Succeeded, so it cannot
            // raise the status.
            ActivityStatus activityStatus = taskOutcome2ActivityStatus(KnownErrorsSuppressed ?
            TreeReplicator.TaskOutcome.Succeeded : taskOutcome);
            if (activityStatus > restoringActivityStatus)
            {
                restoringActivityStatus = activityStatus;
            }
            UpdateUI();
        }

        /// <summary>
        /// Matches on the exact type name; only CloudDestination and AmazonS3Destination count as
        /// cloud.
        /// </summary>
        private bool isCloudDestination()
        {
            string name = ((object)Catalogue.BackupDestination).GetType().Name;
            if (!(name == "CloudDestination"))
            {
                return name == "AmazonS3Destination";
            }
            return true;
        }

        private void restorer_RestoreCompleted()
        {
            // Nothing restored out of a nonzero total, with no warning or error seen, on a
            // non-cloud destination, ends the task as Error with the no-files message. The early
            // return skips the outcome row below.
            if (Progress.ItemsRestored == 0 && Progress.ItemsTotal > 0 && restoringActivityStatus <
            ActivityStatus.Warning && !isCloudDestination())
            {
                restoringActivityStatus = ActivityStatus.Error;
                Activities[operationTaskActivity].End(restoringActivityStatus);
                reportSettings.AddReportArg(new ReportEventArgs(lsError, lsNoFilesRestored,
                TreeReplicator.TaskOutcome.Failed, new string[1]
                {
                    category
                }));
                overallActivityStatus = restoringActivityStatus;
                return;
            }
            // Unless a failure or critical error was seen (counted, or it made the status Error),
            // a task with suppressed known errors ends as Success.
            if (KnownErrorsSuppressed && errorCount == 0 && restoringActivityStatus != ActivityStatus.Error && restoringActivityStatus > ActivityStatus.Success)
            {
                Activities[operationTaskActivity].End(ActivityStatus.Success);
                restoringActivityStatus = ActivityStatus.Success;
            }
            else
            {
                Activities[operationTaskActivity].End(restoringActivityStatus);
            }
            // Any status other than Success, Warning or Error, such as Cancelled, gives the
            // Cancelled outcome and text. Warning maps back to MinorWarnings, mirroring
            // taskOutcome2ActivityStatus.
            TreeReplicator.TaskOutcome outcome = TreeReplicator.TaskOutcome.Cancelled;
            string description = lsRestoreCancelled;
            switch (restoringActivityStatus)
            {
                case ActivityStatus.Success:
                    outcome = TreeReplicator.TaskOutcome.Succeeded;
                    description = lsRestoreCompleted;
                    break;
                case ActivityStatus.Warning:
                    outcome = TreeReplicator.TaskOutcome.MinorWarnings;
                    description = lsRestoreCompletedWithWarnings;
                    break;
                case ActivityStatus.Error:
                    outcome = TreeReplicator.TaskOutcome.Failed;
                    description = lsRestoreFailed;
                    break;
            }
            reportSettings.AddReportArg(new ReportEventArgs(description, " ", outcome,
            new string[1]
            {
                category
            }));
            if (restoringActivityStatus > overallActivityStatus)
            {
                overallActivityStatus = restoringActivityStatus;
            }
            // Any counted error, even one logged outside the copy task, makes the overall status
            // at least Error.
            if (errorCount > 0 && overallActivityStatus < ActivityStatus.Error)
            {
                overallActivityStatus = ActivityStatus.Error;
            }
        }

        /// <summary>
        /// Zeroing the counters gives every task its own allowance of one swallowed 145 and one
        /// swallowed 183 error.
        /// </summary>
        private void restorer_StartTask(RestoreTask task)
        {
            progress.From = task.RestoreFromDescription;
            progress.To = task.RestoreToDescription;
            progress.Backup = restorer?.BackupDescription;
            suppressed145ErrorCount = 0;
            suppressed183ErrorCount = 0;
            suppressedRootPathErrorCount = 0;
        }

        /// <summary>
        /// Lets the restorer grow the totals after SetupRestore has set them.
        /// </summary>
        private void restorer_AddToTotals(int items, ulong bytes)
        {
            progress.OnAddToTotals(items, bytes);
        }

        private void restorer_FileRestoring(Path path,
        ulong size)
        {
            progress.OnItemRestoring(path);
        }

        /// <summary>
        /// Ongoing byte counts for restoring and downloading both refresh the UI; FileRestoring
        /// does not.
        /// </summary>
        private void restorer_RestoringOngoing(ulong size)
        {
            progress.OnRestoringOngoing(size);
            UpdateUI();
        }

        private void restorer_DownloadOngoing(ulong size)
        {
            progress.OnDownloadOngoing(size);
            UpdateUI();
        }

        private void LogErrorMessage(Path path, RestoreError error)
        {
            // Only UltraCritical (a failure) raises ErrorCount; an ordinary item error is Critical and
            // does not. Every logged message still goes to the log.
            if (error.Severity == BackupConditionSeverity.UltraCritical)
            {
                ErrorCount++;
            }
            logsb.Append(string.Format(lsLogError2, path.LogicalPath, error));
            logsb.AppendLine();
        }

        private void LogInformation(Path path, string info)
        {
            logsb.Append(string.Format(lsLogInformation, path.LogicalPath, info));
            logsb.AppendLine();
        }

        /// <summary>
        /// Every call writes the error and stack trace to the alternate event log. The in-memory
        /// text depends on the exception type: only the message for VhdmpHangException, fixed text
        /// for a cancellation, and full details otherwise.
        /// </summary>
        private void LogException(string error, Exception e)
        {
            EventLog.AlternateLog("RestoreProgressController.LogException", string.Format("{0} - {1} - {2}",
            error, e.Message, e.StackTrace));
            if (e is VhdmpHangException)
            {
                exceptions.AppendLine(e.Message);
            }
            else if (e is OperationCanceledException)
            {
                exceptions.AppendLine(lsOperationCancelled);
            }
            else
            {
                exceptions.AppendLine(string.Format(lsLogException, error, e.GetAllMessages(),
                e.StackTrace));
            }
            // Counted for every exception, cancellations included.
            ErrorCount++;
        }

        /// <summary>
        /// LogException counts the error. The full exception text goes to the event log a second
        /// time, a critical row is reported, and subscribers are told last.
        /// </summary>
        private void OnIrrecoverableError(Exception e,
        string additionalInfo)
        {
            LogException(additionalInfo, e);
            EventLog.AlternateLog("RestoreProgressController", string.Format("{0} - {1}",
            additionalInfo, e.ToString()));
            reportSettings.AddReportArg(new ReportEventArgs(lsError, e.Message, new Result(
            ResultImagesType.Critical), new string[2]
            {
                category,
                ReportCategoryType.ErrorsWarnings
            }));
            if (IrrecoverableError != null)
            {
                IrrecoverableError(e, additionalInfo);
            }
        }

        private void restorer_ChangeBackupMediumEvent(object sender, ChangeMediumEventArgs args)
        {
            if (ChangeOfMediumRequired != null)
            {
                ChangeOfMediumRequired(sender, args);
            }
        }

        /// <summary>
        /// Cleanup runs only after a successful unmount and when the destination supports it.
        /// Failures are only logged, so Unmount still ends the root activity.
        /// </summary>
        private void StepUnmount()
        {
            IBackupDestinationForFileCatalogues backupDestination =
            fileCatalogueTraverser.FileCatalogue.BackupDestination;
            try
            {
                DestinationActions destinationActions = GetDestinationActions(backupDestination);
                if (destinationActions.Unmount().Success)
                {
                    if (destinationActions.SupportsCleanup)
                    {
                        destinationActions.CleanupDestination();
                    }
                }
                else
                {
                    EventLog.AlternateLog("RestoreProgressController", string.Format("Failed to unmount destination {0}",
                    backupDestination.GetType()));
                }
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("RestoreProgressController", string.Format("Failed to unmount destination {0} - {1} - {2}",
                backupDestination.GetType(), e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// The root name is either the original-location text or the chosen format filled with the
        /// destination path. The activity is created by RootActivityKey, in the service process or
        /// through the daemon proxy, and progress is pointed at it.
        /// </summary>
        private ActivityCollection CreateRootActivity()
        {
            string rootActivityName = restoreOptions.RestoreToOriginalLocation ? lsRestoreToOriginalLocation :
            string.Format(operationToSpecifiedLocation, restoreOptions.SpecificRestoreDestinationPath.LogicalPath);
            ActivityCollection activityCollection = null;
            if (ExceptionCatchingProgram.IsBAService)
            {
                activityCollection = ActivityService.GetInstance().CreateServerSideActivity(RootActivityKey, rootActivityName);
            }
            else
            {
                activityCollection = FlexibleBADaemonProxy.Instance.Activities.CreateServerSideActivity(RootActivityKey, rootActivityName);
            }
            progress?.Progress(activityCollection);
            return activityCollection;
        }
    }
}
