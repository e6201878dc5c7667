/*
 * Runs a granular file restore from a catalogued backup and records its outcome for a progress
 * form and a saved report. SetupParameters picks a restorer and a destination. DoActivities then
 * runs an optional destination check, a backup-location check and the copy step, each as a child
 * of the lazily built Activities tree. The copy step subscribes to the restorer's events. Its
 * handlers feed RestoreProgress, a RestoreFileList, the ReportSettings entries and two text logs,
 * and they push the restoring status towards the worst task outcome. Afterwards the file list is
 * copied to the report folder and the report is saved, and Reset clears the per-run state so the
 * instance can be reused.
 */
using System;
using System.Linq;
using System.Text;

using WelmeVio.Activities;
using WelmeVio.Replicator;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;
using static WelmeVio.Replicator.RestoreManager;
using WelmeVio.Functional;

using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Images;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.BA.BackupDestinations;

using WelmeVio.FileCatalogue;

using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Preferences;
using WelmeVio.Restore.RestoreErrors;
using System.IO;

namespace GRT.GRTProgress
{
    /// <summary>
    /// Holds per-run state in the fields below. DoActivities clears only the two logs and the
    /// overall status, so call Reset or use a new instance between runs.
    /// </summary>
    public class GRTProgressFormController
    {
        private FileSelections fileSelections;
        /// <summary>
        /// Cached activity tree, built on the first read of Activities. It is null until then and
        /// again after Reset.
        /// </summary>
        private ActivityCollection root;
        private RestoreProgress progress;
        private ReportSettings reportSettings;
        /// <summary>
        /// Exception text for ReplicatorLog. It is kept apart from logsb so that exceptions always
        /// come before the per-file lines.
        /// </summary>
        private StringBuilder exceptions;
        private StringBuilder logsb;
        /// <summary>
        /// Counts per-file errors and logged exceptions. Info-severity errors and suppressed errors
        /// don't add to it, and only Reset clears it.
        /// </summary>
        private uint errorCount;
        private uint warningCount;
        private Restorer restorer;
        private RestoreOptions restoreOptions;
        private RestoreFileList restoreFileList;
        /// <summary>
        /// Worst status across all steps. The code compares ActivityStatus values with &gt;, so a
        /// larger value counts as a worse outcome.
        /// </summary>
        private ActivityStatus overallActivityStatus = ActivityStatus.NotStarted;
        /// <summary>
        /// Worst status within the restore step. Task outcomes raise it, and
        /// restorer_RestoreCompleted uses it to end the Restoring activity.
        /// </summary>
        private ActivityStatus restoringActivityStatus = ActivityStatus.NotStarted;
        /// <summary>
        /// The Restoring activity once StepCopy has started it. UpdateUI passes it to the progress
        /// object.
        /// </summary>
        private Activity currentActivity;
        private WelmeVio.Traverser.Path restoreFileListPath = WelmeVio.Traverser.Path.Empty;
        private FileCatalogueTraverser fileCatalogueTraverser;
        /// <summary>
        /// Logical path of the last error that got past suppression. It is used to drop repeated
        /// errors for the same item.
        /// </summary>
        private string lastFailedItemPath = "";
        /// <summary>
        /// Per-task counts of errors suppressed in Overwrite or Merge mode. restorer_StartTask
        /// zeroes them and restorer_RestoreCompleted reads them.
        /// </summary>
        private int suppressed145ErrorCount;
        private int suppressed183ErrorCount;
        private int suppressedRootPathErrorCount;

        #region Localized Strings
        [LocalizedSetting]
        static string lsDestinationCheckActivity = "Destination check";
        [LocalizedSetting]
        static string lsBackupCheckActivity = "Backup check";
        [LocalizedSetting]
        static string lsRestoreTaskActivity = "Restoring";
        /// <summary>
        /// The verification argument matches the number of placeholders in the default text, here
        /// {0} and {1}.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsLogError2 = "Error copying {0}. Details: {1}";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsLogInformation = "Copying {0}. Details: {1}";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsLogException = "{0} Details: {1}";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsRestoreToSpecifiedLocation = "Restore to {0}";
        [LocalizedSetting]
        static string lsRestoreToOriginalLocation = "Restore to original location";
        [LocalizedSetting]
        static string lsCantGenerateFileList = "Failed to generate list of processed files."; 
        [LocalizedSetting]
        static string lsRestoreCompleted = "Restore completed";
        [LocalizedSetting]
        static string lsError = "Error occurred";
        [LocalizedSetting]
        static string lsInformation = "Information";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsRestoreCategory = "Restore of {0}";
        [LocalizedSetting]
        static string lsNoFilesRestored = "No files were restored. Please ensure that the correct backup media is attached.";

        #endregion

        /// <summary>
        /// Runs once before first use, so the localized string fields are loaded through
        /// LocalizedSettings before any instance formats them.
        /// </summary>
        static GRTProgressFormController()
        {
            LocalizedSettings.Load(typeof(GRTProgressFormController));
        }

        /// <summary>
        /// Starts with no password and fresh per-run state. SetupParameters must still run before
        /// Activities or DoActivities, because both read restoreOptions.
        /// </summary>
        public GRTProgressFormController()
        {
            Password = Maybe<string>.Nothing;
            Reset();
        }

