/*
 * Runs one restore from the confirmation step around an IRestoreObject, whose settings and several
 * events it passes straight through, and fills one ReportSettings as the run goes. Restore tries a
 * restore point first, then attaches handlers to the restore object, stamps version and start
 * time, works out total size and item count, opens a RestoreFileList if asked, and starts the run.
 * During the run the handlers add report entries, count restored and failed files, and answer
 * failed checks and medium changes with dialogs parented to Owner. On completion the list is
 * finalised and copied, the report loaded, restoreCompleted raised and a reboot possibly offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PrineRexRestore.Confirmation.Controls;
using PrineRexRestore.Sources.Controls;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines.Daemons.Core;
using WelmeVio.BA.Images;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Sources.Controls;
using WelmeVio.BA.Licensing;
using WelmeVio.Activities;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.FileCatalogue;
using WelmeVio.SupportedApplications;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Restore;
using WelmeVio.Restore.Passwords;
using WelmeVio.Restore.RestoreDestination;
using static WelmeVio.Restore.ZipRestorer;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Popups;
using ProgressEventHandler = WelmeVio.Activities.ProgressEventHandler;
using ProgressEventArgs = WelmeVio.Activities.ProgressEventArgs;
using DateTime = WelmeVio.DateTimeEx;
using Path = WelmeVio.Traverser.Path;

namespace PrineRexRestore.Confirmation
{
    public class ConfirmationController
    {
        #region Language strings

        /// <summary>
        /// Texts used in progress messages, report entries and dialog buttons; all carry
        /// LocalizedSetting, and the static constructor passes this type to LocalizedSettings.Load.
        /// </summary>
        [LocalizedSetting]
        private static string lsPerformingSnapshotStart = @"Performing snapshot, please wait...";

        [LocalizedSetting]
        private static string lsPerformingSnapshotCompleteSuccess = @"Snapshot completed successfully";

        [LocalizedSetting]
        private static string lsPerformingSnapshotFailed = @"Snapshot failed";

        [LocalizedSetting]
        private static string lsRestoreAborted = @"Restore aborted";

        [LocalizedSetting]
        private static string lsRetry = @"Retry selected";

        [LocalizedSetting]
        private static string lsSnapshotContinue = @"Restore continuing without snapshot";

        [LocalizedSetting]
        private static string lsSnapshotCreation = @"Snapshot creation";

        [LocalizedSetting]
        private static string lsNoItemRestored = @"No item has been restored.";

        [LocalizedSetting]
        private static string lsRestore = @"Restore";

        [LocalizedSetting]
        private static string lsSkip = @"Skip";

        #endregion

        /// <summary>
        /// Runs once before the type is first used, so the load below happens before any instance
        /// writes a progress message or report entry.
        /// </summary>
        static ConfirmationController()
        {
            LocalizedSettings.Load(typeof (ConfirmationController));
        }

        /// <summary>
        /// Only restorer changes and mailbox matching are attached here; every other restore-object
        /// handler is attached in Restore.
        /// </summary>
        public ConfirmationController(IRestoreObject restoreObject)
        {
            this.restoreObject = restoreObject;
            restoreObject.RestorerChanged += restoreObject_RestorerChanged;

            restoreObject.MailboxMatcherEvent += restoreObject_mailboxMatcher;

            // Job and computer names are copied into the report once, from the object given here.
            // A later RestoreObject assignment changes neither them nor the two subscriptions
            // above.
            reportSettings.JobName = restoreObject.JobName;
            reportSettings.ComputerName = restoreObject.ComputerName;

            // Key passed to the daemon proxy at start and end of the run. It joins the job name,
            // the key PeekNextKey gives at construction and a random file name, so a job "Docs"
            // yields "Docs-<key>-<random>".
            RestoreKey = string.Format("{0}-{1}-{2}", restoreObject.JobName, ReportSettings.PeekNextKey(), PathHandler.GetRandomFileName("CC01"));

            // Stays Nothing unless Restore creates a list because CreateFileList is set; the
            // completion handler disposes the list and sets this back to Nothing.
            FileList = Maybe<RestoreFileList>.Nothing;
        }

        /// <summary>
        /// Parent window for this controller's password, source, snapshot, medium and reboot
        /// dialogs; set only through the write-only Owner property and null until then.
        /// </summary>
        private IWin32Window owner;
        private IRestoreObject restoreObject;
        /// <summary>
        /// Set by Restore from GetRestoreSize and zero before that; listeners read it through
        /// RestoreSizeTotal once RestoreSizeTotalChanged fires.
        /// </summary>
        private ulong restoreSizeTotal;

        private readonly ReportSettings reportSettings = new ReportSettings();

        private Maybe<RestoreFileList> FileList { get; set; }

        private string RestoreKey { get; set; }

        #region Public parameters

        /// <summary>
        /// These location and destination properties read and write straight through to the restore
        /// object; the controller keeps no copy of its own.
        /// </summary>
        public string AlternateBackupPath
        {
            get { return restoreObject.AlternateBackupPath; }
            set { restoreObject.AlternateBackupPath = value; }
        }

        public IBackupDestinationForFileCatalogues AlternateBackupLocation
        {
            get { return restoreObject.AlternateBackupLocation; }
            set { restoreObject.AlternateBackupLocation = value; }
        }

        public IBackupDestinationForFileCatalogues OriginalBackupLocation
        {
            get { return restoreObject.OriginalBackupLocation; }
        }

        public IRestoreDestination AlternateDestination
        {
            get { return restoreObject.AlternateDestination; }
            set { restoreObject.AlternateDestination = value; }
        }

        /// <summary>
        /// Both provider properties hand back the restore object itself, typed as the
        /// control-provider interface the caller needs.
        /// </summary>
        public IProvideRestoreDestinationControls GetRestoreDestinationControlProvider
        {
            get { return restoreObject; }
        }

        public IProvideRestoreOptionsControl GetRestoreOptionsControlProvider
        {
            get { return restoreObject; }
        }

        /// <summary>
        /// Replacing the object here does not move handlers already attached to the previous one.
        /// </summary>
        public IRestoreObject RestoreObject
        {
            get { return restoreObject; }
            set { restoreObject = value; }
        }

        public IWin32Window Owner
        {
            set { owner = value; }
        }

        public ReportSettings Report
        {
            get { return reportSettings; }
        }

        /// <summary>
        /// Read when Restore runs and again at completion; Restore clears it if the file list
        /// cannot be created, so completion then skips finalising.
        /// </summary>
        public bool CreateFileList { get; set; }

        /// <summary>
        /// Only the start signal depends on this flag; the completion handler sends
        /// SignalRestoreEnded whatever its value.
        /// </summary>
        public bool QueueBackupWhenRestoreIsRunning { get; set; }

        public void Abort()
        {
            restoreObject.Abort();
        }

        /// <summary>
        /// Shows the report modally with no owner window and disposes the form when it closes.
        /// </summary>
        public void ShowReport()
        {
            using (var reportForm = new ReportForm(reportSettings))
            {
                reportForm.ShowDialog();
            }
        }

        public List<RestoreTask> GetTasks()
        {
            return restoreObject.GetTasks();
        }

        /// <summary>
        /// Writes the given text to a new file in a restoreLogs folder under the catalogues path,
        /// creating the folder if needed. The name follows the pattern "restore yyyyMMdd
        /// hhmmss.log". Any exception, from folder creation to writing, is swallowed, so the caller
        /// gets no signal of failure.
        /// </summary>
        public void WriteLogToFile(string log)
        {
            try
            {
                string restoreLogsPath = System.IO.Path.Combine(BasicPreferences.GetInstance().CataloguesPath, "restoreLogs");
                if (!Directory.Exists(restoreLogsPath))
                {
                    Directory.CreateDirectory(restoreLogsPath);
                }

                restoreLogsPath = System.IO.Path.Combine(restoreLogsPath, @"restore " + DateTime.Now.ToString("yyyyMMdd hhmmss") + ".log");
                // File.Create replaces a file of the same name, so two calls within the same
                // second leave only the second log.
                var sw = new StreamWriter(File.Create(restoreLogsPath));
                sw.Write(log);
                sw.Close();
            }
            catch
            {
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Shows the password dialog for a failed check and maps its result onto the check's
        /// response: OK stores the typed password and asks for a retry, Ignore aborts, Cancel
        /// skips. Any other dialog result leaves Response as it came in.
        /// </summary>
        private void GetPassword(CheckFailedEventArgs sourceUnavailableArgs)
        {
            // Source is the default password type; only the Both and Destination problems switch
            // it to Destination.
            PasswordType passwordType = PasswordType.Source;

            switch (sourceUnavailableArgs.Problem)
            {
                case CheckType.Both:
                case CheckType.Destination:
                    passwordType = PasswordType.Destination;
                    break;
            }

            using (var passwordForm = new GetPasswordControl(sourceUnavailableArgs.Info.Password, passwordType))
            {
                DialogResult dialogResult = passwordForm.ShowDialog(owner);
                if (dialogResult == DialogResult.OK)
                {
                    sourceUnavailableArgs.Info.Password = passwordForm.Password;
                    sourceUnavailableArgs.Response = ResponseType.Retry;
                }
                if (dialogResult == DialogResult.Ignore)
                {
                    sourceUnavailableArgs.Response = ResponseType.Abort;
                }
                if (dialogResult == DialogResult.Cancel)
                {
                    sourceUnavailableArgs.Response = ResponseType.Skip;
                }
            }
        }

        private void GetSource(ISingleBackupRestoreObject rObj, CheckFailedEventArgs sourceUnavailableArgs)
        {
            GetSource(sourceUnavailableArgs);
        }

        /// <summary>
        /// Tries to resolve an unavailable source in three stages: a path lookup from the
        /// location's destination path, then a search of alternate catalogue locations for
        /// decorated destinations, and only then a dialog. A stage that succeeds sets Response and
        /// returns, so later stages never run.
        /// </summary>
        private void GetSource(CheckFailedEventArgs sourceUnavailableArgs)
        {
            PrineRexRestore.Sources.Controls.ISourceRetrieverForm getSourceForm;

            // The type test is on the location itself, but the path is read from its inner
            // destination. TryFindBackupPathFromPath may rewrite filePath through ref; on success
            // the location is rebuilt from the new path and the check is retried.
            if (sourceUnavailableArgs.Info.Location is IBackupDestinationWithDestinationPath)
            {
                string filePath = ((IBackupDestinationWithDestinationPath) sourceUnavailableArgs.Info.Location.InnerDestination).DestinationPath;
                if (MainFormController.Instance.TryFindBackupPathFromPath(ref filePath, sourceUnavailableArgs.Info.Catalogue))
                {
                    sourceUnavailableArgs.Info.Location = (IBackupDestinationForFileCatalogues) SourceHelper.GetDestinationFromPath(filePath, sourceUnavailableArgs.Info.Medium, sourceUnavailableArgs.Info.Location);
                    sourceUnavailableArgs.Response = ResponseType.Retry;
                    return;
                }
            }

            // Check alternatee paths
            if (sourceUnavailableArgs.Info.Location is DecoratedDestination)
            {
                // A decorated location without a destination path falls straight through to the
                // dialog stage.
                var destWithDestinationPath = sourceUnavailableArgs.Info.Location as IBackupDestinationWithDestinationPath;
                if (destWithDestinationPath != null)
                {
                    string filePath = destWithDestinationPath.DestinationPath;
                    // Alternate catalogue locations are cleared before the search and again before
                    // returning from a successful one, so entries exist only between these two
                    // calls.
                    MainFormController.Instance.ClearAlternateCatalogueLocations();
                    if (MainFormController.Instance.TryFindBackupPathFromPath(ref filePath, sourceUnavailableArgs.Info.Catalogue))
                    {
                        sourceUnavailableArgs.Info.Location = (IBackupDestinationForFileCatalogues)SourceHelper.GetDestinationFromPath(filePath, sourceUnavailableArgs.Info.Medium, sourceUnavailableArgs.Info.Location);
                        sourceUnavailableArgs.Response = ResponseType.Retry;

                        // After Retry is set, the alternate location recorded for this catalogue
                        // is compared with the rebuilt location. When both the outer and the inner
                        // destination paths are equal, the response is turned into Abort instead.
                        CatalogueKey catalogueKey = sourceUnavailableArgs.Info.Catalogue.catalogueMetadata.GetCatalogueKey();
                        var restoreDestination = MainFormController.Instance.GetAlternateLocationForCatalogueKey(catalogueKey) as IBackupDestinationWithDestinationPath;
                        var foundDestination = sourceUnavailableArgs.Info.Location as IBackupDestinationWithDestinationPath;

                        if (restoreDestination != null && foundDestination != null)
                        {
                            if (restoreDestination.DestinationPath == foundDestination.DestinationPath)
                            {
                                var restoreInnerDestination = ((IBackupDestinationForFileCatalogues) restoreDestination).InnerDestination as IBackupDestinationWithDestinationPath;
                                var foundInnerDestination = ((IBackupDestinationForFileCatalogues) foundDestination).InnerDestination as IBackupDestinationWithDestinationPath;

                                if (restoreInnerDestination != null && foundInnerDestination != null)
                                {
                                    if (restoreInnerDestination.DestinationPath == foundInnerDestination.DestinationPath)
                                    {
                                        sourceUnavailableArgs.Response = ResponseType.Abort;
                                    }
                                }
                            }
                        }
                        MainFormController.Instance.ClearAlternateCatalogueLocations();
                        return;
                    }
                }
            }

            // Starts with no form chosen; only the medium-check branch below can pick a
            // specialised one.
            getSourceForm = null;

            // USB drives without a serial table whose inner destination is a HardDrivePool get the
            // insert-disk form, and RSync media get the server form. An exception while choosing
            // leaves no form chosen, so the generic form is used.
            if (sourceUnavailableArgs.Problem == CheckType.MediumCheck)
            {
                try
                {
                    switch (sourceUnavailableArgs.Info.Medium)
                    {
                        case FileCatalogue.MediumType.USB_HDD:
                            if (!sourceUnavailableArgs.Info.Catalogue.HasCatalogueSerialTable && sourceUnavailableArgs.Info.Location.InnerDestination is HardDrivePool)
                            {
                                getSourceForm = new PleaseInsertHardDiskForm();
                            }
                            break;
                        case FileCatalogue.MediumType.RSync:
                        {
                            getSourceForm = new PleaseInsertRsyncServerForm();
                            break;
                        }
                    }
                }
                catch
                {
                    getSourceForm = null;
                }
            }

            // Catalogues with a serial table never prompt the user here. They continue, the
            // failed check ignored.
            if (!sourceUnavailableArgs.Info.Catalogue.HasCatalogueSerialTable)
            {
                // Any problem without a specialised form, including a failed choice above, falls
                // back to the generic path form.
                if (getSourceForm == null)
                {
                    getSourceForm = new PleaseInsertAnyPathForm();
                }
                getSourceForm.SetSourceInfo(sourceUnavailableArgs.Info);
                getSourceForm.ShowDialog(owner);
                // On Retry the form builds new source info from the old location. The form's
                // response is copied whatever it is, so Skip, Abort and the rest pass back
                // unchanged. The form is disposed explicitly, not through using.
                if (getSourceForm.ResultResponse == ResponseType.Retry)
                {
                    sourceUnavailableArgs.Info = getSourceForm.GetSourceInfo(sourceUnavailableArgs.Info.Location);
                }
                sourceUnavailableArgs.Response = getSourceForm.ResultResponse;
                getSourceForm.Dispose();
            }
            else
            {
                sourceUnavailableArgs.Response = ResponseType.IgnoreError;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Zero until Restore has run GetRestoreSize.
        /// </summary>
        public ulong RestoreSizeTotal
        {
            get { return restoreSizeTotal; }
        }

        /// <summary>
        /// These six events are raised by this controller; the four that follow add and remove
        /// handlers directly on the restore object.
        /// </summary>
        public event EventHandler RestoreSizeTotalChanged;
        public event EventHandler<RestorerChangedEventArgs> RestorerChanged;
        public event ProgressEventHandler progressUpdated;
        public event FailureEventHandler restorePointFailed;
        public event EventHandler restoreCompleted;
        public event EventHandler<MailboxMatcherEventArgs> MailboxMatcherEvent;

        /// <summary>
        /// Handlers are attached to whichever restore object is current at that moment; a removal
        /// after RestoreObject has changed targets the new object.
        /// </summary>
        public event Action<Path, ulong> fileRestored
        {
            add { restoreObject.fileRestored += value; }
            remove { restoreObject.fileRestored -= value; }
        }

        public event Action<Path, ulong> fileRestoring
        {
            add { restoreObject.fileRestoring += value; }
            remove { restoreObject.fileRestoring -= value; }
        }

        public event Action<RestoreTask> startTask
        {
            add { restoreObject.startTask += value; }
            remove { restoreObject.startTask -= value; }
        }

        public event Action<RestoreTask, TaskOutcome> endTask
        {
            add { restoreObject.endTask += value; }
            remove { restoreObject.endTask -= value; }
        }

        /// <summary>
        /// Item count from GetRestoreSize, set in Restore just before RestoreSizeTotalChanged
        /// fires.
        /// </summary>
        public int RestoreItems { get; protected set; }

        /// <summary>
        /// TryMakeRestorePoint runs first and synchronously, showing its dialog if the snapshot
        /// fails. Its result reaches only the report; the steps below run in every case.
        /// </summary>
        public void Restore()
        {
            TryMakeRestorePoint();

            // Handlers are attached before RestoreAsync so that events raised early in the run are
            // not missed.
            restoreObject.endTask += restoreObject_endTask;
            restoreObject.fileRestored += restorer_FileRestored;
            restoreObject.runWorkerCompleted += restoreObject_runWorkerCompleted;
            restoreObject.checkFailed += restoreObject_sourceUnavailable;
            restoreObject.reportItem += restoreObject_reportItem;
            restoreObject.progressUpdate += restoreObject_progressUpdate;
            restoreObject.fileRestoreFailed += restoreObject_fileRestoreFailed;

            reportSettings.Version = BasicPreferences.GetInstance().VersionNumber;

            // CheckEdition runs before Edition is read; a non-empty edition is appended with a
            // space, giving "<version> <edition>".
            BALicenseManager.GetInstance().CheckEdition();
            if (!string.IsNullOrEmpty(Software.Instance.Edition))
                reportSettings.Version += @" " + Software.Instance.Edition;

            reportSettings.StartDateTime = DateTime.Now;

            restoreObject.ChangeOfMediumRequired += result_MediumChangeRequired;

            int restoreItems;
            // One call yields both totals: the byte count as return value, the item count through
            // out.
            restoreSizeTotal = restoreObject.GetRestoreSize(out restoreItems);
            RestoreItems = restoreItems;

            // A failure creating the list is logged and CreateFileList cleared, so the restore
            // continues without a list and completion skips finalising.
            if (CreateFileList)
            {
                try
                {
                    FileList = new RestoreFileList();
                }
                catch (Exception e)
                {
                    EventLog.AlternateLog("ConfirmationController", "Error setting up restore file list - " + e.StackTrace);
                    CreateFileList = false;
                }
            }

            // Raised after both totals are stored, so listeners see consistent size and item
            // values.
            OnRestoreSizeTotalChanged();

            if (QueueBackupWhenRestoreIsRunning)
            {
                BADaemonProxy.GetInstance().SignalRestoreStarted(RestoreKey);
            }

            // Completion arrives through runWorkerCompleted, whose handler does the end-of-run
            // work.
            restoreObject.RestoreAsync();
        }

        /// <summary>
        /// Each failed file raises the report's failure count; the foreach over FileList is how the
        /// held list, if any, records the path and error.
        /// </summary>
        private void restoreObject_fileRestoreFailed(Path arg1, RestoreError arg2)
        {
            reportSettings.AddFailedFile();

            foreach (var fileList in FileList)
            {
                fileList.AddUnsuccessfulFile(arg1, arg2);
            }
        }

        private void OnRestoreSizeTotalChanged()
        {
            if (RestoreSizeTotalChanged != null)
                RestoreSizeTotalChanged(this, new EventArgs());
        }

        /// <summary>
        /// Returns false on XP or XP Home without any report entry. Otherwise it calls
        /// VssFactory.CreateRestorePoint for the restore object's drive letters, except on Windows
        /// 2016, where the call is skipped but the step still counts as Finished. An exception
        /// opens a dialog offering Abort, Retry or Skip.
        /// </summary>
        private bool TryMakeRestorePoint()
        {
            var success = false;

            if (WindowsInfo.Instance.IsXP || WindowsInfo.Instance.IsXPHome)
            {
                return false;
            }

            // Stays None if the dialog returns anything but Abort, Retry or Skip, and a None
            // result adds no report entry.
            var result = new Result(ResultImagesType.None, Priority.CauseMinor);

            var responseType = ResponseType.None;

            var driveLetters = restoreObject.DriveLetters;

            try
            {
                if (WindowsInfo.Instance.WindowsVersion != WindowsVersion.Windows2016)
                {
                    OnProgressEventUpdated(lsPerformingSnapshotStart);

                    VssFactory.CreateRestorePoint(driveLetters);

                    OnProgressEventUpdated(lsPerformingSnapshotCompleteSuccess);
                }

                result = new Result(ResultImagesType.Finished);
                success = true;
            }
            catch
            {
                OnProgressEventUpdated(lsPerformingSnapshotFailed);

                using (var continueForm = new SnapshotFailedForm())
                {
                    continueForm.ShowDialog(owner);
                    responseType = continueForm.Response;
                }

                switch (responseType)
                {
                    case ResponseType.Abort:
                        Abort();
                        OnProgressEventUpdated(lsRestoreAborted);
                        success = false;
                        result = new Result(ResultImagesType.SnapshotFailed, Priority.High);
                        break;
                    case ResponseType.Retry:
                        OnProgressEventUpdated(lsRetry);
                        // The retry recurses: the inner call shows its own dialog on failure and
                        // adds its own entries, while this call's result stays None, so nothing is
                        // reported twice.
                        success = TryMakeRestorePoint();
                        break;
                    case ResponseType.Skip:
                        OnProgressEventUpdated(lsSnapshotContinue);
                        success = false;
                        result = new Result(ResultImagesType.SnapshotSkipped, Priority.CauseMinor);
                        break;
                }
            }

            // Finished adds one Process entry. SnapshotFailed or SnapshotSkipped add that entry
            // plus an ErrorsWarnings entry whose result combines Warning with it.
            if (result.ResultType != ResultImagesType.None)
            {
                reportSettings.AddReportArg(new ReportEventArgs(lsSnapshotCreation, result.ToString(), result, new[] {ReportCategoryType.Process}));
                if (result.ResultType != ResultImagesType.Finished)
                {
                    reportSettings.AddReportArg(new ReportEventArgs(lsSnapshotCreation, result.ToString(), new Result(ResultImagesType.Warning) + result, new[] {ReportCategoryType.ErrorsWarnings}));
                }
            }

            return success;
        }

        /// <summary>
        /// Copies the finalised file list into the restore reports folder, named from the next
        /// report key; if PeekNextKey gives 42 the copy is "42_FileList.txt", overwriting any
        /// earlier one. A failed copy is logged and the original path returned, so the report still
        /// names a file.
        /// </summary>
        private string CopyFileList(string path)
        {
            string restorePath = BasicPreferences.GetInstance().RestoreReportsPath;
            // Folder creation sits outside the try, so its exceptions reach the caller, whose own
            // catch logs them.
            if (!Directory.Exists(restorePath))
            {
                Directory.CreateDirectory(restorePath);
            }
            string fileName = string.Format("{0}_FileList.txt", ReportSettings.PeekNextKey());
            string newPath = System.IO.Path.Combine(restorePath, fileName);

            try
            {
                File.Copy(path, newPath, true);
            }
            catch (Exception e)
            {
                string message = string.Format("Error copying {0} to {1} - {2}", path, newPath, e.Message);
                EventLog.AlternateLog("ConfirmationController", message);
                return path;
            }

            return newPath;
        }

        /// <summary>
        /// Starts the system shutdown command with -r to restart, -f to force running applications
        /// closed and -t 0 for no delay; it does not wait for the process.
        /// </summary>
        public void RebootMachine()
        {
            System.Diagnostics.Process.Start("shutdown", "-r -f -t 0 -d u:4:1");
        }

        /// <summary>
        /// The first argument to ProgressEventArgs is always 0 here; only the text changes.
        /// </summary>
        public void OnProgressEventUpdated(string progressString)
        {
            if (progressUpdated != null)
                progressUpdated(this, new ProgressEventArgs(0, progressString));
        }

        /// <summary>
        /// Returns whatever a subscriber wrote into the args; with no subscriber, the ResponseType
        /// default.
        /// </summary>
        public ResponseType OnRestorePointFailed()
        {
            var fea = new FailureEventArgs();
            if (restorePointFailed != null)
                restorePointFailed(fea);

            return fea.Response;
        }

        public void OnRestoreCompleted()
        {
            if (restoreCompleted != null)
                restoreCompleted(this, new EventArgs());
        }

        private void OnRestorerChanged(Restorer restorer)
        {
            if (RestorerChanged != null)
            {
                RestorerChanged.Invoke(this, new RestorerChangedEventArgs(restorer));
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Re-raises with the restore object's sender, not this controller, as sender.
        /// </summary>
        private void restoreObject_mailboxMatcher(object sender, MailboxMatcherEventArgs args)
        {
            if (MailboxMatcherEvent != null)
                MailboxMatcherEvent(sender, args);
        }

        /// <summary>
        /// OK lets the medium change proceed, Cancel sets Ignore, and any other result leaves
        /// Ignore false.
        /// </summary>
        private void result_MediumChangeRequired(object sender, ChangeMediumEventArgs e)
        {
            var confirmChange = new WarningPopup("Medium check", e.PromptToChange) {OKButtonText = lsRestore, CancelButtonText = lsSkip};
            DialogResult dr = confirmChange.ShowDialog(owner);
            e.Ignore = (dr == DialogResult.Cancel);
        }

        /// <summary>
        /// Source and medium problems go to the source lookup, destination and both to the password
        /// dialog; any other problem leaves Response as it came. An Abort from either path aborts
        /// the whole restore here, once Response is set.
        /// </summary>
        private void restoreObject_sourceUnavailable(object sender, CheckFailedEventArgs args)
        {
            switch (args.Problem)
            {
                case CheckType.Source:
                case CheckType.MediumCheck:
                    var rObj = sender as ISingleBackupRestoreObject;
                    GetSource(rObj, args);
                    break;
                case CheckType.Destination:
                case CheckType.Both:
                    GetPassword(args);
                    break;
            }

            if (args.Response == ResponseType.Abort)
            {
                Abort();
            }
        }

        private void restoreObject_endTask(RestoreTask x1, TaskOutcome x2)
        {
        }

        private void restoreObject_progressUpdate(object sender, ProgressEventArgs args)
        {
            OnProgressEventUpdated(args.ProgressString);
        }

        private void restoreObject_reportItem(object sender, ReportEventArgs e)
        {
            reportSettings.AddReportArg(e);
        }

        /// <summary>
        /// Adds the path and size to the report's restored totals, then marks the file as
        /// successful in the held list, if any.
        /// </summary>
        private void restorer_FileRestored(Path obj, ulong size)
        {
            reportSettings.AddRestoredFile(obj, size);

            foreach (var fileList in FileList)
            {
                fileList.AddSuccessfulFile(obj);
            }
        }

        private void restorer_FileRestoring(Path obj, ulong size)
        {
        }

        /// <summary>
        /// Runs the end-of-run sequence in order: detach the failure handler, signal the daemon,
        /// finalise and copy the file list, stamp the end time, add the no-items entry, load the
        /// report, raise restoreCompleted, offer a reboot. Every report entry is added before Load
        /// and before listeners are notified.
        /// </summary>
        private void restoreObject_runWorkerCompleted(object sender, EventArgs e)
        {
            restoreObject.fileRestoreFailed -= restoreObject_fileRestoreFailed;

            BADaemonProxy.GetInstance().SignalRestoreEnded(RestoreKey);

            try
            {
                if (CreateFileList)
                {
                    foreach (var fileList in FileList)
                    {
                        // Finalise returns the list's path; the copy's path, or the original on
                        // copy failure, becomes the report's file list.
                        Path fileListPath = fileList.Finalise();
                        reportSettings.FileList = CopyFileList(fileListPath.LogicalPath);
                    }
                }
            }
            catch (Exception exc)
            {
                EventLog.AlternateLog("ConfirmationController", "Error generating file list : " + exc.StackTrace);
            }
            finally
            {
                // The list is disposed and reset even when finalising or copying failed, so later
                // file events find no list.
                foreach (var fileList in FileList)
                {
                    fileList.Dispose();
                }
                FileList = Maybe<RestoreFileList>.Nothing;
            }

            reportSettings.EndDateTime = DateTime.Now;

            // This relies on the ResultImagesType ordering: results no worse than Finished count
            // as success. A successful run that restored no files still gets a Skipped entry in
            // ErrorsWarnings.
            if (reportSettings.Result.ResultType <= ResultImagesType.Finished && reportSettings.FilesRestoredCount == 0)
            {
                var noItems = new Result(ResultImagesType.Skipped);

                reportSettings.AddReportArg(new ReportEventArgs(lsNoItemRestored, "", noItems, new[] {ReportCategoryType.ErrorsWarnings}));
            }

            // Called only after the last entry and the end time are set.
            reportSettings.Load();

            OnRestoreCompleted();

            // Checked after restoreCompleted has gone out, so listeners have already seen the
            // final report.
            if (restoreObject.RebootRequired)
            {
                using (var rebootForm = new RebootForm())
                {
                    DialogResult dr = rebootForm.ShowDialog(owner);
                    if (dr == DialogResult.OK)
                    {
                        RebootMachine();
                    }
                }
            }
        }

        /// <summary>
        /// Each restorer switch overwrites the backup time, execution key and destination type, so
        /// the report keeps the last restorer's values.
        /// </summary>
        private void restoreObject_RestorerChanged(object sender, RestorerChangedEventArgs e)
        {
            // The backup restored from, as the restore progress controller's report has it.
            reportSettings.BackupDateTime = e.Restorer.Catalogue.JobRunTime;
            reportSettings.ExecutionKey = e.Restorer.Catalogue.ExecutionKey;
            reportSettings.BackupDestination = ((BackupDestination)e.Restorer.Catalogue.BackupDestination).DestinationType;
            OnRestorerChanged(e.Restorer);
        }

        #endregion
    }

    #region Event args

    /// <summary>
    /// Carries a subscriber's answer back to OnRestorePointFailed; Response holds the ResponseType
    /// default until a handler sets it.
    /// </summary>
    public class FailureEventArgs : EventArgs
    {
        private ResponseType response;

        public FailureEventArgs()
        {
        }

        public ResponseType Response
        {
            get { return response; }
            set { response = value; }
        }
    }

    #endregion
}
