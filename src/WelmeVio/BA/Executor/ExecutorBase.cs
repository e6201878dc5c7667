/*
 * Runs one backup job from start to finish. It wires the runtime instance, destination, medium and
 * engine together through a per-run ExecutionDictionary. It then builds an activity tree of
 * connect, selection-check, engine and disconnect steps, and runs the setup, main and teardown
 * phases against that tree. Initialize must be called before Run, because every phase looks up its
 * activity by key in the collection g that Initialize fills. Failures inside a phase are mostly
 * caught there, logged and turned into report sections. Anything that escapes goes to
 * HandleExecuteException, and the cleanup action and ExecuteFinally still run in Run's finally
 * block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Collections;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Activities;
using WelmeVio.Restore.HyperV;
using WelmeVio.Text;
using WelmeVio.VSSInterop;
using IDesign.Helpers;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.Executor
{
    /// <summary>
    /// Derived classes supply the activity collection, the pre and post execution hooks, and where
    /// report sections are kept; this base class owns the phase order and the network and selection
    /// checks.
    /// </summary>
    [Serializable]
    public abstract class ExecutorBase : LoggingBase, ILoggable
    {

        #region RunningJobs provider

        /// <summary>
        /// Joins the job key and run sequence with a dot: key "J1" with sequence 4 gives "J1.4".
        /// The constructor sets it as the event log context for this run.
        /// </summary>
        private string ExecutionKey
        {
            get { return string.Format("{0}.{1}", jobKey, jobSequence); }
        }

        #endregion

        #region RestoreTest provider

        /// <summary>
        /// Read straight from the engine's restore test options, so it needs engine to be set.
        /// </summary>
        private bool IsRestoreTestEnabled
        {
            get { return engine.RestoreTestOptions.IsRestoreTestEnabled; }
        }

        #endregion

        #region Activities

        /// <summary>
        /// Each Key value serves both as the name given to AddActivityAtomic and as the indexer key
        /// used later on g, so one value covers both the add and the lookup.
        /// </summary>
        [LocalizedSetting]
        public static string lsConnectKey = "Connect";

        [LocalizedSetting]
        public static string lsConnectDescription = "Make network connections";

        [LocalizedSetting]
        public static string lsDisconnectKey = "Disconnect";

        [LocalizedSetting]
        public static string lsDisconnectDescription = "Close network connections";


        /// <summary>
        /// Both error formats take three arguments in order: the error code, the network path and
        /// the message text.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string lsError0ConnectingTo12 = "Error #{0} connecting to '{1}': '{2}'";
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string lsError0DisconnectingFrom12 = "Error #{0} disconnecting from '{1}': '{2}'";


        [LocalizedSetting]
        public static string lsTestSelectionsKey = "Selections";

        [LocalizedSetting]
        public static string lsTestSelectionsDescription = "Check selections";
        
        #endregion

        #region Static constructor

        /// <summary>
        /// Runs once, before the first instance is created or any static field is read, so the
        /// LocalizedSetting fields are loaded before any activity is named with them.
        /// </summary>
        static ExecutorBase()
        {
            LocalizedSettings.Load(typeof(ExecutorBase));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Registered as a dictionary provider in SetupDictionaryProviders, and its StartTime is
        /// stamped in Initialize.
        /// </summary>
        protected BackupSchemes.RuntimeInstance runtimeInstance;

        protected BackupDestination destination;
        protected GenericMedium medium;
        protected BackupEngine engine;

        protected SelectionsCollection selections;

        protected OpenFileSettings openFileSettings;

        protected string jobKey;
        protected string jobName;
        protected int jobSequence;

        /// <summary>
        /// Created new for each executor, so dictionary registrations from one run are not shared
        /// with another.
        /// </summary>
        protected ExecutionDictionary dictionary;

        #endregion

        #region Private variables

        /// <summary>
        /// Stays null until Initialize calls CreateActivity; the step methods and
        /// HandleExecuteException index into or end this collection.
        /// </summary>
        protected ActivityCollection g = null;
        /// <summary>
        /// Cache for PerformConnectAndDisconnect: null means not yet computed, and an empty array
        /// means the job has no network paths.
        /// </summary>
        private NetworkPath[] networkPaths = null;

        #endregion

        /// <summary>
        /// Stores the job's collaborators unchanged. The logging context set here is reset to null
        /// at the end of ExecuteFinally.
        /// </summary>
        protected ExecutorBase(WelmeVio.BA.BackupSchemes.RuntimeInstance runtimeInstance, BackupDestination destination, GenericMedium medium, BackupEngine engine, SelectionsCollection selections, OpenFileSettings openFileSettings, string jobKey, string jobName, int jobSequence)
        {
            this.runtimeInstance = runtimeInstance;
            this.destination = destination;
            this.medium = medium;
            this.engine = engine;
            this.selections = selections;
            this.openFileSettings = openFileSettings;
            this.jobKey = jobKey;
            this.jobName = jobName;
            this.jobSequence = jobSequence;

            this.dictionary = new ExecutionDictionary();

            // Add job specific logging context
            WelmeVio.Logging.EventLog.Context = this.ExecutionKey;
        }

        #region Public providers

        public virtual void Initialize()
        {
            // Order matters here: providers are registered before consumers, the engine fills the
            // dictionary and is set up, and only then is the activity collection created.
            // AddEngineSteps asks the already set-up engine for its activity tree, and
            // FinaliseActivity runs after all steps have been added.
            this.LogEvent(EventLevel.Info, "Executor started");

            // Initialize execution
            this.runtimeInstance.StartTime = DateTimeEx.Now;
            this.SetupDictionaryProviders();
            this.SetupDictionaryConsumers();
            this.SetupEngine();
            this.g = this.CreateActivity();
            this.SetupActivity();
            this.FinaliseActivity();
        }

        public virtual void Run(Action customCleanupAction = null)
        {
            try
            {
                // If PreExecute returns false, Execute is skipped and PostExecute receives
                // default(DateTime) as the end time.
                LoggingHelper.LogAudit(this, Text.StringHelper.FormatWith(AuditLogStrings.lsBackupJobStarted, jobName, jobKey, jobSequence));

                // Run the whole execution inside a try catch block for central exception handling
                DateTime endDateTime = default(DateTime);

                // Pre execution hook
                if (this.PreExecute())
                {
                    // The end time comes from ExecuteTearDown; the base implementation returns
                    // default(DateTime).
                    endDateTime = this.Execute();
                }
                // Post execution hook
                this.PostExecute(endDateTime);
            }
            catch (Exception e)
            {
                // Catches anything thrown by the audit log, PreExecute, Execute or PostExecute, so
                // a failed phase still reaches the finally block below.
                this.HandleExecuteException(e);
            }
            finally
            {
                // Each cleanup call has its own try block, so a throwing cleanup action cannot
                // stop ExecuteFinally from clearing the logging context.
                try
                {
                    // call here because active connections are from here
                    if (customCleanupAction != null)
                        customCleanupAction();
                }
                catch (Exception ex)
                {
                    LogError(ErrorLevel.Error, "Run", $"Error running {nameof(customCleanupAction)}", ex);
                }
                try
                {
                    this.ExecuteFinally();
                }
                catch (Exception ex)
                {
                    LogError(ErrorLevel.Error, "Run", $"Error running {nameof(ExecuteFinally)}", ex);
                }
            }
        }

        #endregion

        #region Private / Protected providers

        #region Dictionary

        protected virtual void SetupDictionaryProviders()
        {
            // Providers are registered with the second argument set to true; consumers are
            // registered without it.
            this.dictionary.RegisterDictionaryClient(this.runtimeInstance, true);

            // if we add a medium as an selection, it gets the engine directly.
            if (this.runtimeInstance.LinkedGenericMedium != null)
            {
                this.dictionary.RegisterDictionaryClient(this.runtimeInstance.LinkedGenericMedium, true);
            }
        }

        protected virtual void SetupDictionaryConsumers()
        {
            // Destination and medium are consumers and are registered after the providers.
            this.dictionary.RegisterDictionaryClient(this.destination);
            this.dictionary.RegisterDictionaryClient(this.medium);
        }

        #endregion

        #region Engine

        protected void SetupEngine()
        {
            // The engine fills the shared dictionary before it receives its setup values.
            this.engine.PopulateDictionary(this.dictionary);
            this.engine.SetupEngine(this.runtimeInstance, this.destination, this.medium, this.selections, this.openFileSettings, this.jobKey, this.jobName, this.jobSequence);
        }

        #endregion

        #region Activities

        protected void SetupActivity()
        {
            // Steps are added in the order they run: connect and selection check, then the
            // engine's own activities, then disconnect.
            this.AddSetupSteps();
            this.AddMainSteps();
            this.AddTeardownSteps();
        }

        // Setup steps

        protected virtual void AddSetupSteps()
        {
            this.AddConnectStep();
            this.AddTestSelectionsStep();
        }

        protected void AddConnectStep()
        {
            // Uses the same condition as ConnectNetworkLogins, which indexes g with this key only
            // when the condition is true, so the two must stay in step.
            if (this.PerformConnectAndDisconnect)
            {
                this.g.AddActivityAtomic(ExecutorBase.lsConnectKey, ExecutorBase.lsConnectDescription);
            }
        }


        protected void AddTestSelectionsStep()
        {
            // Added only when the job has a selections collection.
            if (this.selections != null)
            {
                this.g.AddActivityAtomic(ExecutorBase.lsTestSelectionsKey, ExecutorBase.lsTestSelectionsDescription);
            }
        }

        // Main Steps

        protected virtual void AddMainSteps()
        {
            this.AddEngineSteps();
        }

        protected void AddEngineSteps()
        {
            // The engine adds its own activities to g; both extra arguments are null here.
            this.engine.CreateActivityTree(this.g, null, null);
        }

        // Teardown steps
        protected virtual void AddTeardownSteps()
        {
            this.AddDisconnectStep();
        }

        protected void AddDisconnectStep()
        {
            // Mirrors AddConnectStep, and must stay in step with the check in
            // DisconnectNetworkLogins.
            if (this.PerformConnectAndDisconnect)
            {
                this.g.AddActivityAtomic(ExecutorBase.lsDisconnectKey, ExecutorBase.lsDisconnectDescription);
            }
        }

        #endregion

        #region Execution

        /// <summary>
        /// CreateActivity must return the collection that the Add*Step methods fill; PreExecute
        /// returning false skips Execute.
        /// </summary>
        protected abstract ActivityCollection CreateActivity();
        protected abstract void FinaliseActivity();
        protected abstract bool PreExecute();
        protected abstract void PostExecute(DateTime endDateTime);

        /// <summary>
        /// A failed setup does not return early. The abort flag is passed on, so the engine
        /// workflow still runs with it and network logins are still disconnected.
        /// </summary>
        protected virtual DateTime Execute()
        {
            // Setup
            bool abort = !this.ExecuteSetup();

            // Do main job
            bool mainSucceeded = this.ExecuteMain(abort);
            
            // Teardown
            return this.ExecuteTearDown(abort, mainSucceeded);
        }

        /// <summary>
        /// A failed connection sets abort first, which makes TestRuntimeSelections end as Skipped.
        /// The selection check can also set abort. Returns true when the run may go on.
        /// </summary>
        protected virtual bool ExecuteSetup()
        {
            // Connect logins
            bool abort = !this.ConnectNetworkLogins();

            // Check selections
            this.TestRuntimeSelections(ref abort);

            // Returns the inverse of abort, so true means setup succeeded.
            return !abort;
        }

        /// <summary>
        /// Returns true at once when there are no network paths. ignoreErrors is true when the
        /// engine is set not to abort on network connection errors.
        /// </summary>
        protected bool ConnectNetworkLogins()
        {
            if (!PerformConnectAndDisconnect)
                return true;

            Activity thisActivity = this.g[ExecutorBase.lsConnectKey];
            bool ignoreErrors = this.engine.AbortBackupUponNetworkConnectionError == false;

            try
            {
                thisActivity.Start();
                NetConnectSection section = new NetConnectSection();
                // Tracks UNC paths already handled, so a share named by several selections and the
                // destination is connected and reported only once.
                ArrayList uncDone = new ArrayList();
                bool atLeastOneFailed = false;

                foreach (NetworkPath network in this.GetNetworkPaths())
                {
                    if (uncDone.Contains(network.UNCPath))
                        continue;

                    AuthenticationResult connectResult = network.EnsureAccessConnectIfNecessary(false, network.UNCPath);
                    if (connectResult.Success)
                    {
                        section.AddSuccessful(network.UNCPath);
                    }
                    else
                    {
                        atLeastOneFailed = true;
                        section.AddUnsuccessful(network.UNCPath);
                        // The network object is formatted into the message together with the error
                        // code and text from the result.
                        this.LogError(ErrorLevel.Error, LogCategory.ErrorConnectingNetworkLogins, string.Format(ExecutorBase.lsError0ConnectingTo12, connectResult.ErrorCode, network, connectResult.ErrorMessage));
                    }
                    uncDone.Add(network.UNCPath);
                }

                // Backup status
                if (atLeastOneFailed)
                {
                    // With one failed path and ignoreErrors true: the activity ends with Error,
                    // the section status is MinorWarnings, no condition is added, and the method
                    // returns true. With ignoreErrors false: the status is Errors, a MajorWarning
                    // condition is added, and it returns false, so setup aborts.
                    thisActivity.End(ActivityStatus.Error, default(DateTime));
                    section.Status = (ignoreErrors ? BackupReportStatus.MinorWarnings : BackupReportStatus.Errors);

                    // Raise a warning if the failed login aborts the backup (the user gets a notification)
                    if (!ignoreErrors)
                        section.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.NETWORK_CONNECT_FAILED, string.Empty, string.Empty));
                }
                else
                {
                    thisActivity.End(ActivityStatus.Success, default(DateTime));
                    section.Status = BackupReportStatus.Success;
                }

                this.AddReportSection(section);

                // Only failures that are not ignored make the setup abort.
                return (!atLeastOneFailed || ignoreErrors);
            }
            // Exceptions while collecting or connecting the network paths are reported,
            // the backup is aborted unless network errors are ignored
            catch (Exception ex)
            {
                // Connection failures of every kind lead here; the run is aborted only when
                // network errors are not ignored.
                LogUnhandledException("ConnectNetworkLogins", ex);
                thisActivity.End(ActivityStatus.Error, default(DateTime));
                ExceptionSection errorSection = new ExceptionSection();
                errorSection.AddException(BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                this.AddReportSection(errorSection);
                return ignoreErrors;
            }
        }

        /// <summary>
        /// Skips any selection without active entries. Otherwise it runs the selection's runtime
        /// test, adds its valid count, and lists each invalid selection as unsuccessful. Invalid
        /// entries or returned conditions set includeSection and make status Warning. Nothing is
        /// ever reset here, so results build up across repeated calls with the same refs.
        /// </summary>
        private static void TestRuntimeSelection(ISelectionsBase selection, SelectionCheckSection selectionCheck, ref bool includeSection, ref int validSelectionCount, ref WelmeVio.Activities.ActivityStatus status)
        {
            // check only selections that are marked as active
            if (selection.HasActiveSelections)
            {
                selection.TestRuntimeSelections(out var conditions);

                validSelectionCount += selection.ValidRuntimeSelections.Count;
                
                foreach (IBackupSelection invalid in selection.InvalidRuntimeSelections)
                {
                    string selectionName = invalid.ToString();
                    selectionCheck.AddUnsuccessful(selectionName);
                    includeSection = true;
                    status = ActivityStatus.Warning;
                }

                // The property pattern skips a null array as well as an empty one.
                if (conditions is { Length: > 0 })
                {
                    selectionCheck.AddConditions(conditions);
                    includeSection = true;
                    status = ActivityStatus.Warning;
                }
            }
        }

        /// <summary>
        /// abort is read and written: it comes in set when connecting failed, and it goes out set
        /// when no valid selections remain, a recovered Hyper-V guest is selected, or an exception
        /// occurs.
        /// </summary>
        protected void TestRuntimeSelections(ref bool abort)
        {
            Activity thisActivity = this.g[ExecutorBase.lsTestSelectionsKey];

            try
            {
                thisActivity.Start();

                // An aborted run ends this step as Skipped and adds no report section.
                if (abort)
                {
                    // exit fast if the executing workflow is already aborted
                    thisActivity.End(ActivityStatus.Skipped, default(DateTime));
                    return;
                }

                SelectionCheckSection selectionCheck = new SelectionCheckSection();

                bool includeSection = false;

                int validSelectionCount = 0;

                ActivityStatus status = ActivityStatus.Success;

                if (selections != null)
                {
                    foreach (ISelectionsBase selection in this.selections)
                    {
                        // Each selection gets its own count so that exclusion selections can be
                        // zeroed. For example, file selections with 3 valid entries plus
                        // exclusions with 2 give a total of 3, and a job with only exclusions
                        // totals 0.
                        int validCount = 0;
                        TestRuntimeSelection(selection, selectionCheck, ref includeSection, ref validCount, ref status);
                        if (selection is FileExclusionSelections)
                        {
                            validCount = 0;
                        }
                        validSelectionCount += validCount;
                    }
                }

                // An engine that is itself a selection source is checked as well, and its valid
                // count is added directly.
                if (engine is ISelectionsBase selectionsBase)
                {
                    TestRuntimeSelection(selectionsBase, selectionCheck, ref includeSection, ref validSelectionCount, ref status);
                }

                // Nothing left to back up: a MajorWarning condition is added, the step status
                // becomes Error, and the run is aborted.
                if (validSelectionCount == 0)
                {
                    selectionCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.NO_VALID_SELECTIONS_TO_BACKUP, "", "TestRuntimeSelections"));
                    status = ActivityStatus.Error;
                    includeSection = true;

                    // Abort backup
                    abort = true;
                }

                // The Hyper-V guest check runs only on a run that has not been aborted.
                if (!abort && selections != null)
                {
                    foreach (var readSelection in selections)
                    {
                        var vssSelections = readSelection as VssSelections;

                        // Any() stops after the first element, so only the first recovered guest's
                        // NewGuestId is parsed here. If that value is not a valid GUID, the Guid
                        // constructor throws into the catch below, which aborts the run.
                        if (vssSelections != null && vssSelections.HasActiveSelections)
                        {
                            //if the Hyper-V machine backup selections contain guest virtual machines that are currently in a recovered guest state
                            //then we will prevent the backup runs from happening until the user cleans up (by removing the virtual machines and cleanup the recovery)
                            //or rebuild the backup schemes that have HyperV writer selections
                            if ((VMRRManager.Default.Settings.RecoveredGuests.Select(guest => new Guid(guest.NewGuestId))).Any())
                            {
                                List<string> recoveredGuestsLeft = new List<string>();

                                // Selecting the Hyper-V writer as a whole covers every virtual
                                // machine, so every recovered guest blocks the run.
                                if (vssSelections.isWriterExplicitlySelected(ComponentUtil.HyperVGuid))
                                {
                                    // HyperV machine is backed up as a whole, abort (as all of its sub components like VM's (which includes the recovered guests)
                                    // are included in the backup)
                                    recoveredGuestsLeft = VMRRManager.Default.Settings.RecoveredGuests.Select(guest => guest.NewGuestName).ToList();
                                }
                                else if (vssSelections.IsWriterSelected(ComponentUtil.HyperVGuid))
                                {
                                    // Component names that do not parse as GUIDs become Guid.Empty
                                    // and are dropped, so only guest-id components are compared.
                                    IEnumerable<Guid> selectedHyperVGuestIdGuid = vssSelections.ExplicitlySelectedComponents.Select(component => new { component, guestId = this.GetGuestGuid(component.ComponentName) })
                                        .Where(e => e.guestId != Guid.Empty).Select(e => e.guestId);

                                    // A recovered guest whose NewGuestId does not parse gives
                                    // Guid.Empty, which cannot match because empty ids were
                                    // filtered out above.
                                    recoveredGuestsLeft = VMRRManager.Default.Settings.RecoveredGuests.Where(guest => selectedHyperVGuestIdGuid.ToList().Contains(this.GetGuestGuid(guest.NewGuestId))).Select(guest => guest.NewGuestName).ToList();
                                }

                                if (recoveredGuestsLeft.Count > 0)
                                {
                                    selectionCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.CANNOT_BACKUP_RAPIDLY_RECOVERED_GUEST, this.ConvertListToString(recoveredGuestsLeft), "TestRuntimeSelections"));
                                    status = ActivityStatus.Error;
                                    includeSection = true;
                                    // Abort backup
                                    abort = true;
                                    // Stops at the first VSS selection that hits this case, so at
                                    // most one such condition is added.
                                    break;
                                }
                            }
                        }
                    }
                }

                // A clean check adds no report section.
                if (includeSection)
                    this.AddReportSection(selectionCheck);

                thisActivity.End(status, default(DateTime));
            }
            catch (Exception ex)
            {
                // Any exception during the check aborts the run.
                this.LogUnhandledException("TestRuntimeSelections", ex);
                thisActivity.End(ActivityStatus.Error, default(DateTime));
                ExceptionSection errorSection = new ExceptionSection();
                errorSection.AddException(BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                this.AddReportSection(errorSection);

                // abort because of an unexpected exception
                abort = true;
            }
        }

        protected virtual bool ExecuteMain(bool abort)
        {
            return this.RunEngineWorkflow(abort);
        }

        /// <summary>
        /// Returns false without running the engine when the beta has expired. The finally block
        /// copies the engine's report sections into this executor's report on every path, including
        /// the early return and exceptions.
        /// </summary>
        protected bool RunEngineWorkflow(bool abort)
        {
            try
            {
                //if the BETA expires we will show the user a message that the BETA has expired and the program will not run any job
                if (BetaVersion.Instance.IsBetaExpired)
                {
                    ExceptionSection exceptionSection = new ExceptionSection();
                    exceptionSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical,
                        BackupConditionEnum.BETA_VERSION_EXPIRED, string.Empty, string.Empty));
                    this.AddReportSection(exceptionSection);
                    return false;
                }

                engine.ExecuteWorkflow(abort);
                // Any status other than Errors or Skipped counts as success; for example,
                // MinorWarnings returns true.
                return this.engine.Status != (BackupReportStatus.Errors) &&
                       this.engine.Status != (BackupReportStatus.Errors) &&
                       this.engine.Status != BackupReportStatus.Skipped;
            }
            catch (Exception ex)
            {
                this.LogUnhandledException("RunEngineWorkflow", ex);
                ExceptionSection errorSection = new ExceptionSection();
                errorSection.AddException(BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                this.AddReportSection(errorSection);
                return false;
            }
            finally
            {
                foreach (BackupReportSection section in this.engine.BackupReportSections)
                {
                    AddReportSection(section);
                }
            }
        }

        /// <summary>
        /// The base teardown ignores both flags and returns default(DateTime) as the end time.
        /// </summary>
        protected virtual DateTime ExecuteTearDown(bool abort, bool mainSuccess)
        {
            // Disconnect logins
            this.DisconnectNetworkLogins();

            return default(DateTime);
        }

        /// <summary>
        /// Handles paths in the same way as ConnectNetworkLogins: it skips when there are no paths
        /// and deduplicates by UNC path.
        /// </summary>
        protected void DisconnectNetworkLogins()
        {
            if (!PerformConnectAndDisconnect)
                return;

            Activity thisActivity = this.g[ExecutorBase.lsDisconnectKey];

            try
            {
                thisActivity.Start();
                NetDisconnectSection section = new NetDisconnectSection();
                bool atLeastOneFailed = false;
                ArrayList uncDone = new ArrayList();

                foreach (NetworkPath network in this.GetNetworkPaths())
                {

                    if (uncDone.Contains(network.UNCPath))
                        continue;

                    int netResult = 0;
                    String netResultMessage = String.Empty;

                    netResult = network.NetDisconnect();
                    // A result of 0 is treated as success; any other code is turned into message
                    // text for the log.
                    netResultMessage = GlobalSelections.Security.GetErrorMessage(netResult);

                    if (netResult == 0)
                    {
                        section.AddSuccessful(network.UNCPath);
                    }
                    else
                    {
                        atLeastOneFailed = true;
                        section.AddUnsuccessful(network.UNCPath);
                        section.AddCondition(new BackupCondition(0, BackupConditionEnum.NETWORK_DISCONNECT_FAILED, network.UNCPath, "Executor DisconnectNetworkLogins"));
                        this.LogError(ErrorLevel.Warning, LogCategory.ErrorDisconnectingNetworkLogins, string.Format(ExecutorBase.lsError0DisconnectingFrom12, netResult, network, netResultMessage));
                    }
                    uncDone.Add(network.UNCPath);
                }

                // Failed disconnects are listed in the section and logged as warnings, but the
                // activity and section status are Success in both branches, so a failed disconnect
                // does not fail the run.
                if (atLeastOneFailed)
                {
                    thisActivity.End(ActivityStatus.Success, default(DateTime));
                    section.Status = BackupReportStatus.Success;
                }
                else
                {
                    thisActivity.End(ActivityStatus.Success, default(DateTime));
                    section.Status = BackupReportStatus.Success;
                }
            }
            catch (Exception ex)
            {
                LogUnhandledException("DisconnectNetworkLogins", ex);
                thisActivity.End(ActivityStatus.Error, default(DateTime));
                ExceptionSection errorSection = new ExceptionSection();
                errorSection.AddException(BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                this.AddReportSection(errorSection);
            }
        }

        /// <summary>
        /// Ends the whole activity collection with Error. Any exception here is swallowed,
        /// including the one thrown when g is still null because Initialize was not called.
        /// </summary>
        protected virtual void HandleExecuteException(Exception e)
        {
            try
            {
                LogUnhandledException("HandleExecuteException", e);

                // Gracefully fail rest of activities
                this.g.End(ActivityStatus.Error, default(DateTime));
            }
            catch
            {
                // don't let any exception out here
            }
        }

        protected virtual void ExecuteFinally()
        {
            // Only engines that implement IBackupEngine are notified that the run is finishing.
            var initializeEngineLogging = this.engine as IBackupEngine;
            initializeEngineLogging?.OnFinalizingExecution();

            engine.AutoSendDiagnostics();
            // Record job completion
            this.LogEvent(EventLevel.Info, "Executor completed");

            // Clean up execution context (may not be necessary, but do it now regardless)
            WelmeVio.Logging.EventLog.Context = null;
        }

        #endregion
                                                                                                                 
        /// <summary>
        /// Receives sections from the connect, selection, engine and exception paths; the derived
        /// class decides how they are stored.
        /// </summary>
        protected abstract void AddReportSection(WelmeVio.BA.BackupReporting.BackupReportSection section);

        #endregion

        #region Private methods

        /// <summary>
        /// Computed once per executor. A null result from GetNetworkPaths is stored as an empty
        /// array, and the property is true when at least one path exists. The connect and
        /// disconnect loops call GetNetworkPaths again rather than reading this cache.
        /// </summary>
        private bool PerformConnectAndDisconnect
        {
            get
            {
                if (this.networkPaths == null)
                {
                    this.networkPaths = this.GetNetworkPaths();

                    if (this.networkPaths == null)
                        this.networkPaths = new NetworkPath[0];
                }

                return this.networkPaths.Length != 0;
            }
        }

        protected NetworkPath[] GetNetworkPaths()
        {
            var paths = new ArrayList();

            // Each element returned by GetSelections is cast to BackupSelectionsBase, and only
            // those that implement IHasNetworkPaths add paths.
            if (this.selections != null)
            foreach (BackupSelectionsBase selBase in this.selections.GetSelections())
            {
                if (selBase is IHasNetworkPaths)
                {
                    paths.AddRange(((IHasNetworkPaths)selBase).GetNetworkPaths());
                }
            }

            // Destination paths are added after selection paths; duplicates are kept here and
            // removed by the callers' UNC checks.
            if (this.destination is IHasNetworkPaths)
            {
                paths.AddRange(((IHasNetworkPaths)this.destination).GetNetworkPaths());
            }

            // Returns an empty array when no paths were found.
            return (NetworkPath[])paths.ToArray(typeof(NetworkPath));
        }

        #endregion

        #region Helper Libraries

        #region Log category

        /// <summary>
        /// The explicit interface member forwards to the public LogCategory.
        /// </summary>
        WelmeVio.Logging.ILogCategory WelmeVio.Logging.ILoggable.LogCategory
            => this.LogCategory;
        
        public JobsLC LogCategory
            => thisLogCategory;

        /// <summary>
        /// A new JobsLC is created on every access.
        /// </summary>
        static JobsLC thisLogCategory
            => new JobsLC();
        
        #endregion

        
        /// <summary>
        /// Puts three spaces after each item, including the last: ["A","B"] gives "A   B   ", and
        /// an empty list gives "".
        /// </summary>
        private string ConvertListToString(IEnumerable<string> list)
        {
            var joined = string.Empty;
            foreach (var item in list)
            {
                joined = joined + item + "   ";
            }
            return joined;
        }

        //convert guidString to Guid
        private Guid GetGuestGuid(string guestId)
        {
            // Returns Guid.Empty when parsing fails, for example for "abc" or null, which lets the
            // callers filter out non-GUID values.
            Guid guestIdGuid = Guid.Empty;

            Guid.TryParse(guestId, out guestIdGuid);

            return guestIdGuid;
        }

        #endregion
    }
}
