/*
 * Runs one backup job execution from start to finish and reports on it. The hook overrides share a
 * BackupReport and the BackupJobExecution. Initialize starts the report and holds back any setup
 * exception. PreExecute fills the report in and turns that exception into a report condition.
 * ExecuteSetup connects network logins, runs the pre-job script and tests selections.
 * ExecuteTearDown runs the post-job script, disconnects, writes the reports, the database record
 * and a CSV line. ExecuteFinally marks the execution Completed and raises ExecutionComplete. The
 * runPreScript and runPostScript flags are set while steps are added and read when they run, so
 * the Add* methods must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using IDesign.Helpers;

using WelmeVio.Activities;
using WelmeVio.Activities.RemoteWrappers;

using WelmeVio.BA.BackupEngines;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupReporting.ReportCache;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;

using WelmeVio.BA.CryptoSafeGuard;

using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Runtime.Remoting.Lifetime;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Traverser;

using Path = WelmeVio.Traverser.Path;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.Executor
{
	[Serializable]
	[SettingContextAttribute("Dynamic text used when running a job, includes activity descriptions for running scripts, shown in the monitor",
																"MC_tm_mo_ntrun_w_sql.jpg")]
	public class Executor : ExecutorBase, ISynchronizeInvoke
	{
		#region properties

		/// <summary>
		/// The static fields below are localized through StaticSettings.Load in the static
		/// constructor. lsPreScript, lsPostScript and lsGenerateReportsActivityKey also act as keys
		/// into g, both when activities are added and when RunPreScript, RunPostScript and
		/// GenerateReports look them up.
		/// </summary>
		[LocalizedSetting]
		public static string lsPreScript = "PreScript";

		[LocalizedSetting]
		public static string lsPrejobScript = "Pre-job script";

		[LocalizedSetting]
		public static string lsPostScript = "PostScript";

		[LocalizedSetting]
		public static string lsGenerateReportsActivityKey = "GenerateReports";

		[LocalizedSetting]
		public static string lsGenerateReportsActivityDescription = "Generate reports";

		[LocalizedSetting]
		public static string lsPostjobScript = "Post-job script";

		/// <summary>
		/// Takes two placeholders, as the verification attribute requires. CreateActivity fills {0}
		/// with the job name and {1} with the current time in "g" format, giving for example
		/// "Nightly (short date and time)".
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		public static string lsActivityNameFormat = "{0} ({1})";

		[LocalizedSetting]
		public static string lsErrorDuringExecution = "Error during execution";

		[LocalizedSetting]
		public static string lsErrorRunningPrescript = "Error running prescript";

		[LocalizedSetting]
		public static string lsErrorRunningPostscript = "Error running postscript";

		[LocalizedSetting]
		public static string lsErrorGeneratingReports = "The executor failed to generate the reports. " +
																									"The service will attempt generate these if necessary at a later time.";

		[LocalizedSetting]
		public static string lsExecutorAsIReportsProviderErrorWrongKey = "Executor can't generate a report for a job other than the one it just ran";

		/// <summary>
		/// Copied from execution.Key. It serves as the key of every BackupReport this executor
		/// creates and of the server-side activity.
		/// </summary>
		private string executionKey;

		private BackupJobExecution execution;

		/// <summary>
		/// Set by AddPreScript and AddPostScript while the activity steps are built. Left at false,
		/// the matching Run method returns at once, even if a script exists.
		/// </summary>
		private bool runPreScript;
		private bool runPostScript;

		/// <summary>
		/// Created and started in Initialize. From PreExecute on it is also execution.BackupReport,
		/// so AddReportSection writes into it.
		/// </summary>
		private BackupReport report;

		/// <summary>
		/// Target of the ISynchronizeInvoke members; every call is forwarded unchanged.
		/// </summary>
		private ISynchronizeInvoke synchronizeInvoke;

		/// <summary>
		/// Holds what base.Initialize threw, so that Initialize never throws. PreExecute later
		/// turns it into a report condition.
		/// </summary>
		private Exception initializeException;

		#endregion

		#region events

		/// <summary>
		/// Not serialized, so subscribers are never carried along when the executor is serialized.
		/// </summary>
		[field: NonSerialized]
		public event ExecutionCompleteEventHandler ExecutionComplete;

		#endregion

		#region constructors

		/// <summary>
		/// Every base argument is read from the execution, so the execution must be fully loaded
		/// before construction.
		/// </summary>
		public Executor(BackupJobExecution execution, ISynchronizeInvoke synchronizeInvoke)
			 : base(execution.RuntimeInstance, execution.BackupDestination, execution.GenericMedium,
												execution.BackupEngine, execution.Selections, execution.OpenFileSettings,
												execution.JobKey, execution.JobName, execution.JobSequence)
		{
			this.executionKey = execution.Key;
			this.execution = execution;

			this.synchronizeInvoke = synchronizeInvoke;
		}

		#endregion

		#region private and protected methods

		/// <summary>
		/// Loads the localized values into the static ls fields before any instance uses them.
		/// </summary>
		static Executor()
		{
			StaticSettings.Load(typeof(Executor));
		}

		/// <summary>
		/// Records a failure to get the system mutex. A new report with one critical condition is
		/// set on the execution first, because AddReportSection writes to execution.BackupReport.
		/// ExecuteFinally still runs in every case, so the execution is marked Completed and
		/// listeners are told. A failure in either stage is logged and not thrown.
		/// </summary>
		public void HandleSystemMutexError()
		{
			try
			{
				ExceptionSection section = new ExceptionSection();
				section.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_UNABLE_TO_ACQUIRE_MUTEX,string.Empty,string.Empty));
				this.execution.BackupReport = new BackupReport(this.executionKey);
				this.AddReportSection(section);
				this.execution.PopulateSkeletonReport(this.execution.BackupReport);
			}
			catch (Exception ex)
			{
				base.LogError(ErrorLevel.Error, "", "HandleSystemMutexError", ex,
												string.Format("Failed to log system mutex error in report for job {0}", this.jobKey));
			}
			finally
			{
				try
				{
					this.ExecuteFinally();
				}
				catch (Exception ex)
				{
					base.LogError(ErrorLevel.Error, "", "HandleSystemMutexError", ex,
													string.Format("Failed to finalise execution for job {0}", this.jobKey));
				}
			}
		}

		/// <summary>
		/// An ImageSection whose Log is null or whitespace is not added as a section. Its
		/// conditions are merged into the report, and its status replaces the report status when it
		/// compares greater. Every other section, and an image section with a log, is simply added.
		/// </summary>
		protected override void AddReportSection(BackupReportSection section)
		{
			bool addNormally = true;
			ImageSection imageSection = section as ImageSection;
			if (imageSection != null)
			{
				if (StringHelper.IsNullOrWhiteSpace(imageSection.Log))
				{
					addNormally = false;

					if (imageSection.Conditions.Any<BackupCondition>())
					{
						this.execution.BackupReport.AddConditions(imageSection.Conditions);
					}

					if (imageSection.Status > this.execution.BackupReport.Status)
					{
						this.execution.BackupReport.Status = imageSection.Status;
					}
				}
			}

			if (addNormally)
			{
				this.execution.BackupReport.Add(section);
			}
		}

		/// <summary>
		/// Records the executor process id and starts the report at the runtime start time. The
		/// base initialization runs only after that, so a report exists even when it fails.
		/// </summary>
		public override void Initialize()
		{
			this.execution.ExecutorProcessId = Process.GetCurrentProcess().Id;

			// start the report immediately
			this.report = new BackupReport(this.executionKey);
			this.report.Start(this.runtimeInstance.StartTime);

			// try to initialize, catching exceptions
			try
			{
				base.Initialize();
				this.initializeException = null;
			}
			catch (Exception ex)
			{
				this.initializeException = ex;
			}

			// Runs whether or not base.Initialize threw. The execution is saved as Started either
			// way, and a failure shows up only in PreExecute.
			this.execution.CurrentStatus = BackupExecutionStatus.Started;
			this.execution.SaveSettings();
		}

		protected override void SetupDictionaryProviders()
		{
			this.dictionary.RegisterDictionaryClient(this.execution, true);

			base.SetupDictionaryProviders();
		}

		/// <summary>
		/// Runs after the base consumers, so the two scripts and the report get dictionary values
		/// in addition to the base set.
		/// </summary>
		protected override void SetupDictionaryConsumers()
		{
			base.SetupDictionaryConsumers();

			this.dictionary.RegisterDictionaryClient(this.execution.PreBackupScript);
			this.dictionary.RegisterDictionaryClient(this.execution.PostBackupScript);
			this.dictionary.RegisterDictionaryClient(this.report);
		}

		protected override ActivityCollection CreateActivity()
		{
			DateTime now = DateTimeEx.Now;
			// Uses executionKey as the activity key and lsActivityNameFormat, with the job name
			// and the current time, as its display name.
			return FlexibleBADaemonProxy.Instance.Activities.CreateServerSideActivity(this.executionKey,
																																								string.Format(lsActivityNameFormat,
																																																this.jobName,
																																																now.ToString("g",
																																																						 CultureInfo.
																																																								CurrentCulture)));
		}

		/// <summary>
		/// Added in the same order in which ExecuteSetup performs them: connect, pre-job script,
		/// then selection test.
		/// </summary>
		protected override void AddSetupSteps()
		{
			this.AddConnectStep();
			this.AddPreScript();
			this.AddTestSelectionsStep();
		}

		protected void AddPreScript()
		{
			this.runPreScript = this.execution.PreBackupScript != null && this.execution.PreBackupScript.ScriptPopulated;

			if (this.runPreScript)
			{
				this.g.AddActivityAtomic(lsPreScript, lsPrejobScript);
			}
		}

		/// <summary>
		/// Added in the same order in which ExecuteTearDown performs them: post-job script,
		/// disconnect, then report generation.
		/// </summary>
		protected override void AddTeardownSteps()
		{
			this.AddPostScript();
			this.AddDisconnectStep();
			this.AddGenerateReportsStep();
		}

		protected void AddPostScript()
		{
			this.runPostScript = this.execution.PostBackupScript != null && this.execution.PostBackupScript.ScriptPopulated;

			if (this.runPostScript)
			{
				this.g.AddActivityAtomic(lsPostScript, lsPostjobScript);
			}
		}

		protected void AddGenerateReportsStep()
		{
			this.g.AddActivityAtomic(lsGenerateReportsActivityKey, lsGenerateReportsActivityDescription);
		}

		protected override void FinaliseActivity()
		{
			FlexibleBADaemonProxy.Instance.Activities.AddActivity(this.g);
		}

		protected override bool PreExecute()
		{
			// start the global activity
			if (this.g != null)
			{
				this.g.Start(this.runtimeInstance.StartTime);
			}

			// setup context
			this.execution.SetupContext();

			// populate report
			this.execution.PopulateSkeletonReport(this.report);
			this.report.Start(this.runtimeInstance.StartTime);

			// From here on, sections added through AddReportSection land in this report.
			this.execution.BackupReport = this.report;

			// save settings
			this.execution.SaveSettings();

			// throw exception if it occurred during initialize
			if (this.initializeException != null)
			{
				// if init exception was a condition, make conditions.
				BackupConditionException backupCondException = FindBackupConditionException(this.initializeException);
				// The condition is searched for along the InnerException chain, so a
				// BackupConditionException wrapped inside other exceptions keeps its own severity
				// and code. If none is found, the failure is recorded as a critical unhandled
				// executor exception.
				if (backupCondException != null)
				{
					this.report.AddCondition(new BackupCondition(backupCondException.Severity, backupCondException.Condition, this.initializeException.ToString(), "Initialise failure"));
				}
				else
				{
					this.report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical,
															BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR,
															this.initializeException.ToString(),
															"Initialise failure"));
				}

				// Tells the caller that initialization failed; the reason is already recorded in
				// the report.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the outermost BackupConditionException in the chain, or null when the chain
		/// holds none or ex is null.
		/// </summary>
		private static BackupConditionException FindBackupConditionException(Exception ex)
		{
			while (ex != null)
			{
				BackupConditionException backupCondEx = ex as BackupConditionException;
				if (backupCondEx != null)
				{
					return backupCondEx;
				}

				ex = ex.InnerException;
			}

			return null;
		}

		/// <summary>
		/// Every step runs even after an earlier one fails, because the bool |= does not
		/// short-circuit. For example, if the logins fail, abort becomes true but the pre-job
		/// script still runs, and TestRuntimeSelections may also set abort through ref.
		/// </summary>
		protected override bool ExecuteSetup()
		{
			bool abort = !this.ConnectNetworkLogins();
			abort |= !this.RunPreScript(this.report);
			this.TestRuntimeSelections(ref abort);
			return !abort;
		}

		private bool RunPreScript(BackupReport report)
		{
			if (!this.runPreScript)
			{
				return true;
			}

			Activity activity = this.g[lsPreScript];
			activity.Start();

			ScriptingSection section;

			// The protector is stopped only when it was running, and the finally block restarts it
			// even if the script throws.
			bool wasProtected = ProtectorHelper.Started;
			try
			{
				// stop short protector - script may mount user selected drive
				if (wasProtected)
				{
					ProtectorHelper.StopBackupProtector();
				}

				section = this.execution.PreBackupScript.Execute();
			}
			finally
			{
				if (wasProtected)
				{
					ProtectorHelper.StartBackupProtector();
				}
			}

			activity.End(BackupEngine.GetActivityStatusForReport(section), default(DateTime));

			this.AddReportSection(section);

			// allow delay to free up the DVD drive after the script completes
			int afterDelaySec = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "ExecutorPreScriptAfterDelaySeconds", 10);
			if (afterDelaySec > 0)
			{
				Thread.Sleep(afterDelaySec * 1000);
			}

			// Fails setup only when the script section was Skipped and the script's error level
			// counts as abort-on-error. Any other status, or a non-aborting level, lets the job
			// continue.
			return section.Status != BackupReportStatus.Skipped || !Script.IsAbortOnError(this.execution.PreBackupScript.ScriptErrorLevel);
		}

		protected override DateTime ExecuteTearDown(bool abort, bool mainSuccess)
		{
			// The skipped flag is copied only after a successful main phase. The VSS writer
			// failure flag below is copied in every case.
			if (mainSuccess)
			{
				// update skipped status to execution object - for use with SendAlert
				this.execution.IsBackupSkipped = this.engine.IsBackupSkipped;
			}
			this.execution.HasVssWriterFailures = this.engine.HasVssWriterFailures;

			this.RunPostScript(abort, mainSuccess);

			this.DisconnectNetworkLogins();

			DateTime endDateTime;
			try
			{
				// GenerateReports catches its own errors, so this fallback to the current time
				// covers only failures that escape it.
				endDateTime = this.GenerateReports();
			}
			catch (Exception ex)
			{
				endDateTime = DateTimeEx.Now;
				base.LogError(ErrorLevel.Error, LogCategory.ErrorGeneratingReports, lsErrorGeneratingReports, ex);
			}

			// The database record is written only when Software.Instance.IsKamino is true. A
			// failure is logged and teardown goes on.
			if (Software.Software.Instance.IsKamino)
			{
				try
				{
					this.AddToDatabase();
				}
				catch (Exception ex)
				{
					base.LogError(ErrorLevel.Error, LogCategory.ErrorAddingToDatabase, "Error adding backup execution to database", ex);
				}
			}

			// Runs last, whatever happened before it. It swallows its own errors.
			this.WriteRunLogCsv();
			return endDateTime;
		}

		/// <summary>
		/// A job counts as full system when its SystemSelections has BareMetal or
		/// BackupEntireSystem set. The storage name comes from the destination path, or DisplayPath
		/// for Cloud_AWS. It falls back to the engine's StorageName when the destination has no
		/// path interface or the path is null.
		/// </summary>
		private void AddToDatabase()
		{
			var systemSelections = this.selections.GetSelection<SystemSelections>();
			bool isFullSystem = false;
			if (systemSelections != null)
			{
				isFullSystem = systemSelections.BareMetal || systemSelections.BackupEntireSystem;
			}

			IBackupDestinationWithDestinationPath destinationWithPath = this.destination as IBackupDestinationWithDestinationPath;
			string storageName = (this.engine as IKnowStorageName)?.StorageName;

			if (this.destination.DestinationType == DestinationType.Cloud_AWS)
			{
				storageName = destinationWithPath?.DisplayPath ?? storageName;
			}
			else
			{
				storageName = destinationWithPath?.DestinationPath ?? storageName;
			}

			string catalogueLogicalPath = string.Empty;

			IEnumerable<Path> cataloguePath = this.engine.CataloguePath;

			// Only the last catalogue path is kept. catalogueLogicalPath stays empty when the
			// engine returns no paths.
			foreach (Path path in cataloguePath)
			{
				catalogueLogicalPath = path.LogicalPath;
			}

			BackupDatabaseHelper.AddToDatabase(this.executionKey,
																				 this.jobName,
																				 this.report.StartDateTime,
																				 this.report.EndDateTime,
																				 this.report.Status,
																				 catalogueLogicalPath,
																				 isFullSystem,
																				 this.report.Conditions,
																				 (this.engine as IKnowProtectedVolumes)?.ProtectedVolumes ?? new List<string>(),
																				 this.destination.DestinationType,
																				 storageName,
																				 this.runtimeInstance.BackupLabel,
																				 this.destination.DestinationId.ToString(),
																				 this.report.GetSections<MediaUsageSection>().FirstOrDefault(),
																				 this.engine.BackupEngineType
																				);
		}

		/// <summary>
		/// The report is ended and its open-file copy section updated before the script runs. The
		/// combined status starts at Success and is folded through GetOverallStatus once per
		/// returned section.
		/// </summary>
		private void RunPostScript(bool abort, bool success)
		{
			if (!this.runPostScript)
			{
				return;
			}

			Activity activity = this.g[lsPostScript];
			activity.Start();

			this.report.End(default(DateTime));
			this.report.UpdateOpenFileCopySection();
			this.report.GetReplaceableVariables();

			ScriptingSection[] sections;

			bool wasProtected = ProtectorHelper.Started;
			try
			{
				// stop short protector - script may mount user selected drive
				if (wasProtected)
				{
					ProtectorHelper.StopBackupProtector();
				}

				sections = this.execution.PostBackupScript.Execute(success);
			}
			finally
			{
				if (wasProtected)
				{
					ProtectorHelper.StartBackupProtector();
				}
			}

			var sectionsStatus = BackupReportStatus.Success;
			foreach (var section in sections)
			{
				sectionsStatus = BackupReportSection.GetOverallStatus(sectionsStatus, new[] { section.Status });
				this.AddReportSection(section);
			}

			activity.End(BackupEngine.GetActivityStatusForReport(sectionsStatus), default(DateTime));
		}

		/// <summary>
		/// The activity is ended in finally, so it closes even on failure. If an exception comes
		/// before endTime is set, the method returns default(DateTime).
		/// </summary>
		private DateTime GenerateReports()
		{
			Activity generateReportsActivity = this.g[lsGenerateReportsActivityKey];
			DateTime endTime;
			endTime = default(DateTime);
			try
			{
				generateReportsActivity.Start();

				// Update CryptoSafeGuardVersion in browsing details
				this.engine?.UpdateCryptoSafeGuardVersion();

				// destination
				if (!this.destination.Actions.SupportsDestinationCheck)
				{
					// Destinations without a destination check are described by ToString(). Others
					// use UI_Detail with a ":" separator, and only when UI_Detail is non-empty.
					this.report.UpdateDestinationDetail(this.destination.ToString());
				}
				else if (!string.IsNullOrEmpty(this.destination.UI_Detail))
				{
					this.report.DestinationSeparateChar = ":";
					this.report.UpdateDestinationDetail(this.destination.UI_Detail);
				}

				// backup method
				this.report.BackupMethod = LocalizedEnums.ToString(this.runtimeInstance.Method);

				// need to end the report before we end the activity, this gets rid of remaining logs
				endTime = DateTimeEx.Now;
				this.report.End(endTime);

				// must finalise report before writing it to log files
				this.report.FinaliseReport();

				// write html files
				HtmlReportCache reportCache = new HtmlReportCache(new SingleReportProvider(this.report));
				reportCache.GenerateHtmlReports(this.report.Key);
			}
			catch (Exception ex)
			{
				base.LogError(ErrorLevel.Error, LogCategory.ErrorGeneratingReports, lsErrorGeneratingReports, ex);
			}
			finally
			{
				generateReportsActivity.End(ActivityStatus.Warning, endTime);
			}

			return endTime;
		}

		/// <summary>
		/// Appends one line to Job_{jobKey}.csv in the logs folder: path, start date, start time,
		/// label, duration and status. Hours are whole total hours, and minutes and seconds are not
		/// padded. For example, 26 h 3 min 5 s is written as "26:3:5". Any I/O error is dropped.
		/// </summary>
		private void WriteRunLogCsv()
		{
			try
			{
				using (StreamWriter writer = new StreamWriter(String.Format(System.IO.Path.Combine(BasicPreferences.GetInstance().LogsPath, "Job_{0}.csv"),
																										this.jobKey), true))
				{
					var backupLabel = this.report.BackupLabel;
					var backupPath = this.runtimeInstance.BackupPath;
					var startDateTime = this.report.StartDateTime;
					var duration = this.report.Duration;
					var status = this.report.Status;

					var backupInfo = $"{backupPath},{startDateTime.ToShortDateString()},{startDateTime.ToShortTimeString()},{backupLabel},{(int)duration.TotalHours}:{duration.Minutes}:{duration.Seconds},{status}";
					writer.WriteLine(backupInfo);
				}
			}
			catch
			{
				// noop
			}
		}

		protected override void PostExecute(DateTime endDateTime)
		{
			// g is null-checked here, so a missing global activity skips both its end status and
			// the unregistering.
			if (this.g != null)
			{
				// set appropriate status state/status and syncronously save/broadcast
				this.g.End(BackupEngine.GetActivityStatusForReport(this.report),
															 endDateTime);

				// unregister the remote wrapper after we've sent the final message
				// want to make sure that we do this before we set the current status to completed
				Activity finalActivity = this.g;
				// The sponsorship is unregistered after the final End message is sent and before
				// ExecuteFinally sets the Completed status.
				if (finalActivity is IRemoteActivityWrapper)
				{
					SponsorshipManager.UnregisterIfClientCares(((IRemoteActivityWrapper)finalActivity).WrappedActivity);
				}
			}
		}

		/// <summary>
		/// Sets Completed, then saves, so listeners see the saved state. When the registry flag
		/// TestExecutorProcessTerminate is true, the process is ended at once. ExecutorDone runs
		/// even if saving fails. After it, 100 rounds of a 100 ms sleep plus DoEvents pump messages
		/// for about 10 seconds.
		/// </summary>
		protected override void ExecuteFinally()
		{
			this.execution.CurrentStatus = BackupExecutionStatus.Completed;

			bool testFailFast = ConfigHelper.RegistryOnly.GetPropertyAsBool("", "TestExecutorProcessTerminate", false);
			if (testFailFast)
			{
				Environment.FailFast("TEST: simulating abnormal executor process termination (TestExecutorProcessTerminate)");
			}

			// need to save execution before we notify of completion
			try
			{
				this.execution.SaveSettings();
				base.ExecuteFinally();
			}
			catch (Exception ex)
			{
				base.LogUnhandledException("EEF", ex);
			}
			finally
			{
				this.ExecutorDone();

				for (int i = 100; i > 0; i--)
				{
					Thread.Sleep(100);
					Application.DoEvents();
				}
			}
		}

		private void ExecutorDone()
		{
			try
			{
				// Reports the status at the time of the call, normally Completed as set in
				// ExecuteFinally. Exceptions from listeners are logged, not thrown.
				this.OnExecutionComplete(this.execution.CurrentStatus);
			}
			catch (Exception ex)
			{
				base.LogUnhandledException("EED", ex);
			}
		}

		protected void OnExecutionComplete(BackupExecutionStatus status)
		{
			EventsHelper.UnsafeFireInParallel(this.ExecutionComplete, new object[] { this, new ExecutionCompleteEventArgs(status) });
		}
		#endregion

		#region ISynchronizeInvoke Members

		/// <summary>
		/// Each ISynchronizeInvoke member forwards to the object given to the constructor.
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			return this.synchronizeInvoke.BeginInvoke(method, args);
		}

		public object EndInvoke(IAsyncResult result)
		{
			return this.synchronizeInvoke.EndInvoke(result);
		}

		public object Invoke(Delegate method, object[] args)
		{
			return this.synchronizeInvoke.Invoke(method, args);
		}

		public bool InvokeRequired
		{
			get
			{
				return this.synchronizeInvoke.InvokeRequired;
			}
		}

		#endregion
	}
}