        public string RestoreLogFullPath { get; private set; }  //path to copied restore log output file (original file list path if copy failed)

        /// <summary>
        /// LogErrorMessage and LogException increment the count through this property.
        /// </summary>
        public uint ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; }

        }

        public uint WarningCount
        {
            get { return warningCount; }
            set { warningCount = value; }

        }

        /// <summary>
        /// Usable only after SetupParameters has stored the traverser; before that the field is
        /// null.
        /// </summary>
        public FileCatalogue Catalogue
        {
            get { return fileCatalogueTraverser.FileCatalogue; }
        }

        public RestoreProgress Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Built on first read and then cached. The children depend on the options and the
        /// restorer, so the tree reflects whatever SetupParameters had set at that moment.
        /// </summary>
        public ActivityCollection Activities
        {
            get
            {
                if (root == null)
                {
                    // For example, a specific destination with logical path D:\Out gives the root
                    // name "Restore to D:\Out".
                    string name = restoreOptions.RestoreToOriginalLocation ?
                        lsRestoreToOriginalLocation : string.Format(lsRestoreToSpecifiedLocation,
                                                                    restoreOptions.SpecificRestoreDestinationPath.LogicalPath);
                    root = new ActivityCollection("root", name);

                    // Destination check activities.
                    if (!restoreOptions.RestoreToOriginalLocation)
                    {
                        // The localized text is both the key and the display name, so DoActivities
                        // and StepCopy must look activities up with these same strings.
                        root.AddActivityAtomic(lsDestinationCheckActivity, lsDestinationCheckActivity);
                    }

                    // Hyper-V GRT restores skip backup check.
                    if (!IsHyperVGuestGranularRestore)
                    {
                        root.AddActivityAtomic(lsBackupCheckActivity, lsBackupCheckActivity);
                    }

                    // If the tree is built before the restorer exists, it has no Restoring child
                    // until Reset clears the cache.
                    if (restorer != null)
                    {
                        root.AddActivityAtomic(lsRestoreTaskActivity, lsRestoreTaskActivity);
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Set publicly but read only inside this class. StepCopy hands the value to the restorer
        /// when it is present.
        /// </summary>
        public Maybe<string> Password { private get; set; }

        public bool HasPassword { get { return !Password.IsEmpty; } }

        /// <summary>
        /// Exception lines come first, then per-file lines. Both builders are cleared at the start
        /// of DoActivities.
        /// </summary>
        public string ReplicatorLog
        {
            get { return String.Format("{0}{1}", exceptions.ToString(), logsb); }
        }

        /// <summary>
        /// Clears every per-run field, including the restorer, the options and the cached activity
        /// tree. SetupParameters must be called again afterwards.
        /// </summary>
        public void Reset()
        {
            fileSelections = new FileSelections();
            progress = new RestoreProgress();
            reportSettings = new ReportSettings();
            exceptions = new StringBuilder();
            logsb = new StringBuilder();
            root = null;
            overallActivityStatus = ActivityStatus.NotStarted;
            restoringActivityStatus = ActivityStatus.NotStarted;
            errorCount = 0;
            warningCount = 0;
            restorer = null;
            restoreOptions = null;
            restoreFileList = null;
            restoreFileListPath = WelmeVio.Traverser.Path.Empty;
            currentActivity = null;
            fileCatalogueTraverser = null;
            lastFailedItemPath = "";
            suppressed145ErrorCount = 0;
            suppressed183ErrorCount = 0;
            suppressedRootPathErrorCount = 0;
        }

        /// <summary>
        /// True only when SetUpRestorer chose SimpleFileReplicationRestorer, which it does for a
        /// HyperVGuestTraverser. The backup check is then left out of both the tree and
        /// DoActivities.
        /// </summary>
        private bool IsHyperVGuestGranularRestore
        {
            get { return (restorer is SimpleFileReplicationRestorer); }
        }

        /// <summary>
        /// Raised by OnIrrecoverableError after the exception has been logged and reported.
        /// </summary>
        public event Action<Exception, string> IrrecoverableError;

        /// <summary>
        /// Raised by CheckBackupLocation when the connection test fails or a prompt is forced. With
        /// no subscriber, the check returns false at once.
        /// </summary>
        internal event BackupLocationCheckEventHandler BackupLocationCheckFailed;

        /// <summary>
        /// Raised by CheckBackupLocation when the restorer needs a BitLocker password.
        /// </summary>
        internal event PasswordRequestEventHandler PasswordRequest;

        /// <summary>
        /// Forwarded unchanged from the restorer's ChangeBackupMediumEvent.
        /// </summary>
        internal event ZipRestorer.ChangeMediumHandler ChangeOfMediumRequired;

        /// <summary>
        /// Recurses into collections first, so every descendant is ended before its parent.
        /// Activities that have already ended keep their status.
        /// </summary>
        private void SkipActivity(Activity act)
        {
            if (act is ActivityCollection)
            {
                ActivityCollection collection = act as ActivityCollection;
                for (int i = 0; i < collection.NumSubActivities; i++)
                {
                    SkipActivity(collection[i]);
                }
            }
            if (!act.HasEnded)
            {
                act.End(ActivityStatus.Skipped);
            }
        }

        /// <summary>
        /// Returns true when the check status is Complete or lower, which lets the restore go on. A
        /// failure also adds an error entry to the report and can raise overallActivityStatus.
        /// </summary>
        private bool StepBackupCheck(Activity activity)
        {
            bool continueWithRestore = true;
            ActivityStatus status = ActivityStatus.NotStarted;
            activity.Start();
            // Passes false and null: no alternate-location prompt is forced on the first pass, and
            // there is no earlier exception to show.
            status = CheckBackupLocation(false,null) ? ActivityStatus.Complete : ActivityStatus.EndedWIthError; 
            if (status == ActivityStatus.EndedWIthError)
                reportSettings.AddReportArg(new ReportEventArgs(lsBackupCheckActivity, string.Empty, 
                    new Result(ResultImagesType.Error),
                    new[] { category, ReportCategoryType.ErrorsWarnings }));

            activity.End(status);
            if (status > overallActivityStatus)
            {
                overallActivityStatus = status;
            }
            continueWithRestore = status <= ActivityStatus.Complete;
            return continueWithRestore;
        }

        /// <summary>
        /// Creates the specific destination folder if it is missing. Continuing is allowed for
        /// Complete, EndedWithWarnings or EndedByRestart.
        /// </summary>
        private bool StepDestinationCheck(Activity activity)
        {
            bool continueWithRestore = true;
            ActivityStatus status = ActivityStatus.NotStarted;
            activity.Start();

            try
            {
                if (!Directory.Exists(restoreOptions.SpecificRestoreDestinationPath.LogicalPath))
                {
                    Directory.CreateDirectory(restoreOptions.SpecificRestoreDestinationPath.LogicalPath);
                    status = ActivityStatus.Complete;
                }
            }
            catch (Exception ex)
            {
                LogException(lsDestinationCheckActivity, ex);
                status = ActivityStatus.EndedWIthError;
                reportSettings.AddReportArg(new ReportEventArgs(lsDestinationCheckActivity, ex.Message,
                    new Result(ResultImagesType.Error),
                    new[] { category, ReportCategoryType.ErrorsWarnings }));
            }
            // The final status depends only on whether the folder exists now. A logged exception
            // from CreateDirectory still gives Complete if the folder is there afterwards.
            if (!Directory.Exists(restoreOptions.SpecificRestoreDestinationPath.LogicalPath))
            {
                status = ActivityStatus.EndedWIthError;
            }
            else
            {
                status = ActivityStatus.Complete;
            }
            activity.End(status);
            if (status > overallActivityStatus)
            {
                overallActivityStatus = status;
            }
            continueWithRestore = (status == ActivityStatus.Complete ||
                                   status == ActivityStatus.EndedWithWarnings ||
                                   status == ActivityStatus.EndedByRestart);
            return continueWithRestore;
        }

        /// <summary>
        /// Does nothing before a restorer exists. It runs after the password is set and just before
        /// the restore starts.
        /// </summary>
        private void SetRestorerOptions()
        {
            if (restorer == null)
                return;

            restorer.DeleteExisting = false; // Not supported in GRT

            // Any other OverwriteFileType, Merge included, sets OverwriteExistingFiles to false.
            restorer.OverwriteExistingFiles = restoreOptions.OverwriteFileType == OverwriteFileType.Overwrite;
            restorer.RestoreNtfsStreams = restoreOptions.RestoreNTFSStreams;
            restorer.CopyTimeStamps = true;
        }

        /// <summary>
        /// Must be called before DoActivities and before the first read of Activities, since both
        /// depend on restoreOptions and the restorer stored here.
        /// </summary>
        public void SetupParameters(SelectionsCollection selectionsCollection,
                                    RestoreOptions options,
                                    FileCatalogueTraverser catalogueTraverser,
                                    IPasswordPrompter<CatalogueID> passwordPrompter,
                                    WelmeVio.Traverser.Traverser backupTraverser)
        {

            restoreOptions = options;
            fileCatalogueTraverser = catalogueTraverser;
            SetUpRestorer(options, selectionsCollection, catalogueTraverser, passwordPrompter, backupTraverser);

        }

        /// <summary>
        /// Runs the steps in a fixed order: destination check (only for a specific location),
        /// backup check (not for Hyper-V guest restores), then the copy. Afterwards the root
        /// activity ends with the worst status seen.
        /// </summary>
        public void DoActivities()
        {
            exceptions.Clear();
            logsb.Clear();

            overallActivityStatus = ActivityStatus.NotStarted;

            // The first read of Activities builds the tree from the state that SetupParameters
            // stored.
            Activities.Start();

            bool destinationChecked = true;
            if (!restoreOptions.RestoreToOriginalLocation)
            {
                destinationChecked = StepDestinationCheck(Activities[lsDestinationCheckActivity]);
            }
            // The || short-circuits, so a Hyper-V guest restore never calls StepBackupCheck, which
            // matches the tree that has no Backup check child.
            bool backupChecked = IsHyperVGuestGranularRestore || StepBackupCheck(Activities[lsBackupCheckActivity]);
            bool continueWithRestore = (destinationChecked && backupChecked);
            // If either check fails, the Restoring child is never started and the root ends with
            // EndedWIthError.
            if (!continueWithRestore)
            {
                Activities.End(ActivityStatus.EndedWIthError);
                return;
            }
            StepCopy(Activities, !continueWithRestore);

            Activities.End(overallActivityStatus);
        }


        public void UpdateUI()
        {
            progress.Progress(currentActivity);
        }

        /// <summary>
        /// Wires handlers, sets totals, password and options, runs the restore, then writes the
        /// file list and the report. A thrown restore is logged and finished through
        /// restorer_RestoreCompleted, so the file list and the report are produced in both cases.
        /// </summary>
        private void StepCopy(ActivityCollection activities, bool skip)
        {
            if (skip)
            {
                restoringActivityStatus = ActivityStatus.Cancelled;
                Activity act = activities[lsRestoreTaskActivity];
                SkipActivity(act);
                return;
            }

            restoringActivityStatus = ActivityStatus.NotStarted;

            // A new list per run. The Error and FileRestored handlers fill it during Restore, and
            // it is finalised and disposed below.
            restoreFileList = new RestoreFileList();

            // Handlers must be attached before GetRestoreSize and Restore so that no task, file or
            // error event is missed.
            restorer.StartTask += new Action<RestoreTask>(restorer_StartTask);
            restorer.EndTask += new Action<RestoreTask, TaskOutcome>(restorer_EndTask);
            restorer.RestoreCompleted += new Action(restorer_RestoreCompleted);

            restorer.FileRestoring += new Action<WelmeVio.Traverser.Path, ulong>(restorer_FileRestoring);
            restorer.FileRestored += new Action<WelmeVio.Traverser.Path, ulong>(restorer_FileRestored);
            // Lets the progress object cancel the running restore. It is unregistered after the
            // report is written.
            restorer.RegisterCanceller(progress);
            restorer.Error += new Action<WelmeVio.Traverser.Path, RestoreError>(restorer_Error);
            restorer.LogMessage += new Action<string>(restorer_LogMessage);
            restorer.ServiceStopped += new EventHandler<ServiceEventArgs>(restorer_ServiceStopped);
            restorer.ServiceStarted += new EventHandler<ServiceEventArgs>(restorer_ServiceStarted);
            restorer.ServiceStartError += new EventHandler<ServiceErrorEventArgs>(restorer_ServiceStartError);
            restorer.ServiceStopError += new EventHandler<ServiceErrorEventArgs>(restorer_ServiceStopError);
            restorer.ChangeBackupMediumEvent += new ZipRestorer.ChangeMediumHandler(restorer_ChangeBackupMediumEvent);
            restorer.VssComponentRestore += new EventHandler<VssComponentVisitorArgs>(restorer_VssComponentRestore);

            // GetRestoreSize reports the item count through this out argument and returns the
            // total byte size.
            int dummy = 0;
            ulong totalSize = restorer.GetRestoreSize(out dummy);
            progress.SetTotals((int)dummy, totalSize);

            {
                    Maybe<string> maybePassword = Password;
                    // When Password is Nothing the loop body doesn't run, and the restorer's
                    // password stays unchanged.
                    foreach (string password in maybePassword)
                    {
                        restorer.Password = password;
                    }
            }

            SetRestorerOptions();
            
            restoringActivityStatus = ActivityStatus.Working;
            // This is the activity that UpdateUI reports on while Restore runs.
            currentActivity = activities[lsRestoreTaskActivity];
            currentActivity.Start();
            progress.Start(currentActivity);
            {
                try
                {
                    // Blocks until the restore finishes. Meanwhile the event handlers update
                    // progress, the file list, the report and restoringActivityStatus.
                    restorer.Restore();
                    progress.Finish(currentActivity);
                }
                catch (Exception ex) //Catch by design >> Process any exceptions while restoring..
                {
                    // additionalInfo is empty, so the exception log line reads " Details: "
                    // followed by the message.
                    OnIrrecoverableError(ex,"");
                    progress.Fail(currentActivity);
                    restoringActivityStatus = ActivityStatus.EndedWIthError;
                    // Called by hand here so that the Restoring activity still ends and a
                    // completion entry is reported after an exception.
                    restorer_RestoreCompleted();
                }

                // Producing file list file.
                try
                {
                    try
                    {
                        // A failure in Finalise or in the copy is only logged, and
                        // RestoreLogFullPath keeps its previous value.
                        WelmeVio.Traverser.Path fileListPath = restoreFileList.Finalise();
                        RestoreLogFullPath = CopyFileList(fileListPath.LogicalPath);
                    }
                    catch (Exception ex)
                    {
                        LogException(lsCantGenerateFileList, ex);
                    }
                }
                finally
                {
                    // The list is disposed even if the log step throws something the inner catch
                    // doesn't handle.
                    restoreFileList.Dispose();
                }

                // Runs after RestoreLogFullPath is set, because the report records that path as
                // its file list.
                CreateRestoreReport();

                // Detaches the canceller and the task, completion, file and error handlers
                // subscribed above.
                restorer.UnregisterCanceller(progress);
                restorer.StartTask -= restorer_StartTask;
                restorer.EndTask -= restorer_EndTask;
                restorer.RestoreCompleted -= restorer_RestoreCompleted;

                restorer.FileRestoring -= restorer_FileRestoring;
                restorer.FileRestored -= restorer_FileRestored;
                restorer.Error -= restorer_Error;
            }
        }

        /// <summary>
        /// Success maps to a Success image. SuccessWithErrors and SuccessWithWarnings both map to
        /// Error, and any other status gets None. The component's file name output is not used.
        /// </summary>
        private void restorer_VssComponentRestore(object sender, VssComponentVisitorArgs e)
        {
            ResultImagesType irt = ResultImagesType.None;
            if (e.Status == VssSuccessStatus.Success)
                irt = ResultImagesType.Success;
            if (e.Status == VssSuccessStatus.SuccessWithErrors)
                irt = ResultImagesType.Error;
            if (e.Status == VssSuccessStatus.SuccessWithWarnings)
                irt = ResultImagesType.Error;

            string fileName;
            reportSettings.AddReportArg(new ReportEventArgs(WelmeVio.BA.Restore.RestoreObjects.RestoreObject.lsComponentRestored,
                                        ComponentUtil.GetComponentName(e.ComponentInfo, out fileName),
                                        new Result(irt), new[] { e.WriterMetadata.DisplayWriterName }));
        }

        /// <summary>
        /// The cast gives access to WriterMetadata for the report category.
        /// </summary>
        private void restorer_ServiceStopError(object sender, ServiceErrorEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(WelmeVio.BA.Restore.RestoreObjects.RestoreObject.lsServiceStopFailed,
                                        e.ErrorMessage, new Result(ResultImagesType.Failed),
                                        new[] { ((ServiceEventArgs) e).WriterMetadata.DisplayWriterName }));
        }

        private void restorer_ServiceStartError(object sender, ServiceErrorEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(WelmeVio.BA.Restore.RestoreObjects.RestoreObject.lsServiceStartFailed,
                                        e.ErrorMessage, new Result(ResultImagesType.Failed),
                                        new[] { e.WriterMetadata.DisplayWriterName }));
        }

        /// <summary>
        /// Start and stop notices are reported as successes under the writer's display name.
        /// </summary>
        private void restorer_ServiceStarted(object sender, ServiceEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(WelmeVio.BA.Restore.RestoreObjects.RestoreObject.lsStarted,
                                        e.ServiceName, new Result(ResultImagesType.Success), new[] { e.WriterMetadata.DisplayWriterName }));
        }

        private void restorer_ServiceStopped(object sender, ServiceEventArgs e)
        {
            reportSettings.AddReportArg(new ReportEventArgs(WelmeVio.BA.Restore.RestoreObjects.RestoreObject.lsStopped,
                                        e.ServiceName, new Result(ResultImagesType.Success), new[] { e.WriterMetadata.DisplayWriterName }));
        }

        /// <summary>
        /// Adds the restorer's message as a report entry with no result image, under the backup
        /// category only.
        /// </summary>
        private void restorer_LogMessage(string obj)
        {
            reportSettings.AddReportArg(new ReportEventArgs(obj, string.Empty, new [] {category}));
        }

        /// <summary>
        /// Fills job, times, version and file-list path, then loads and saves the settings. It
        /// needs the catalogue traverser from SetupParameters.
        /// </summary>
        private void CreateRestoreReport()
        {
            reportSettings.JobName = fileCatalogueTraverser.FileCatalogue.JobName;
            reportSettings.StartDateTime = progress.StartTime;
            // When progress has no finish time, the current UTC time is used as the end.
            reportSettings.EndDateTime = progress.FinishTime ?? WelmeVio.DateTimeEx.UtcNow;
            reportSettings.Version = BasicPreferences.GetInstance().VersionNumber;
            reportSettings.FileList = RestoreLogFullPath;
            reportSettings.Load();
            reportSettings.SaveSettings();

        }

        /// <summary>
        /// Copies the finalised list into the configured report folder, creating the folder if
        /// needed, and returns the copy's path. On a failed copy it returns the source path.
        /// </summary>
        private string CopyFileList(string path)
        {
            string reportPath = BasicPreferences.GetInstance().RestoreReportPath;
            if (!Directory.Exists(reportPath))
            {
                Directory.CreateDirectory(reportPath);
            }
            // The name uses local time to the second, so two copies in the same second share a
            // name; File.Copy then overwrites the first because its overwrite flag is true.
            string fileName = string.Format("Restore Log {0}.txt", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
            string destination = System.IO.Path.Combine(reportPath, fileName);
            try
            {
                File.Copy(path, destination, true);
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Error copying {0} to {1}.", path, destination);
                LogException(logMsg, ex);

                // LogException also adds to ErrorCount, so a failed copy counts as an error.
                return path;
            }
            return destination;
        }

        /// <summary>
        /// Chooses the restorer type from the traverser and sets the restore destination from the
        /// options.
        /// </summary>
        private void SetUpRestorer(RestoreOptions options,
                                   SelectionsCollection selectionsCollection,
                                   FileCatalogueTraverser catalogueTraverser,
                                   IPasswordPrompter<CatalogueID> passwordPrompter,
                                   Traverser backupTraverser)
        {
            RestoreSelections sel = new RestoreSelections(catalogueTraverser, selectionsCollection);

            // This is the only place SimpleFileReplicationRestorer is chosen, which
            // IsHyperVGuestGranularRestore relies on.
            if (backupTraverser is HyperVGuestTraverser)
            {
                restorer = new SimpleFileReplicationRestorer(sel, backupTraverser);
            }
            else
            {
                restorer = RestorerFactory.Instance.Create(sel, passwordPrompter);
            }

            if (options.RestoreToOriginalLocation)
            {
                restorer.RestoreDestination = new OriginalRestoreDestination();
            }
            else
            {
                restorer.RestoreDestination = new SpecificPathRestoreDestination(options.SpecificRestoreDestinationPath);
            }
        }

        /// <summary>
        /// The cast throws if the destination isn't a BackupDestination. CheckBackupLocation calls
        /// this inside its try, so that failure is stored as the mount exception.
        /// </summary>
        private static DestinationActions GetDestinationActions(IBackupDestinationForFileCatalogues backupLocation)
        {
            return ((BackupDestination)backupLocation).Actions;
        }

        /// <summary>
        /// Mounts and tests the backup location, asking subscribers for a BitLocker password or
        /// another location when needed. It returns false on Cancel, or when the test fails and
        /// nobody handles BackupLocationCheckFailed; any other ending returns true.
        /// </summary>
        public bool CheckBackupLocation(bool forceAlternateLocationPromptInFirstAttempt, Exception openingBackupException)
        {
            ResponseType response = ResponseType.Retry;
            int count = 0;
            Exception openBackupException = null;
            do
            {
                // Read again on each pass, because a UseEntered response below can replace the
                // catalogue's destination.
                IBackupDestinationForFileCatalogues backupLocation = fileCatalogueTraverser.FileCatalogue.BackupDestination;

                openBackupException = null;
                try
                {
                    // A mount failure doesn't stop the check. It is kept only as message text for
                    // the prompt, and TestConnection below decides the outcome.
                    DestinationActions facilities = GetDestinationActions(backupLocation);
                    facilities.Mount();
                }
                catch (Exception ex)
                {
                    openBackupException = ex;
                    EventLog.AlternateLog("GRTProgressFormController",
                                              String.Format("Failed to mount destination {0} - {1}", backupLocation.GetType(), ex.ToString()));
                }
                // Reset on each pass so that only a response given during this pass can repeat the
                // loop.
                response = ResponseType.Retry;

                CheckType backupDestinationCheckType = CheckType.None;

                // Marks the BitLocker check type before any prompt, so a later alternate-location
                // prompt also shows it.
                if (restorer.PromptForBitLockerPassword)
                {
                    backupDestinationCheckType |= CheckType.BitLocker;

                    if (PasswordRequest != null)
                    {
                        PasswordRequestEventArgs e = new PasswordRequestEventArgs(String.Empty, response);
                        PasswordRequest(this, e);
                        response = e.Response;
                        // The entered password goes to the restorer before TestConnection runs on
                        // this pass.
                        if (response == ResponseType.UseEntered)
                        {
                            restorer.BitLockerPassword = e.Password;
                        }
                        else if (response == ResponseType.Cancel)
                        {
                            return false;
                        }
                    }
                }

                // When the first-pass prompt is forced, it appears even if the connection would
                // succeed. count is 0 only on the first pass.
                if ((forceAlternateLocationPromptInFirstAttempt && count == 0) || !restorer.TestConnection())
                {
                    if (BackupLocationCheckFailed == null)
                    {
                        return false;
                    }
                    else
                    {
                        // The exception from this pass's mount takes precedence over the caller's,
                        // for example a mount failure on the second pass replaces the original
                        // opening error.
                        Exception ex = openBackupException ?? openingBackupException;

                        string msg = ex == null ? String.Empty : ex.Message;
                        EventLog.AlternateLog("GRTProgressFormController.CheckBackupLocation",
                                                  string.Format("Preexisting error = {0}. Loop count = {1}", msg, count));
                        backupDestinationCheckType |= CheckType.AlternateLocation;

                        BackupLocationCheckEventArgs e = new BackupLocationCheckEventArgs(backupLocation, msg,
                                                                                          backupDestinationCheckType, response);
                        BackupLocationCheckFailed(this, e);
                        response = e.Response;

                        if (response == ResponseType.UseEntered)
                        {
                            // The new destination is mounted and tested on the next pass, because
                            // UseEntered keeps the loop going.
                            fileCatalogueTraverser.FileCatalogue.BackupDestination = e.BackupDestination;
                        }
                        else if (response == ResponseType.Cancel)
                        {
                            return false;
                        }
                    }
                }

                // A UseEntered response from either prompt repeats the loop; Retry or any other
                // response ends it.
                ++count;
            } while (response == ResponseType.UseEntered);

            if (response == ResponseType.Cancel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An unmatched outcome returns the enum's default value.
        /// </summary>
        private static ActivityStatus taskOutcome2ActivityStatus(TaskOutcome outcome)
        {
            switch (outcome)
            {
                case TaskOutcome.Succeeded:
                    return ActivityStatus.Complete;

                case TaskOutcome.Failed:
                    return ActivityStatus.EndedWIthError;

                case TaskOutcome.MinorWarnings:
                    return ActivityStatus.EndedWithWarnings;

                case TaskOutcome.MajorWarnings:
                    // MajorWarnings maps to EndedByRestart. restorer_RestoreCompleted maps
                    // EndedByRestart back to MajorWarnings, and StepDestinationCheck treats it
                    // as a state that lets the restore continue.
                    return ActivityStatus.EndedByRestart;

                case TaskOutcome.Cancelled:
                    return ActivityStatus.Cancelled;
            }
            return default(ActivityStatus);
        }


        /// <summary>
        /// Reads Catalogue, so it needs the traverser from SetupParameters. When a backup path is
        /// present, the result is lsRestoreCategory formatted with its native path; otherwise it is
        /// the catalogue's BackupLocation text.
        /// </summary>
        private string category
        {
            get
            {
                Maybe<ICygwinPath> path = Catalogue.BackupLocationInfo.Path;
                return path.Select(p => string.Format(lsRestoreCategory, p.NativePath.ToString()))
                           .FromMaybe(Catalogue.BackupLocation);
            }
        }

        /// <summary>
        /// Filters, suppresses or records one error. Info-severity errors become warnings in the
        /// report only. All other errors count as failed items in progress, the error log, the file
        /// list and the report.
        /// </summary>
        private void restorer_Error(WelmeVio.Traverser.Path path, RestoreError restoreError)
        {
            // Route restore errors so that each contributes to overall impression of restore task.

            string logicalPath = path.LogicalPath;
            // Only back-to-back errors on one path are dropped, because lastFailedItemPath holds
            // just the most recent reported path. Errors with an empty path are never dropped
            // here.
            if (!path.IsEmpty && logicalPath == lastFailedItemPath)
            {
                // Ignore the second and subsequent errors for the same path.
                return;
            }


            FileReplicationRestoreError specimen = restoreError as FileReplicationRestoreError;
            // Suppression applies only in Overwrite or Merge mode, where existing items at the
            // destination are expected.
            if (restoreOptions.OverwriteFileType == OverwriteFileType.Overwrite ||
                restoreOptions.OverwriteFileType == OverwriteFileType.Merge)
            {
                // Every error on a volume root is suppressed and counted, however many occur.
                if (!path.IsEmpty && path.IsVolumeRoot)
                {
                    suppressedRootPathErrorCount++;
                    return;
                }

                if (specimen != null)
                {
                    switch ((int) specimen.ErrorCode)
                    {
                        case 145: // The directory is not empty.
                            // The pre-increment means the first such error in a task is suppressed
                            // (count becomes 1). The second raises the count to 2 and is reported,
                            // as is every later one.
                            if (++suppressed145ErrorCount < 2)
                            {
                                return;
                            }
                            break;
                        case 183: // Already exists.
                            if (++suppressed183ErrorCount < 2)
                            {
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Set only after suppression, so a suppressed error doesn't block the next error for
            // the same path.
            lastFailedItemPath = logicalPath;
            if (restoreError.Severity == WelmeVio.BA.BackupReporting.BackupConditionSeverity.Info)
            {
                LogInformation(path, restoreError.Message);
                reportSettings.AddReportArg(new ReportEventArgs(lsInformation, restoreError.Message,
                                                                new Result(ResultImagesType.Warning),
                                                                new[] { category, ReportCategoryType.ErrorsWarnings }));
            }
            else
            {
                // LogErrorMessage increments ErrorCount, which restorer_RestoreCompleted checks
                // before it treats suppressed errors as a clean finish.
                progress.OnItemRestoreFailed();
                LogErrorMessage(path, restoreError.Message);
                restoreFileList.AddUnsuccessfulFile(path, restoreError);
                reportSettings.AddFailedFile();
                reportSettings.AddReportArg(new ReportEventArgs(lsError, restoreError.Message,
                                                                new Result(ResultImagesType.Error),
                                                                new[] { category, ReportCategoryType.ErrorsWarnings }));
            }
        }

        /// <summary>
        /// Updates progress, the file list and the report's restored-file record for each
        /// successful item.
        /// </summary>
        private void restorer_FileRestored(WelmeVio.Traverser.Path path, ulong size)
        {
            progress.OnItemsRestored(size);
            restoreFileList.AddSuccessfulFile(path);
            reportSettings.AddRestoredFile(path, size);
        }

        /// <summary>
        /// Keeps the worst outcome across tasks. For example, a MinorWarnings task followed by a
        /// Succeeded one leaves EndedWithWarnings, because Complete isn't greater.
        /// </summary>
        private void restorer_EndTask(RestoreTask task, TaskOutcome taskOutcome)
        {
            // Route task finish information to overall restore task.
            ActivityStatus status = taskOutcome2ActivityStatus(taskOutcome);
            if (status > restoringActivityStatus)
            {
                restoringActivityStatus = status;
            }


            // The outcome's localized text becomes the report entry, with the outcome as its
            // result.
            reportSettings.AddReportArg(new ReportEventArgs(LocalizedEnums.ToString(taskOutcome), string.Empty,
                                                            taskOutcome, new[] { category }));
        }

        /// <summary>
        /// Ends the Restoring activity and reports completion. It runs from the restorer's event or
        /// directly from StepCopy after an exception.
        /// </summary>
        private void restorer_RestoreCompleted()
        {
            // Deal with no files restored.
            if (Progress.ItemsRestored == 0 && Progress.ItemsTotal > 0 && restoringActivityStatus < ActivityStatus.EndedWithWarnings)
            {
                // Files were expected but none were restored. Probably incorrect media attached.
                restoringActivityStatus = ActivityStatus.EndedWIthError;
                // For example, 10 items expected and 0 restored, with no worse status yet, ends
                // the step as failed. The return skips the "Restore completed" entry.
                Activities[lsRestoreTaskActivity].End(restoringActivityStatus);
                reportSettings.AddReportArg(new ReportEventArgs(lsError, lsNoFilesRestored,
                                                                TaskOutcome.Failed,
                                                                new[] {category}));
                // Assigned directly rather than compared, so the overall status becomes
                // EndedWIthError here.
                overallActivityStatus = restoringActivityStatus;
                return;
            }
            else if ((suppressed145ErrorCount == 1 ||
                    suppressed183ErrorCount == 1 ||
                    suppressedRootPathErrorCount > 0) && restoringActivityStatus>ActivityStatus.Complete &&
                    errorCount == 0)
            {
                // Only suppressed errors occurred so finish as complete.
                Activities[lsRestoreTaskActivity].End(ActivityStatus.Complete);
            }
            else
            {
                // The branch above ends the activity as Complete when exactly one 145 or 183
                // error, or any volume-root error, was suppressed, the status is above Complete,
                // and no error was logged. restoringActivityStatus itself keeps its value in that
                // case, so the outcome below still reflects it.
                Activities[lsRestoreTaskActivity].End(restoringActivityStatus);
            }

            // Statuses the switch doesn't match, such as Working or Cancelled, are reported as
            // Cancelled.
            TaskOutcome taskOutcome = TaskOutcome.Cancelled;
            switch (restoringActivityStatus)
            {
                case ActivityStatus.Complete:
                    taskOutcome = TaskOutcome.Succeeded;
                    break;

                case ActivityStatus.EndedWithWarnings:
                    taskOutcome = TaskOutcome.MinorWarnings;
                    break;

                case ActivityStatus.EndedByRestart:
                    taskOutcome = TaskOutcome.MajorWarnings;
                    break;

                case ActivityStatus.EndedWIthError:
                    taskOutcome = TaskOutcome.Failed;
                    break;
            }

            reportSettings.AddReportArg(new ReportEventArgs(lsRestoreCompleted, " ", taskOutcome,
                                                            new[] { category }));
            // Raises the overall status only if the restore step did worse than the checks before
            // it.
            if (restoringActivityStatus > overallActivityStatus)
            {
                overallActivityStatus = restoringActivityStatus;
            }
        }

        /// <summary>
        /// Shows the task's source and target in the progress display.
        /// </summary>
        private void restorer_StartTask(RestoreTask task)
        {
            progress.From = task.RestoreFromDescription;
            progress.To = task.RestoreToDescription;

            // Zeroing here means each task again allows one suppressed 145 and one suppressed 183
            // error.
            suppressed145ErrorCount = 0;
            suppressed183ErrorCount = 0;
            suppressedRootPathErrorCount = 0;
        }

        /// <summary>
        /// Only the progress display is told. Counts change when FileRestored or Error arrives.
        /// </summary>
        private void restorer_FileRestoring(WelmeVio.Traverser.Path path, ulong size)
        {
            progress.OnItemRestoring(path);
        }

        /// <summary>
        /// Each error adds one line to logsb and increments ErrorCount.
        /// </summary>
        private void LogErrorMessage(WelmeVio.Traverser.Path path, string error)
        {
            ++ErrorCount;
            logsb.Append(string.Format(lsLogError2, path.LogicalPath, error));
            logsb.AppendLine();
        }

        /// <summary>
        /// Info lines don't change ErrorCount.
        /// </summary>
        private void LogInformation(WelmeVio.Traverser.Path path, string info)
        {
            logsb.Append(string.Format(lsLogInformation, path.LogicalPath, info));
            logsb.AppendLine();
        }

        /// <summary>
        /// Writes to the exceptions builder, which ReplicatorLog places before the per-file lines.
        /// </summary>
        private void LogException(string error, Exception e)
        {
            ++ErrorCount;
            exceptions.AppendLine(string.Format(lsLogException, error, e.Message));
        }

        /// <summary>
        /// Logs the exception, writes it to the alternate event log with its full text, adds an
        /// error report entry and then notifies subscribers.
        /// </summary>
        private void OnIrrecoverableError(Exception e, string additionalInfo)
        {
            LogException(additionalInfo, e);

            EventLog.AlternateLog("GRTProgressFormController", string.Format("{0} - {1}", additionalInfo, e.ToString()));

            reportSettings.AddReportArg(new ReportEventArgs(lsError,e.Message,new Result(ResultImagesType.Error),
                new[] { category, ReportCategoryType.ErrorsWarnings }));
            

            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call can't cause a null invocation.
            Action<Exception, string> eventHnd = IrrecoverableError;

            if (eventHnd != null)
                eventHnd(e, additionalInfo);
        }

        /// <summary>
        /// Passes the restorer's own sender and arguments through, so subscribers can fill in the
        /// arguments for the restorer. With no subscriber nothing happens.
        /// </summary>
        void restorer_ChangeBackupMediumEvent(object sender, ChangeMediumEventArgs args)
        {
            ZipRestorer.ChangeMediumHandler handler = ChangeOfMediumRequired;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
