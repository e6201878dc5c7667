/*
 * Drives one backup job through a fixed lifecycle. Initialize registers clients in an
 * ExecutionDictionary and configures the engine. It then builds an activity tree from an optional
 * connect step, a selection-check step, the engine's own steps and an optional disconnect step.
 * Run (called directly or on a background worker through RunAsync) calls PreExecute, then
 * Execute's setup, main and teardown phases, then PostExecute; it catches any exception that
 * escapes and always logs completion. Each phase records its outcome both as an activity status
 * and as report sections passed to the subclass through AddReportSection.
 */
using System;
using System.Collections;
using System.IO;

using WelmeVio.SupportedApplications;
using WelmeVio.Activities;
using WelmeVio.Logging;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
    /// <summary>
    /// Summary description for ExecutorBase.
    /// </summary>
    [Serializable]
    public abstract class ExecutorBase: LoggingBase, ILoggable
    {
        #region Localization

        /// <summary>
        /// The Connect, Disconnect and Selections keys also name steps in the activity tree; later
        /// lookups such as bn[lsConnectKey] must use the same value the step was added with.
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
        /// Formatted with the result code, the NetworkPath object and the error text, in that
        /// order.
        /// </summary>
        [LocalizedSettingVerification(3)]
        [LocalizedSetting]
        public static string lsError0ConnectingTo12 = "Error #{0} connecting to '{1}': '{2}'"; // 0 = error code, 1 = uncpath, 2 = error message
        [LocalizedSettingVerification(3)]
        [LocalizedSetting]
        public static string lsError0DisconnectingFrom12 = "Error #{0} disconnecting from '{1}': '{2}'"; // 0 = error code, 1 = uncpath, 2 = error message

        [LocalizedSetting]
        public static string lsTestSelectionsKey = "Selections";
        [LocalizedSetting]
        public static string lsTestSelectionsDescription = "Check selections";

        static ExecutorBase()
        {
            // Runs once, before the type is first used, so the lsXxx values are in place before
            // any step is added or any message is formatted.
            LocalizedSettings.Load(typeof(ExecutorBase));
        }

        #endregion
        #region Fields

        protected BackupSchemes.RuntimeInstance runtimeInstance;
        protected BackupDestinations.BackupDestination destination;
        protected BackupDestinations.GenericMedium medium;
        protected BackupEngines.BackupEngine engine;
        protected BackupSelections.SelectionsCollection selections;
        protected OpenFileSettings openFileSettings;
        protected string jobKey;
        protected string jobName;
        protected int jobSequence;

        /// <summary>
        /// One shared registry, created in the constructor and filled during Initialize by
        /// providers, consumers and the engine.
        /// </summary>
        protected ExecutionDictionary dictionary;

        /// <summary>
        /// The root activity collection. It is null until Initialize assigns it from
        /// CreateActivity, and every step lookup during Run reads from it.
        /// </summary>
        protected ActivityCollection bn;

        private GlobalSelections.NetworkPath[] networkPaths;
        /// <summary>
        /// Computes the paths once and turns a null result into an empty array so they are not
        /// computed again. This cache only decides whether the connect and disconnect steps exist;
        /// the connect and disconnect methods iterate a fresh GetNetworkPaths result.
        /// </summary>
        private bool PerformConnectAndDisconnect
        {
            get
            {
                if (networkPaths == null)
                {
                    networkPaths = GetNetworkPaths();

                    if (networkPaths == null)
                        networkPaths = new GlobalSelections.NetworkPath[0];
                }

                return networkPaths.Length > 0;
            }
        }

        /// <summary>
        /// Excluded from serialization of the executor; it is set only by RunAsync.
        /// </summary>
        [NonSerialized]
        private IDesign.Threading.BackgroundWorker backgroundWorker;

        #endregion
        #region Constructor(s)

        protected ExecutorBase(
            BackupSchemes.RuntimeInstance runtimeInstance,
            BackupDestinations.BackupDestination destination,
            BackupDestinations.GenericMedium medium,
            BackupEngines.BackupEngine engine,
            BackupSelections.SelectionsCollection selections,
            OpenFileSettings openFileSettings,
            string jobKey,
            string jobName,
            int jobSequence
        )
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
        }

        #endregion
        #region Initialize Methods

        /*
         * Initialise activity steps
         */
        public virtual void Initialize()
        {
            // Order matters. Providers are registered before consumers, and the engine is set up
            // after both so it can populate the filled dictionary. bn must be assigned before
            // SetupActivity because every Add*Step method writes into it.
            LogEvent(EventLevel.Info, "Executor started");

            SetupDictionaryProviders();
            SetupDictionaryConsumers();

            SetupEngine();
            
            bn = CreateActivity();
            SetupActivity();
            
            FinaliseActivity();
        }

        protected virtual void SetupDictionaryProviders()
        {
            dictionary.RegisterDictionaryClient(runtimeInstance, true);

            // The linked medium is registered only when the runtime instance has one.
            if (runtimeInstance.LinkedGenericMedium != null)
                dictionary.RegisterDictionaryClient(runtimeInstance.LinkedGenericMedium, true);
        }

        protected virtual void SetupDictionaryConsumers()
        {
            dictionary.RegisterDictionaryClient(destination);
            dictionary.RegisterDictionaryClient(destination.BackupScheme);

            // The local cache is registered only when the destination implements ILocalBackupCache
            // and reports HasLocalCache.
            if (destination is BackupDestinations.ILocalBackupCache)
            {
                BackupDestinations.ILocalBackupCache destinationCached = (BackupDestinations.ILocalBackupCache)destination;
                if (destinationCached.HasLocalCache)
                    dictionary.RegisterDictionaryClient(destinationCached.LocalCache);
            }

            dictionary.RegisterDictionaryClient(medium);
        }

        protected void SetupEngine()
        {
            engine.SetupEngine(runtimeInstance, destination, medium, selections, openFileSettings, jobKey, jobName, jobSequence);
            engine.PopulateDictionary(dictionary);
        }

        protected void SetupActivity()
        {
            // The tree order is setup steps, then the engine's steps, then teardown steps.
            AddSetupSteps();

            AddMainSteps();

            AddTeardownSteps();
        }

        protected virtual void AddSetupSteps()
        {
            AddConnectStep();
            AddTestSelectionsStep();
        }
        protected void AddConnectStep()
        {
            // connect to network logins
            if (PerformConnectAndDisconnect)
                bn.AddActivityAtomic(lsConnectKey, lsConnectDescription);
        }
        protected void AddTestSelectionsStep()
        {
            // 'Selections' step (to test selections)
            if (selections != null)
            {
                ActivityProgressive activitySelections = bn.AddActivityProgressive(lsTestSelectionsKey, lsTestSelectionsDescription, ProgressType.Steps);
                // One unit of progress is expected for each item in the collection;
                // TestRuntimeSelection adds one for each selection that has active selections.
                activitySelections.MaxProgress = selections.Count;
            }
        }

        protected virtual void AddMainSteps()
        {
            AddEngineSteps();
        }
        protected void AddEngineSteps()
        {
            // The engine adds its own steps under the root collection.
            engine.CreateActivityTree(bn, null, null);
        }

        protected virtual void AddTeardownSteps()
        {
            AddDisconnectStep();
        }
        protected void AddDisconnectStep()
        {
            // disconnect / unmount network drives
            if (PerformConnectAndDisconnect)
                bn.AddActivityAtomic(lsDisconnectKey, lsDisconnectDescription);
        }

        /// <summary>
        /// The explicit interface member forwards to the public, more specific property.
        /// </summary>
        ILogCategory ILoggable.LogCategory { get { return LogCategory; } }
        public JobsLC LogCategory { get { return thisLogCategory; } }
        private static JobsLC thisLogCategory
        {
            get
            {
                // Every read creates a new JobsLC instance.
                return new JobsLC();
            }
        }
        #endregion

        #region Main Execute Methods

        public virtual void Run()
        {
            try
            {
                // PostExecute runs even when PreExecute returns false. Only Execute is skipped.
                if (PreExecute())
                    Execute();

                PostExecute();
            }
            catch (Exception ex)
            {
                HandleExecuteException(ex);
            }
            finally
            {
                try
                {
                    // Errors thrown while finishing are swallowed, so they cannot replace an
                    // exception already handled above.
                    ExecuteFinally();
                }
                catch (Exception)
                {
                    // ignore errors in the final block
                }
            }
        }

        // All execution happens here
        protected virtual void Execute()
        {
            // A failed setup does not skip the main phase: abort is passed to the engine, and
            // teardown runs in either case.
            bool abort = !ExecuteSetup();
            bool mainSuccess = ExecuteMain(abort);
            ExecuteTearDown(abort, mainSuccess);
        }

        // 1) Execute Setup 
        protected virtual bool ExecuteSetup()
        {
            // Starts false, so the Cancelled branch in TestRuntimeSelections is not taken from
            // this call.
            bool abort = false;

            // 1A) activate network logins
            ConnectNetworkLogins();

            // 1B) test selections
            TestRuntimeSelections(ref abort);

            return !abort;
        }
        protected void ConnectNetworkLogins()
        {
            if (!PerformConnectAndDisconnect)
                return;

            Activity activityConnect = bn[lsConnectKey];

            try
            {
                activityConnect.Start();

                BackupReporting.NetConnectSection netReportSection = new BackupReporting.NetConnectSection();

                ArrayList connectList = new ArrayList();
                int errors = 0;
                foreach (GlobalSelections.NetworkPath np in GetNetworkPaths())
                {
                    // Each distinct UNCPath is handled once. connectList records a path whether
                    // its connection succeeded or failed.
                    if (!connectList.Contains(np.UNCPath))
                    {
                        int connectResult = 0;
                        string connectErrorMessage = string.Empty;

                        // perform connection only if the UNCPath does not exists
                        if (!Directory.Exists(np.UNCPath) && !File.Exists(np.UNCPath))
                        {
                            // NetUse is attempted only when the path is not already reachable; a
                            // reachable path keeps result 0 and counts as successful.
                            connectResult = np.NetUse();
                            connectErrorMessage = GlobalSelections.Security.GetErrorMessage(connectResult); // error message
                        }

                        // check existence again after 'NetUse' 
                        {
                            // A failure is checked again. For example, NetUse returns a nonzero
                            // code but the path now exists, so the result is reset to 0 and the
                            // path is reported as successful.
                            if (connectResult != 0)
                            {
                                if (Directory.Exists(np.UNCPath) || File.Exists(np.UNCPath))
                                {
                                    connectResult = 0;
                                    connectErrorMessage = string.Empty;
                                }
                            }
                        }

                        if (connectResult == 0)
                        {
                            netReportSection.AddSuccessful(np.UNCPath);
                        }
                        else
                        {
                            ++errors;
                            netReportSection.AddUnsuccessful(np.UNCPath);

                            LogError(ErrorLevel.Critical, LogCategory.ErrorConnectingNetworkLogins, string.Format(lsError0ConnectingTo12,
                                connectResult,
                                np,
                                connectErrorMessage)
                                );
                        }

                        connectList.Add(np.UNCPath);
                    }
                }

                // Any failure ends the step as Error with MajorWarnings. Setup still does not
                // abort here; only the selection check sets abort.
                if (errors > 0)
                {
                    activityConnect.End(ActivityStatus.Error);
                    netReportSection.Status = BackupReporting.BackupReportStatus.MajorWarnings;
                }
                else
                {
                    activityConnect.End(ActivityStatus.Success);
                    netReportSection.Status = BackupReporting.BackupReportStatus.Success;
                }

                // The section is reported even when every connection succeeded.
                AddReportSection((BackupReporting.BackupReportSection)netReportSection);
            }
            catch (Exception ex)
            {
                LogUnhandledException("ConnectNetworkLogins", ex);

                // An unexpected exception ends the step as Error and adds an exception section,
                // but it leaves abort unchanged.
                activityConnect.End(ActivityStatus.Error); // report error
                BackupReporting.ExceptionSection exceptionsSection = new BackupReporting.ExceptionSection();
                exceptionsSection.AddException(BackupReporting.BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                AddReportSection(exceptionsSection);
            }
        }
        /// <summary>
        /// Tests one selection source and accumulates into the caller's totals. Sources without
        /// active selections are skipped and add no progress. This method only raises status to
        /// Warning; Error is set by the caller.
        /// </summary>
        private static void TestRuntimeSelection(
            BackupSelections.ISelectionsBase selection,
            ActivityProgressive activity,
            BackupReporting.SelectionCheckSection selectionCheck,
            ref bool includeSection,
            ref int validSelectionCount,
            ref ActivityStatus status)
        {
            if (selection.HasActiveSelections)
            {
                // test runtime selections
                BackupReporting.BackupCondition[] testConditions;
                selection.TestRuntimeSelections(out testConditions);

                // valid selections
                validSelectionCount += selection.ValidRuntimeSelections.Count;

                //invalid selections
                foreach (BackupSelections.IBackupSelection isl in selection.InvalidRuntimeSelections)
                {
                    string path = isl.ToString();
                    selectionCheck.AddUnsuccessful(path);

                    // Any invalid selection makes the section worth reporting.
                    includeSection = true;
                    status = ActivityStatus.Warning;
                }

                // conditions
                if ((testConditions != null) && (testConditions.Length > 0))
                {
                    selectionCheck.AddConditions(testConditions);

                    includeSection = true;
                    status = ActivityStatus.Warning;
                }

                activity.CurrentProgress = activity.CurrentProgress + 1;
            }
        }
        /// <summary>
        /// abort is both input and output. If it comes in true, the step ends Cancelled with no
        /// report. It is set to true when no valid selection exists or an exception occurs.
        /// </summary>
        protected void TestRuntimeSelections(ref bool abort)
        {
            ActivityProgressive activitySelections = bn[lsTestSelectionsKey] as ActivityProgressive;

            try
            {
                activitySelections.Start();

                if (abort)
                {
                    activitySelections.End(ActivityStatus.Cancelled);
                    return;
                }

                // Reset so each run starts counting from zero.
                activitySelections.CurrentProgress = 0;

                BackupReporting.SelectionCheckSection selectionCheck = new BackupReporting.SelectionCheckSection();
                bool includeSection = false;
                int validSelectionCount = 0;
                ActivityStatus status = ActivityStatus.Success;

                // test selections from the collection
                if (selections != null)
                {
                    foreach (BackupSelections.ISelectionsBase selection in selections)
                        TestRuntimeSelection(selection, activitySelections, selectionCheck, ref includeSection, ref validSelectionCount, ref status);
                }

                // engine may also provide extra selections
                if (engine is BackupSelections.ISelectionsBase)
                    TestRuntimeSelection((BackupSelections.ISelectionsBase)engine, activitySelections, selectionCheck, ref includeSection, ref validSelectionCount, ref status);

                // findal check
                if (validSelectionCount == 0)
                {
                    selectionCheck.AddCondition(new BackupReporting.BackupCondition(BackupReporting.BackupConditionSeverity.Critical, BackupReporting.BackupConditionEnum.NO_VALID_SELECTIONS_TO_BACKUP, "No valid selections are available to backup", "TestRuntimeSelections"));
                    status = ActivityStatus.Error;

                    includeSection = true;
                    abort = true;
                }

                // add report section
                if (includeSection)
                    AddReportSection(selectionCheck);

                //////////////////////            
                // end
                //////////////////////
                activitySelections.End(status);
            }
            catch (Exception ex)
            {
                LogUnhandledException("TestRuntimeSelections", ex);

                activitySelections.End(ActivityStatus.Error); // report error
                BackupReporting.ExceptionSection exceptionsSection = new BackupReporting.ExceptionSection();
                exceptionsSection.AddException(BackupReporting.BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                AddReportSection(exceptionsSection);

                // An exception during the check also stops the engine from running normally.
                abort = true;
            }
        }

        // 2) Execute Main Job
        protected virtual bool ExecuteMain(bool abort)
        {
            return RunEngineWorkflow(abort);
        }
        /// <summary>
        /// Returns whether the engine's main work succeeded.
        /// </summary>
        protected bool RunEngineWorkflow(bool abort)
        {
            try
            {
                // beta check  
                if (WelmeVio.Licensing.BetaVersion.Instance.IsBetaExpired)
                {
                    BackupReporting.ExceptionSection exceptionSection = new BackupReporting.ExceptionSection();
                    exceptionSection.AddCondition(new BackupReporting.BackupCondition(BackupReporting.BackupConditionSeverity.UltraCritical, BackupReporting.BackupConditionEnum.BETA_VERSION_EXPIRED, string.Empty, string.Empty));
                    AddReportSection(exceptionSection);

                    return false;
                }

                engine.ExecuteWorkflow(abort);
                // Success means any status other than Errors, Cancelled or Unknown; a run that
                // ends with warnings counts as successful.
                return engine.Status != BackupReporting.BackupReportStatus.Errors && engine.Status != BackupReporting.BackupReportStatus.Cancelled && engine.Status != BackupReporting.BackupReportStatus.Unknown;
            }
            catch (Exception ex)
            {
                LogUnhandledException("RunEngineWorkflow", ex);

                BackupReporting.ExceptionSection exceptionsSection = new BackupReporting.ExceptionSection();
                exceptionsSection.AddException(BackupReporting.BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                AddReportSection(exceptionsSection);

                return false;
            }
            finally
            {
                // Runs on every path, including the beta-expired return and the exception branch.
                // The engine's sections therefore come after any section added above.
                foreach (BackupReporting.BackupReportSection section in engine.BackupReportSections)
                    AddReportSection(section);
            }
        }

        // 3) Execute Tear Down
        protected virtual void ExecuteTearDown(bool abort, bool mainSuccess)
        {
            // abort and mainSuccess are not used here; disconnecting is attempted whenever network
            // paths exist.
            DisconnectNetworkLogins();
        }
        protected void DisconnectNetworkLogins()
        {
            if (!PerformConnectAndDisconnect)
                return;

            Activity activityDisconnect = bn[lsDisconnectKey];

            try
            {
                activityDisconnect.Start();

                BackupReporting.NetDisconnectSection netReportSection = new BackupReporting.NetDisconnectSection();
                bool foundErrors = false;

                ArrayList disconnectList = new ArrayList();
                // Disconnect is attempted on each distinct path, whether its connection succeeded,
                // failed or was skipped because the path was already reachable.
                foreach (GlobalSelections.NetworkPath np in GetNetworkPaths())
                {
                    if (!disconnectList.Contains(np.UNCPath))
                    {
                        int disconnectResult = 0;
                        string connectErrorMessage = string.Empty;

                        disconnectResult = np.NetDisconnect();
                        connectErrorMessage = GlobalSelections.Security.GetErrorMessage(disconnectResult); // error message

                        if (disconnectResult == 0)
                        {
                            netReportSection.AddSuccessful(np.UNCPath);
                        }
                        else
                        {
                            foundErrors = true;
                            netReportSection.AddUnsuccessful(np.UNCPath);
                            // A failed disconnect is recorded with only Information severity and
                            // logged as a Warning.
                            netReportSection.AddCondition(new BackupReporting.BackupCondition(BackupReporting.BackupConditionSeverity.Information, BackupReporting.BackupConditionEnum.NETWORK_DISCONNECT_FAILED, np.UNCPath, "Executor DisconnectNetworkLogins"));

                            LogError(ErrorLevel.Warning, LogCategory.ErrorDisconnectingNetworkLogins, string.Format(lsError0DisconnectingFrom12,
                                disconnectResult,
                                np,
                                connectErrorMessage)
                                );
                        }

                        disconnectList.Add(np.UNCPath);
                    }
                }

                // Both branches end the step as Success, so disconnect failures never change the
                // activity's outcome.
                if (foundErrors)
                {
                    activityDisconnect.End(ActivityStatus.Success);
                    netReportSection.Status = BackupReporting.BackupReportStatus.Success;
                }
                else
                {
                    activityDisconnect.End(ActivityStatus.Success);
                    netReportSection.Status = BackupReporting.BackupReportStatus.Success;
                }
            }
            catch (Exception ex)
            {
                LogUnhandledException("DisconnectNetworkLogins", ex);

                activityDisconnect.End(ActivityStatus.Error); // report error
                BackupReporting.ExceptionSection exceptionsSection = new BackupReporting.ExceptionSection();
                exceptionsSection.AddException(BackupReporting.BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, ex);
                AddReportSection(exceptionsSection);
            }
        }

        // 4) Handle Exceptions during the execution
        protected virtual void HandleExecuteException(Exception e)
        {
            try
            {
                // Ends the whole root activity as Error. Any error raised while doing so is
                // swallowed, so Run still reaches its finally block.
                LogUnhandledException("HandleExecuteException", e);

                // end the main activity with error flag
                this.bn.End(ActivityStatus.Error);
            }
            catch
            {
                // ignore errors
            }
        }

        // 5) What to do finally 
        protected virtual void ExecuteFinally()
        {
            // Logged at the end of every Run, even after an exception.
            LogEvent(EventLevel.Info, "Executor completed");
        }
        #endregion

        // convenience method to get network paths together
        protected GlobalSelections.NetworkPath[] GetNetworkPaths()
        {
            // Selection paths come first, then destination paths. Duplicates are kept, and callers
            // skip repeated UNCPaths. Only sources that implement IHasNetworkPaths contribute.
            ArrayList bases = new ArrayList();
            if (selections != null)
            foreach (BackupSelections.BackupSelectionsBase selection in selections.GetSelections())
                if (selection is IHasNetworkPaths)
                    bases.AddRange(((IHasNetworkPaths)selection).GetNetworkPaths());

            if (destination is IHasNetworkPaths)
                bases.AddRange(((IHasNetworkPaths)destination).GetNetworkPaths());

            return (GlobalSelections.NetworkPath[])bases.ToArray(typeof(GlobalSelections.NetworkPath));
        }

        #region Parallel or Asynchronous equivalent method

        public void RunAsync()
        {
            // A new worker replaces the field on each call. RunAsync returns at once, and Run
            // executes on the worker.
            backgroundWorker = new IDesign.Threading.BackgroundWorker();
            backgroundWorker.DoWork += new IDesign.Threading.DoWorkEventHandler(this.bgw_DoWork);
            backgroundWorker.RunWorkerAsync();

            LogDebug("Execution worker started in background");
        }
        private void bgw_DoWork (object sender, IDesign.Threading.DoWorkEventArgs args)
        {
            Run();
        }

        #endregion
        #region Abstract and Other Support Functions

        /// <summary>
        /// Subclass hooks. CreateActivity is called once in Initialize, and FinaliseActivity is
        /// called after every step has been added. PreExecute and PostExecute bracket Execute
        /// inside Run. AddReportSection receives every section produced during the run.
        /// </summary>
        protected abstract ActivityCollection CreateActivity();
        protected abstract void FinaliseActivity();
        protected abstract bool PreExecute();
        protected abstract void PostExecute();
        protected abstract void AddReportSection(BackupReporting.BackupReportSection section);

        #endregion
    }
}
