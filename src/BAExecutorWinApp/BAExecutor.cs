/*
 * Runs one background task, picked by the Program.ExecutionAction in its arguments, from inside a
 * borderless, minimized, zero-sized form that is never shown in the taskbar. The Load handler
 * chooses the branch. Remote setup, web logging, culture setting, destination checking and
 * encryption configuration run synchronously there and close the form straight after. Running a
 * job or a recovery starts work on a thread-pool task and leaves the form open until a completion
 * event or an error path calls Close. The argument classes carry the inputs: the base holds the
 * action, one subclass holds the key, net-only count and password, and the other holds the
 * recovery id and selections file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using WelmeVio;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Threading;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.WebServices;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;

using System.Diagnostics;
using System.Runtime.CompilerServices;

using System.Management.Automation;
using System.Management.Automation.Runspaces;
using WelmeVio.Diagnostics;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Software;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.Lazarus.LazarusEngine;
using WelmeVio.BA.Helpers;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using System.Threading.Tasks;
using WelmeVio.BA.Executor;
using EventLog = WelmeVio.Logging.EventLog;
using Executor = WelmeVio.BA.Executor.Executor;
using BackupJob = WelmeVio.BA.BackupJobs.BackupJob;
using BackupDestination = WelmeVio.BA.BackupDestinations.BackupDestination;

namespace BAExecutorWinApp
{
    /// <summary>
    /// Base argument type; its Action alone decides which branch BAExecutor_Load takes.
    /// </summary>
    public class ExecutorArgs
    {
        public Program.ExecutionAction Action { get; set; }
    }

    public class CommonExecutorArgs : ExecutorArgs
    {
        /// <summary>
        /// Meaning depends on the action: execution key for RunJob, analyser settings key for
        /// DestinationCheck, and job key for ConfigureEncryption.
        /// </summary>
        public string ExecutionOrDestinationCheckKey { get; set; } = null;
        /// <summary>
        /// When this is below 1 and the job's engine requires a net-only identity, RunJob hands the
        /// execution to BAExecutorHelper instead of running it here.
        /// </summary>
        public int NumNetOnlyIDs { get; set; } = 0;
        public string EncryptionPassword { get; set; } = null;
    }

    public class RecoveryExecutorArgs : ExecutorArgs
    {
        /// <summary>
        /// Passed with the selections file path to RecoveryHelper, and again to StartRecovery.
        /// </summary>
        public string RecoveryId { get; set; } = null;
        public string RecoverySelectionsJsonPath { get; set; } = null;
    }

    public class BAExecutor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Format string with a single placeholder, filled with the backup folder path when
        /// ConfigureEncryption cannot adjust that folder's write permission.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        static private string lsErrorAjustingFolderWritePermissions1 = "Failed to adjust folder write permission for {0}";
        static BAExecutor()
        {
            StaticSettings.Load(typeof(BAExecutor));
        }

        /// <summary>
        /// Only ever disposed here; InitializeComponent adds nothing to it.
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Assigned only on the RunJob path, just before Execute is queued, so Execute can rely on
        /// it being set.
        /// </summary>
        private Executor executor;

        /// <summary>
        /// Each `as` cast yields null unless the argument is of that subclass, so at most one of
        /// the two typed properties is set. The key and password accessors tolerate this, but
        /// RunRecovery dereferences RecoveryExecutorArgs directly and needs a RecoveryExecutorArgs
        /// instance.
        /// </summary>
        public BAExecutor(ExecutorArgs executorArgs)
        {
            this.ExecutorArgs = executorArgs;
            this.CommonExecutorArgs = executorArgs as CommonExecutorArgs;
            this.RecoveryExecutorArgs = executorArgs as RecoveryExecutorArgs;

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All work starts from the Load subscription wired here; the size, border and taskbar
        /// settings keep the window out of sight.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(0, 0);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BAExecutor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.BAExecutor_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every exception is caught and written to the alternate log under "WLQ2", so a failed
        /// query leaves the exit code unchanged.
        /// </summary>
        private void RunWebLogging()
        {
            try
            {
                EventLog.AlternateLog("WLQ2", "Web Logging through executor...");

                WebLoggingQuery query = new WebLoggingQuery();
                WebLoggingQuery.QueryResponse response = query.DoQuery();
                if (response.ContentType == WebLoggingQuery.QueryResponse.ContentTypeEnum.Success)
                {
                    EventLog.AlternateLog("WLQ2", "Logged web info: returned id=" + response.ReturnedID);
                }
                else
                {
                    EventLog.AlternateLog("WLQ2", "Unexpected response for web info logging: " + response.Text);
                }
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("WLQ2", "Exception: " + ex.GetAllMessages());
            }
        }

        private void BAExecutor_Load(object sender, EventArgs e)
        {
            // The first four branches end in Close inside Load. RunJob and RunRecovery return with
            // the form open, or close early on their error paths.
            if (Program.ExecutionAction.RemoteSetup == this.Action)
            {
                EnablePowerShellRemoting();
                this.Close();
            }
            else if (Program.ExecutionAction.WebLogging == this.Action)
            {
                RunWebLogging();
                this.Close();
            }
            else if (Program.ExecutionAction.CultureSetting == this.Action)
            {
                try
                {
                    Program.StoreCulturalSettingsInfoFile();
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Error, "BAExecutorWinApp", "Error - Failed to serialize user culture info.", ex.Message);
                    // The culture branch is the only synchronous branch that sets a non-zero exit
                    // code on failure; the other caught failures are just logged.
                    Environment.ExitCode = 1;
                }
                this.Close();
            }
            else if (Program.ExecutionAction.DestinationCheck == this.Action)
            {
                // Polls once per second. Each pass rebuilds the analyser from stored settings, so
                // it picks up test-process info written since the last pass. The loop ends on a
                // finished analysis (break), on an exception, or once checkAttempt exceeds
                // TimeoutValueInSeconds. For example, if that value is 60, the timeout is reported
                // on the pass where checkAttempt is 61.
                bool loopOnError = true;

                int checkAttempt = 0;
                while (loopOnError)
                {
                    try
                    {
                        DestinationAnalyser da = DestinationAnalyser.CreateFromSettings(this.ExecutionOrDestinationCheckKey);
                        if (da.HasInfoAboutStartedTestProcess)
                        {
                            da.PerformAnalysis();
                            break;
                        }
                        else if (checkAttempt > DestinationAnalyser.TimeoutValueInSeconds)
                        {
                            loopOnError = false;
                            da.ReportTimeout();
                        }
                    }
                    catch (Exception ex)
                    {
                        loopOnError = false;
                        EventLog.LogError(ErrorLevel.Error, "BAExecutorWinApp", "DestinationAnalyzer", ex.Message);
                    }

                    // This still runs after a timeout or an exception clears loopOnError, so those
                    // exits wait one more second; only the break skips it.
                    checkAttempt++;
                    System.Threading.Thread.Sleep(1000);
                }

                this.Close();
            }
            else if (Program.ExecutionAction.ConfigureEncryption == this.Action)
            {
                try
                {
                    ConfigureEncryption(this.ExecutionOrDestinationCheckKey, this.EncryptionPassword);
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Error, "BAExecutor", Program.ExecutionAction.ConfigureEncryption.ToString(), ex.Message);
                }

                this.Close();
            }
            else if (Program.ExecutionAction.RunJob == this.Action)
            {
                // Debug logging that records both temp locations, letting the system temp and the
                // BA working temp be told apart in the log.
                EventLog.LogEvent(EventLevel.Debug, "BAExecutor_env",
                    $"System Temp='{System.IO.Path.GetTempPath()}', " +
                    $"BA Working Temp='{BasicPreferences.GetInstance().TemporaryWorkDirectory}'");

                EventLog.LogDebug("BAExecutor_env",
                    $"System Temp file example='{PathHandler.GetTempFileName("")}', " +
                    $"BA Working Temp file example='{BasicPreferences.GetInstance().GetTempFileName("")}'");

                // Reloads the execution's settings until its status reads Pending. Because of
                // short-circuiting, waits advances only on passes where the status is not yet
                // Pending, so there are at most 30 one-second reloads.
                int waits = 0;
                BackupJobExecution myExecution = new BackupJobExecution(this.ExecutionOrDestinationCheckKey);
                while (myExecution.CurrentStatus != BackupExecutionStatus.Pending
                    && waits++ < 30)
                {
                    System.Threading.Thread.Sleep(1000);
                    myExecution.LoadSettings();
                }

                // A status still New after waiting is treated as a load failure and ends the run.
                // Any other non-Pending status only logs a warning, and the run goes on.
                if (myExecution.CurrentStatus == BackupExecutionStatus.New)
                {
                    EventLog.LogError(ErrorLevel.Warning, "BAExecutorWinApp", "BAE002",
                            "Error - the backup execution failed to load. Execution key: " +
                            this.ExecutionOrDestinationCheckKey);

                    this.Close();
                    return;
                }
                else if (myExecution.CurrentStatus != BackupExecutionStatus.Pending)
                {
                    EventLog.LogError(ErrorLevel.Warning, "BAExecutorWinApp", "BAE001",
                        "Warning - the backup execution status is not 'pending' as expected. The status is " +
                        myExecution.CurrentStatus.ToString() + " for execution " +
                        this.ExecutionOrDestinationCheckKey);
                }

                // The status is saved as New, with this process's id, before the helper starts.
                // Pending is saved again only after Start returns the new executor's id, so
                // anything reading the execution in between sees New.
                if (myExecution.BackupEngine.IsNetOnlyIDRequired && this.NumNetOnlyIDs < 1)
                {
                    //Relaunch AS the Executor task.
                    myExecution.ServiceLaunchedProcessId = Process.GetCurrentProcess().Id;
                    myExecution.CurrentStatus = BackupExecutionStatus.New;
                    myExecution.SaveSettings();

                    BAExecutorHelper bah = new BAExecutorHelper(this.ExecutionOrDestinationCheckKey,
                        this.NumNetOnlyIDs,
                        new NetworkCredential(myExecution.BackupEngine.NetOnlyIDUserName,
                            myExecution.BackupEngine.NetOnlyIDPassword,
                            myExecution.BackupEngine.NetOnlyIDDomain));

                    myExecution.ExecutorProcessId = bah.Start();
                    myExecution.CurrentStatus = BackupExecutionStatus.Pending;
                    myExecution.SaveSettings();
                    this.Close();
                    return;
                }

                // Instantiate a new Executor
                this.executor = new Executor(myExecution, this);
                // The executor's completion event is the normal way the form closes on the RunJob
                // path.
                this.executor.ExecutionComplete +=
                    this.executor_ExecutionComplete;

                // Run it in a separate thread
                Task.Run(() => this.Execute(myExecution));

                // BASE HANDLES THE REST
            }
            else if (Program.ExecutionAction.RunRecovery == this.Action)
            {
                this.RunRecovery();
            }

            // Reached only by branches that did not return early, including the still-running
            // RunJob and RunRecovery cases.
            this.Visible = false;
        }

        private void Execute(BackupJobExecution execution)
        {
            BackupJob job = null;
            try
            {
                // Reading BackupJob may throw. In that case job stays null and is passed as-is to
                // the mutex id helper below.
                job = execution?.BackupJob;
            }
            catch
            {
                // It's OK if job stays null - we just won't be able to redirect logging when have init issues
            }

            SystemMutexWrapper recoveryOrPasswordMutex = null;
            try
            {
                // The mutex is taken unless the engine explicitly reports false. A null engine
                // gives null, and null != false is true, so a missing engine still takes the
                // mutex.
                recoveryOrPasswordMutex = (
                    execution.BackupEngine?.PreventConcurrentRecoveryOrPasswordChange != false)
                    ? new SystemMutexWrapper(
                        JobSystemMutexConfig.GetBackupRecoveryPasswordChangeMutexId(job))
                    : null;

                this.executor.Initialize();

                // The mutex is released through the callback Run is given, not here, so it stays
                // held while the executor works; if Initialize throws first, the catch below
                // releases it.
                this.executor.Run(() => recoveryOrPasswordMutex?.Dispose());
            }
            catch (SystemMutexWrapperException e)
            {
                // BASE has its own event logging
                EventLog.LogUnhandledException(this, nameof(BAExecutor_Load), e);

                // On a mutex failure the mutex is never disposed here, and exit code and closing
                // are left to the executor.
                this.executor.HandleSystemMutexError();
            }
            catch (Exception e)
            {
                // Releases the mutex, sets exit code 1 and queues Close on the UI thread, since
                // this catch runs on the pool thread.
                recoveryOrPasswordMutex?.Dispose();
                EventLog.LogUnhandledException(this, nameof(Execute), e);
                Environment.ExitCode = 1;
                this.BeginInvoke(new MethodInvoker(this.Close));
            }
        }

        //----
        private void ConfigureEncryption(string jobKey, string newEncryptionPassword)
        {
            // The progress writer is keyed by the job key and reports before any validation. Every
            // exception in this method is caught and ends in CompletedWithError, so each run
            // reports either Completed or an error.
            ExecutorMonitorWriter writer = new ExecutorMonitorWriter(jobKey);
            writer.Report(1);

            try
            {
                if (StringHelper.IsNullOrWhiteSpace(jobKey))
                {
                    throw new ArgumentNullException(nameof(jobKey));
                }

                if (StringHelper.IsNullOrWhiteSpace(newEncryptionPassword))
                {
                    throw new ArgumentNullException(nameof(newEncryptionPassword));
                }

                BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(jobKey);
                if (job == null)
                {
                    throw new ApplicationException(
                        $"Failed to acquire a job by the key {jobKey}.");
                }

                // All three interfaces must be implemented by the same Destination object; the
                // encryption and password checks come before the path check.
                IBackupDestinationWithDestinationPath destDir = job.Destination as IBackupDestinationWithDestinationPath;
                ISupportsEncryption encrDestDir = job.Destination as ISupportsEncryption;
                ICanChangeBackupEncryptionPassword changeablePasswordDest = job.Destination as ICanChangeBackupEncryptionPassword;
                if (encrDestDir == null || changeablePasswordDest == null)
                {
                    throw new ApplicationException(
                        $"Job {jobKey} doesn't support encryption configuration.");
                }

                if (destDir == null)
                {
                    throw new ApplicationException(
                        $"Job {jobKey} has a wrong type of Destination.");
                }

                // The engine's machine-name/job-key pair is used only if its key matches;
                // otherwise a fresh pair is built with the default machine name.
                WelmeVio.IMachineNameJobKey mnjk = job.BackupEngine;
                if (mnjk == null || mnjk.JobKey != jobKey)
                {
                    mnjk = new WelmeVio.MachineNameJobKeyImpl(
                        MachineNameHelper.GetDefaultMachineName(), jobKey);
                }

                var backupTargetDir = LazarusEngineHelper.GetBackupBaseDirectory(BackupDestination.GetDestinationWithBackupSubFolder(destDir), mnjk);

                // It is called with false before any change, and the finally block calls it with
                // true. So once this succeeds, the second call runs whatever happens afterwards.
                if (!LazarusEngineHelper.AdjustFolderWritePermission(backupTargetDir.LogicalPath, false))
                {
                    throw new ApplicationException(
                        StringHelper.FormatWith(lsErrorAjustingFolderWritePermissions1, backupTargetDir.LogicalPath));
                }
                try
                {
                    // The job still holds the old password here; the new one is stored in the job
                    // only after every later step succeeds.
                    changeablePasswordDest.ChangeEncryptionPassword(
                        writer, backupTargetDir.LogicalPath,
                        encrDestDir.EncryptionPassword, newEncryptionPassword);

                    // Update the key file as well.
                    // Create a backup of the destination copy of the local file
                    var jobKeyFile = EncryptionAesJobEncryptionKeyHelper.GetLocalKeyFile(jobKey);
                    // Key files are handled only when a local key file exists. Both it and the
                    // copy at the backup location get .bak copies first, and failOnError true
                    // aborts before any re-encryption if a copy fails.
                    if (FileRoutines.Exists(jobKeyFile.LogicalPath))
                    {
                        string destinationPath = backupTargetDir.Parent.LogicalPath;

                        string backupCopyOfLocalKeyFile = BackupFileIfExists(jobKeyFile.LogicalPath, true);

                        Path pathToDestinationKeyFile = EncryptionAesJobEncryptionKeyHelper.GetKeyFileAtBackupLocation(jobKey, destinationPath);
                        string backupCopyOfDestinationCopyKeyFile = BackupFileIfExists(pathToDestinationKeyFile.LogicalPath, true);

                        // This also creates a new password-encrypted local key file
                        EncryptionAesJobEncryptionKeyHelper.ReEncryptLocalKeyFileWithNewPassword(jobKey, encrDestDir.EncryptionPassword, newEncryptionPassword);

                        // This uses the local key file since it's the one w/ the new password
                        EncryptionAesJobEncryptionKeyHelper.CopyLocalKeyFileToBackup(jobKey, destinationPath);

                        // Once the key files have been rewritten, the .bak copies are removed; a
                        // failure here is logged but does not fail the configuration.
                        try
                        {
                            FileRoutines.Delete(backupCopyOfLocalKeyFile);
                            EventLog.AlternateLog("ConfigureEncryption", $"Deleted '{backupCopyOfLocalKeyFile}'");

                            // The destination copy may not exist, in which case BackupFileIfExists
                            // returned an empty string and there is nothing to delete.
                            if (!StringHelper.IsNullOrEmpty(backupCopyOfDestinationCopyKeyFile))
                            {
                                FileRoutines.Delete(backupCopyOfDestinationCopyKeyFile);
                                EventLog.AlternateLog("ConfigureEncryption", $"Deleted '{backupCopyOfDestinationCopyKeyFile}'");
                            }
                        }
                        catch (Exception exCleanUpBad)
                        {
                            EventLog.AlternateLog("ConfigureEncryption", $"Fail to clean up backed up copies of key files': {exCleanUpBad.Message}");
                        }
                    }
                    
                    changeablePasswordDest.CleanUpAfterEncryptionPasswordChanged(
                        backupTargetDir.LogicalPath);

                    // To this point all went well, so save new password in job
                    encrDestDir.SetEncryptionPassword(newEncryptionPassword);
                    FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job);
                }
                finally
                {
                    // Runs on success and on failure alike, so a permission change that succeeded
                    // is always followed by this call.
                    LazarusEngineHelper.AdjustFolderWritePermission(backupTargetDir.LogicalPath, true);
                }

                writer.Completed();
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, "BAExecutor", "",
                    $"Failed to configure encryption in job {jobKey}", e);

                writer.CompletedWithError(e.GetAllMessages());
            }
        }

        /// <summary>
        /// Closing the form here ends the RunJob path once the executor reports completion.
        /// </summary>
        private void executor_ExecutionComplete(object sender, ExecutionCompleteEventArgs args)
        {
            this.Close();
        }

        /// <summary>
        /// NoInlining stops the JIT from inlining this method into its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnablePowerShellRemoting()
        {
            // Collects a cmdlet failure message plus any outer exception message. An empty string
            // is still written, so ercerrs.dat in the temp path is empty when nothing failed. The
            // cmdlet output itself is ignored.
            string errorString = "";
            try
            {
                using (Runspace srp = RunspaceFactory.CreateRunspace())
                {
                    try
                    {
                        srp.Open();

                        PowerShell Ps1Shell = PowerShell.Create();
                        Ps1Shell.Runspace = srp;
                        Ps1Shell.AddCommand("Enable-PsRemoting");
                        Ps1Shell.AddParameter("Force");
                        var psOutput = Ps1Shell.Invoke();
                    }
                    catch (CmdletInvocationException err)
                    {
                        errorString = err.Message;
                    }
                    finally
                    {
                        srp.Close();
                    }
                }
            }
            catch (Exception err2)
            {
                errorString += err2.Message;
            }

            //Write the error result to a file.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "ercerrs.dat"));
            writer.Write(errorString);
            writer.Close();
        }

        // copy fileToBackup to a file with '.bak' extension
        // returns path to backup copy, or an empty string if fileToBackup doesn't exist
        private string BackupFileIfExists(string fileToBackup, bool failOnError)
        {
            // ChangeExtension replaces only the last extension; for example "job.key" becomes
            // "job.bak".
            string retval = System.IO.Path.ChangeExtension(fileToBackup, "bak");

            if (!FileRoutines.Exists(fileToBackup))
            {
                return "";
            }

            try
            {
                // An old .bak at the same path is removed first, so the copy never collides with
                // it.
                if (FileRoutines.Exists(retval))
                {
                    System.IO.File.Delete(retval);
                }

                FileRoutines.CopyFile(new System.IO.FileInfo(fileToBackup), new System.IO.FileInfo(retval));

                EventLog.AlternateLog("BackupFileIfExists", $"Created '{retval}'");
            }
            catch (Exception copyExc)
            {
                EventLog.LogError(ErrorLevel.Error, "BackupFileIfExists", "",
                    $"Failed to create a backup copy of '{fileToBackup}'", copyExc);

                // With failOnError false, the .bak path is returned even though the copy failed,
                // so callers cannot tell success from failure.
                if (failOnError)
                {
                    throw;
                }
            }

            return retval;
        }

        /// <summary>
        /// Read from the base arguments, so this works for either argument subclass.
        /// </summary>
        private Program.ExecutionAction Action => this.ExecutorArgs.Action;

        private ExecutorArgs ExecutorArgs { get; }
        private CommonExecutorArgs CommonExecutorArgs { get; }
        private RecoveryExecutorArgs RecoveryExecutorArgs { get; }

        private string ExecutionOrDestinationCheckKey => this.CommonExecutorArgs?.ExecutionOrDestinationCheckKey;
        /// <summary>
        /// Falls back to 0 for recovery arguments, which would count as no net-only identities.
        /// </summary>
        private int NumNetOnlyIDs => this.CommonExecutorArgs?.NumNetOnlyIDs ?? 0;
        private string EncryptionPassword => this.CommonExecutorArgs?.EncryptionPassword;

        private void RecoveryCompleted(object sender, EventArgs args)
        {
            this.Close();
        }

        private void RunRecovery()
        {
            try
            {
                // On products other than Kamino, recovery is refused: an error is logged with no
                // exception, the exit code is set to 1 and the form closes.
                if (!Software.Instance.IsKamino)
                {
                    LoggingHelper.LogError(this, "Error during Recovery", null);
                    Environment.ExitCode = 1;

                    this.Close();
                    return;
                }

                var recoveryHelper = new RecoveryHelper();
                var recoverySelections = recoveryHelper.LoadRecoverySelectionsFromFile(
                    this.RecoveryExecutorArgs.RecoverySelectionsJsonPath, this.RecoveryExecutorArgs.RecoveryId);

                // Populate the cache first as we need it to find the backup summary.
                BackupDiscoveryHelper.Instance.PopulateDiscoveredBackupSummariesCache();

                // Now we have the cache and we can find the backup summary.
                var backupSummaryCache = BackupDiscoveryHelper.Instance.DiscoveredBackupSummariesCache;
                // A missing cache or summary makes backupSummary null, and the encrypted-catalogue
                // step below is then skipped.
                var backupSummary = backupSummaryCache?.GetBackupSummary(recoverySelections.CatalogueId);

                // get the password for the catalogue and put it in the backup summary
                if (backupSummary?.IsCatalogueEncrypted == true)
                {
                    // The catalogue password is derived from the discovered-catalogues path, the
                    // job key and the user-supplied password. Wrapping it in a constant prompter
                    // supplies that password each time it is asked for.
                    string password = EncryptionAesJobEncryptionKeyHelper.GetPasswordToDecryptCatalogueUsingKeyFileAtBackupLocation(
                        BasicPreferences.GetInstance().DiscoveredCataloguesPath, backupSummary.JobKey, recoverySelections.Password);

                    backupSummary.CataloguePasswordPrompter = new ConstantPasswordPrompter<CatalogueID>(password);
                }

                // The handler is attached before the task starts, so a quick completion still
                // reaches RecoveryCompleted and closes the form.
                recoveryHelper.RecoveryCompleted += this.RecoveryCompleted;

                // Runs the recovery on a pool thread. Load finishes and the form stays open until
                // RecoveryCompleted fires.
                Task.Run(() => recoveryHelper.StartRecovery(recoverySelections,
                                this.RecoveryExecutorArgs.RecoveryId, false));
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(this, "Error during Recovery", e);
                Environment.ExitCode = 1;

                this.Close();
            }
        }
    }
}
