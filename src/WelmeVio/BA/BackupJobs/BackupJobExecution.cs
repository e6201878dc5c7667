/*
 * Holds one scheduled run of a backup job as a persisted settings record keyed by an execution
 * key. It keeps a snapshot of the job's name, engine, destination, selections, scripts and
 * dependencies, plus runtime fields such as executor process ids, status and the resulting report.
 * Constructors load an existing record from the store, from preloaded section data or from an
 * alternative subdirectory, or build a new one from job parts; Init then backfills a missing
 * creation date. CheckExecution and CheckExecutionIntegrity compare a stored record with the live
 * process table and the OS event log to find runs that died or were left queued or pending, then
 * write a failure report, release dependencies and save. Other members build skeleton reports,
 * derive capability flags from the engine, destination and report sections, and expose replaceable
 * variables and equality based on the key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Threading;

using WelmeVio.Activities;
using Activity = WelmeVio.Activities.Activity;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Collections;
using WelmeVio.Diagnostics;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.BA.Notifications;
using WelmeVio.Software;
using IDesign.Helpers;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Helpers;
using WelmeVio.SupportedApplications;
using WelmeVio.FileCatalogue;
using WelmeVio.Encryption;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// Saved and loaded through SettingsBase as a data section of the encrypted application file
	/// store under the name history. Fields marked Setting take part in that persistence;
	/// NonSetting fields live only in memory.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Data, StoreType.Application_File_Encrypted, @"history", false)]
	public class BackupJobExecution : SettingsBase, IExecutionDictionaryProvider, ILoggable
	{
		/// <summary>
		/// Format for the first line of ToSmallSummary. The verification argument 2 equals the
		/// number of placeholders in the default text set in the static constructor: job name and
		/// schedule time.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(2)]
		private static string lsExecuteTimeFormat;

		/// <summary>
		/// Single-placeholder format for the engine line of ToSmallSummary.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsJobEngineFormat;

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsDestinationFormat;

		/// <summary>
		/// Identity of the execution: Equals, GetHashCode and the == operator compare only this
		/// value. The full constructor builds it from the job key and sequence.
		/// </summary>
		[KeySetting]
		public string Key;

		[Setting]
		private string jobKey;

		[Setting]
		private string jobName;

		[Setting]
		private string jobDescription;

		[Setting]
		private int jobSequence;

		[Setting]
		private BackupJobDependency[] jobDependencies;

		[Setting]
		private RuntimeInstance runtimeInstance;

		[Setting]
		private BackupEngine backupEngine;

		[Setting]
		private BackupDestination backupDestination;

		[Setting]
		private GenericMedium genericMedium;

		[Setting]
		private SelectionsCollection selections;

		[Setting]
		private OpenFileSettings openFileSettings;

		[Setting]
		private ScriptPreBackup preBackupScript;

		[Setting]
		private ScriptPostBackup postBackupScript;

		[Setting]
		private DateTime createDate;

		/// <summary>
		/// Checked before serviceLaunchedProcessId by IsExecutorProcessRunning; zero or a negative
		/// value means no id is recorded.
		/// </summary>
		[Setting]
		private int executorProcessId;

		[Setting]
		private int serviceLaunchedProcessId;

		/// <summary>
		/// An early default, so CheckExecution's ten second grace window does not apply until a
		/// real launch time is assigned.
		/// </summary>
		[Setting]
		private DateTime serviceLaunchedDateTime = new DateTime(666,6,6);

		/// <summary>
		/// Stored as the raw internal status; CurrentStatus wraps it in a BackupExecutionStatus on
		/// every read.
		/// </summary>
		[Setting]
		private BackupJobRuntimeStatus currentStatus;

		[Setting]
		private BackupReport backupReport;

		[Setting]
		private bool isBackupSkipped;

		[Setting]
		private bool hasVssWriterFailures;

		[Setting]
		private bool isReportSent;

		[Setting]
		public int ReportSendRetries;

		[Setting]
		public bool IsReportHidden;

		[Setting]
		public bool IsSummarisedReport;

		/// <summary>
		/// Not persisted. LoadSettings carries it over a reload so the in-memory helper survives
		/// re-reading the record.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private BAExecutorHelper baExecutorInstance;

		#region Execution Dictionary Provider

		/// <summary>
		/// Event sent from variables dictionary provider to populate dictionary. 
		/// </summary>
		[field: NonSerialized]
		public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;

		/// <summary>
		/// When true, GetReplaceableVariables reports BackupJob.sJobName instead of this
		/// execution's own job name.
		/// </summary>
		[NonSetting]
		private bool isExecutionDictionaryInstance = false;

		#endregion

		/// <summary>
		/// The default English formats are assigned before StaticSettings.Load runs for this type,
		/// so any values that load assigns replace them.
		/// </summary>
		static BackupJobExecution()
		{
			lsExecuteTimeFormat = "Starting Job '{0}' for scheduled time: {1}\n\n";
			lsJobEngineFormat = "Job Method: {0}\n";
			lsDestinationFormat = "Destination: {0}\n";
			StaticSettings.Load(typeof(BackupJobExecution));
		}
		
		#region Properties

		/// <summary>
		/// Gets JobKey
		/// </summary>
		public string JobKey 
		{ 
			get { return jobKey; }
		}

		/// <summary>
		/// Gets JobName
		/// </summary>
		public string JobName 
		{ 
			get { return jobName; }
		}
		
		/// <summary>
		/// Gets JobDescription
		/// </summary>
		public string JobDescription 
		{ 
			get { return jobDescription; }
		}

		/// <summary>
		/// Gets JobSequence
		/// </summary>
		public int JobSequence 
		{ 
			get { return jobSequence; }
		}

		/// <summary>
		/// Gets JobDependencies
		/// </summary>
		public BackupJobDependency[] JobDependencies 
		{ 
			get { return jobDependencies; }
		}

		/// <summary>
		/// Gets RuntimeInstance
		/// </summary>
		public RuntimeInstance RuntimeInstance 
		{ 
			get { return runtimeInstance; }
		}

		/// <summary>
		/// Gets BackupEngine
		/// </summary>
		public BackupEngine BackupEngine 
		{ 
			get { return backupEngine; }
		}

		/// <summary>
		/// Gets BackupDestination
		/// </summary>
		public BackupDestination BackupDestination 
		{ 
			get { return backupDestination; }
		}

		/// <summary>
		/// Gets GenericMedium
		/// </summary>
		public GenericMedium GenericMedium 
		{ 
			get { return genericMedium; }
		}

		/// <summary>
		/// Gets Selections.
		/// </summary>
		public SelectionsCollection Selections
		{
			get { return selections; }
		}

		/// <summary>
		/// Gets OpenFileSettings.
		/// </summary>
		public OpenFileSettings OpenFileSettings
		{
			get { return openFileSettings; }
		}

		/// <summary>
		/// Gets PreBackupScript.
		/// </summary>
		public ScriptPreBackup PreBackupScript
		{
			get { return preBackupScript; }
		}

		/// <summary>
		/// Gets PostBackupScript.
		/// </summary>
		public ScriptPostBackup PostBackupScript
		{
			get { return postBackupScript; }
		}

		/// <summary>
		/// Gets CreateDate.
		/// </summary>
		public DateTime CreateDate
		{
			get { return createDate; }
		}

		/// <summary>
		/// Gets ExecutorProcessId.
		/// </summary>
		public int ExecutorProcessId
		{
			get { return executorProcessId; }
			set { executorProcessId = value; }
		}

		/// <summary>
		/// Gets ServiceLaunchedProcessId.
		/// </summary>
		public int ServiceLaunchedProcessId
		{
			get { return serviceLaunchedProcessId; }
			set { serviceLaunchedProcessId = value; }
		}

		/// <summary>
		/// Gets ServiceLaunchedDateTime.
		/// </summary>
		public DateTime ServiceLaunchedDateTime
		{
			get { return serviceLaunchedDateTime; }
			set { serviceLaunchedDateTime = value; }
		}

		/// <summary>
		/// Gets CurrentStatus.
		/// </summary>
		public BackupExecutionStatus CurrentStatus
		{
			// Each read returns a fresh wrapper around the stored internal status.
			get { return new BackupExecutionStatus(currentStatus); }
			set
			{
				// The shared runtime-state timestamp moves only on a real change, so assigning the
				// same status again does not look like new activity.
				if (value.InternalStatus != currentStatus)
				{
					BackupJobRuntimeState.LastExecutionChangedTimestamp = DateTimeEx.Now;
				}
				currentStatus = value.InternalStatus;
			}
		}

		/// <summary>
		/// Gets BackupReport.
		/// </summary>
		public BackupReport BackupReport
		{
			get { return backupReport; }
			set { backupReport = value; }
		}

		public bool IsBackupSkipped
		{
			get { return isBackupSkipped; }
			set { isBackupSkipped = value; }
		}

		public bool HasVssWriterFailures
		{
			get { return hasVssWriterFailures; }
			set { hasVssWriterFailures = value; }
		}

		public bool IsReportSent
		{
			get { return isReportSent; }
			// Latching flag: once true, assigning false through this property has no effect.
			set { if (!isReportSent) { isReportSent = value; } }
		}

		public BAExecutorHelper BAExecutorInstance
		{
			get { return baExecutorInstance; }
			set { baExecutorInstance = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construction used for the EnterpriseBackup service which always loads itself from file
		/// </summary>
		public BackupJobExecution(string executionKey)
		{
			// Reads every persisted field for this key from the store, then backfills the creation
			// date.
			Key = executionKey;
			LoadSettings();
			Init();
		}

		/// <summary>
		/// Construction used for deserialising web services objects
		/// </summary>
		public BackupJobExecution(string executionKey, Hashtable preloadedSectionData)
		{
			Key = executionKey;
			// Loads the old-item field set from section data already in memory instead of reading
			// the store.
			SettingsBase.LoadSettings(this, FieldSetType.OldItems, null, true, preloadedSectionData);
			Init();
		}

		/// <summary>
		/// Construction used for the backup monitor and GUI client
		/// 
		/// Backup monitor displays the executions, but doesn't need to work with jobs so does it this way
		/// </summary>
		public BackupJobExecution(string executionKey, string loadFromAlternativeSubdirectory)
		{
			Key = executionKey;
			LoadSettingsDirectFromFile(loadFromAlternativeSubdirectory);
			Init();
		}

		/// <summary>
		/// Repairs records whose creation date was never set. It uses the runtime instance's
		/// schedule time when there is one. Otherwise it uses today plus JobSequence minutes, so
		/// sequence 5 gives today at 00:05.
		/// </summary>
		private void Init()
		{
			if (createDate == DateTime.MinValue)
			{
				if (runtimeInstance != null)
				{
					createDate = runtimeInstance.ScheduleTime;
				}
				else
				{
					// Repair code for editor submitting non time-stamped CreateDates
					createDate = DateTimeEx.Today.AddMinutes(JobSequence);
				}
			}
		}

		/// <summary>
		/// Deserialized objects skip the constructors, so Init is repeated here to give them the
		/// same creation date repair.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization (sender);
			Init();
		}

		/// <summary>
		/// Builds a new execution from a job's parts. The creation date is set to now, so Init's
		/// repair is not needed and is not called.
		/// </summary>
		public BackupJobExecution(string jobKey, int jobSequence, string jobName, string jobDescription, BackupJobDependency[] jobDependencies,
			RuntimeInstance runtimeInstance, BackupEngine backupEngine, BackupDestination backupDestination, GenericMedium genericMedium, SelectionsCollection Selections, OpenFileSettings openFileSettings, ScriptPreBackup preBackupScript, ScriptPostBackup postBackupScript)
		{
			this.createDate = DateTimeEx.Now;
			this.Key = new ExecutionKey(jobKey, jobSequence).Key;
			this.jobKey = jobKey;
			this.jobName = jobName;
			this.jobDescription = jobDescription;
			this.jobSequence = jobSequence;
			this.jobDependencies = jobDependencies;
			this.runtimeInstance = runtimeInstance;
			this.backupEngine = backupEngine;
			this.backupDestination = backupDestination;
			this.genericMedium = genericMedium;
			this.selections = Selections;
			this.openFileSettings = openFileSettings;
			this.preBackupScript = preBackupScript;
			this.postBackupScript = postBackupScript;
		}

		#endregion

		/// <summary>
		/// Returns true while the execution should be left alone: launched under ten seconds ago,
		/// its process still alive, or still queued. Otherwise it finalises the record as described
		/// below and returns false after saving.
		/// </summary>
		public bool CheckExecution()
		{
			// ignore recently created executions - because they could potentially be queued and ready to go
			try
			{
				if ((DateTimeEx.Now - ServiceLaunchedDateTime) < TimeSpan.FromSeconds(10))
				{
					return true;
				}
			}
			catch{}
			
			if (IsExecutorProcessRunning || IsExecutorQueued)
			{
				return true;
			}

			// Re-reads the stored record so process ids and status written since this object was
			// loaded are seen, then repeats the live checks.
			LoadSettings();

			if (IsExecutorProcessRunning || IsExecutorQueued)
			{
				return true;
			}

			bool FellOver = false;
			// The helper reported that the executor never started. The run is marked Died, and a
			// fresh report gets the helper's failure details.
			if (BAExecutorInstance!= null && BAExecutorInstance.ProcessFailedToStart)
			{
				this.CurrentStatus = BackupExecutionStatus.Died;
				backupReport = new BackupReport(this.Key);
                PopulateSkeletonReport(backupReport);
                BAExecutorInstance.UpdateReportOnFailure(backupReport);

			}
			// True when no report exists, despite the name.
			bool ReportFound = backupReport == null;
			// A record still marked running, or one with no report, is treated as dead. It gets a
			// replacement report with an UltraCritical condition.
			if (CurrentStatus.IsRunning || ReportFound)
			{
				CurrentStatus = BackupExecutionStatus.Died;

				backupReport = new BackupReport(Key);
                PopulateSkeletonReport(backupReport);
				backupReport.OverrideStartAndEndTimes(this.RuntimeInstance.StartTime, this.backupReport.EndDateTime);
				// Without a prior report the reason is fixed as an OS event. Otherwise the event
				// log is searched from the report's start time.
				BackupConditionEnum reason = ReportFound ? BackupConditionEnum.EXECUTOR_TERMINATED_BY_OS_EVENT : GetJobTerminationReason(backupReport.StartDateTime);

				backupReport.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, reason, string.Empty, LogCategory.Category));
              if (Software.Software.Instance.IsKamino)
                {
              AddToDatabase();
               }
				// Ends any activity still open under this key as Cancelled, so it does not stay
				// shown as active.
				Activity activity = ActivityService.GetInstance().FetchActivityByKey(Key);

				if (activity != null)
				{
					WelmeVio.Logging.EventLog.LogDebug("CheckExecution", "Activity aborting" + Key + " Activity status " + CurrentStatus, " IsExecutorRunning: " + IsExecutorProcessRunning + " ExecutorProcessID: " + executorProcessId + "IsExecutorQueued: " + IsExecutorQueued + "  BAExecutorInstance: " + BAExecutorInstance);
					activity.End(ActivityStatus.Cancelled);
				}
				FellOver = true;
			}

			// Every non-null dependency is reset, with FellOver telling it whether this run was
			// finalised as dead here.
			if (JobDependencies != null)
			{
				foreach(BackupJobDependency dependency in JobDependencies)
				{
					if (dependency != null)
					{
						dependency.ResetDependency(this, FellOver);
					}
				}
			}
			SaveSettings();
			return false;
		}

		/// <summary>
		/// Mirrors this failed execution into the backup database. Any exception is logged as a
		/// warning and not rethrown, so a database failure cannot abort CheckExecution.
		/// </summary>
		private void AddToDatabase()
		{
			try
			{
				SystemSelections sys = Selections.GetSelection<SystemSelections>();
				bool baremetal = false;
				if (sys != null)
				{
					// A system selection counts as bare-metal when either its bare-metal or its
					// entire-system option is on.
					baremetal = sys.BareMetal || sys.BackupEntireSystem;
				}

			    // Prefers the destination's path and falls back to the engine's storage name; the
			    // result is null when neither interface applies.
			    string storageFullPath = (this.backupDestination as IBackupDestinationWithDestinationPath)?.DestinationPath ??
			                             (this.backupEngine as IKnowStorageName)?.StorageName;

			    string backupStorageName = storageFullPath;
				string catalogueRootPath = BackupEngine.GetCataloguePath(jobKey, jobSequence.ToString()).LogicalPath;

				IEnumerable<string> dayExecutionHistories = new List<string>();
				BackupDatabaseHelper.AddToDatabase(
					Key, jobName, backupReport.StartDateTime, backupReport.EndDateTime, backupReport.Status, catalogueRootPath, baremetal,
					backupReport.Conditions, dayExecutionHistories, backupDestination.DestinationType, backupStorageName, runtimeInstance.BackupLabel, backupDestination.DestinationId.ToString(),
					backupReport.GetSections<MediaUsageSection>().FirstOrDefault(), backupEngine.BackupEngineType
				);
			}
			catch (Exception ex)
			{
				LogError(ErrorLevel.Warning, "", "Failed adding failed execution to database during initialisation", ex);
			}
		}

		/// <summary>
		/// Returns true when there are no dependencies or every non-null one refreshes
		/// successfully. It stops at the first that fails, so later dependencies are not refreshed.
		/// </summary>
		public bool CheckDependencies(BackupJobRuntimeState runtimeState)
		{
			if (JobDependencies == null)
			{
				return true;
			}
			foreach(BackupJobDependency dependency in JobDependencies)
			{
				if(dependency != null && !dependency.RefreshDependency(runtimeState))
				{
					 return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Registers this execution with each non-null dependency; a null array is a no-op.
		/// </summary>
		public void SetDependencies()
		{
			if (JobDependencies == null)
			{
				return;
			}
			foreach (BackupJobDependency dependency in JobDependencies) 
			{
				if (dependency != null)
				{
					dependency.SetDependency(this);
				}
			}
		}

		/// <summary>
		/// Also returns the names of the matching capabilities, comma separated and in enum value
		/// order. For example, engine bits HyperVVSS plus destination bits ExchangeVSS give
		/// "HyperVVSS,ExchangeVSS" if that is their declaration order.
		/// </summary>
		public BACapabilities GetJobCapabilities(out string jobTypeDesc)
		{
			List<string> jobTypeDescs = new List<string>();
			BACapabilities jobCaps = GetJobCapabilities();
            new List<BACapabilities>((BACapabilities[])Enum.GetValues(typeof(BACapabilities))).ForEach
             (capability =>
             {
                // Lists each enum member sharing at least one bit with the result; None, being
                // zero, never matches.
                if ((jobCaps & capability) != 0)
                {
                    jobTypeDescs.Add(capability.ToString());
                }
             });
			jobTypeDesc = string.Join(",", jobTypeDescs);
			return jobCaps;
		}

		/// <summary>
		/// ORs together bits from the engine type, the destination type and the report's restore
		/// and Hyper-V sections. The engine, destination and report must all be non-null, because
		/// each is dereferenced directly.
		/// </summary>
		public BACapabilities GetJobCapabilities()
		{
			BACapabilities jobCaps = BACapabilities.None;

			//get engine bits
			jobCaps |= this.backupEngine.BackupEngineType.GetBACapabilities();

			//get destination bits
			jobCaps |= this.backupDestination.DestinationType.GetBACapabilities();

			//get report content bits
			foreach (var section in this.backupReport.Sections)
			{
				if (section is RestoreSection restoreSection)
				{
					if (restoreSection.HasHyperVGuests)
					{
						jobCaps |= BACapabilities.HyperVVSS;
					}
					if (restoreSection.HasExchangeDatabases)
					{
						jobCaps |= BACapabilities.ExchangeVSS;
					}
					if (restoreSection.HasSQLDatabases || restoreSection.HasOtherApplications)
					{
						jobCaps |= BACapabilities.OtherVSS;
					}
				}

				if (section is HyperVSection hvSection && hvSection.HasGuestInfos)
				{
					jobCaps |= BACapabilities.HyperVVSS;
				}
			}

			return jobCaps;
		}

		/// <summary>
		/// Fills the descriptive header of a report from this execution's snapshot, with no backup
		/// results. Missing runtime instance, open-file settings, destination or engine simply
		/// leave their fields unset.
		/// </summary>
		public void PopulateSkeletonReport(BackupReport report)
        {
			report.JobName = this.JobName;
			report.JobDescription = this.JobDescription;
			report.BackupUser = WindowsInfo.Instance.FullUserName;
			// When an engine is present, this machine name is replaced below by the engine's own
			// computer name.
			report.ComputerName = MachineNameHelper.GetDefaultComputerName();
			if (this.RuntimeInstance != null)
			{
				report.BackupLabel = this.RuntimeInstance.UI_CustomizedBackupLabel;
				// A portable medium is identified by its label; any other medium by the runtime
				// instance's backup path.
				if (this.RuntimeInstance.LinkedGenericMedium is BackupDestinations.Portable.PortableMedium)
				{
						report.BackupMedia = ((BackupDestinations.Portable.PortableMedium)this.RuntimeInstance.LinkedGenericMedium).Label;
				}
				else
				{
						report.BackupMedia = this.RuntimeInstance.BackupPath;
				}
			}

			if(this.OpenFileSettings != null)
			{
				report.SnapshotManager = LocalizedEnums.ToString(this.OpenFileSettings.OFM);
			}

			if (this.BackupDestination != null)
			{
				report.Destination = this.BackupDestination.UI_Name;

				string destionationString = this.BackupDestination.GetType().ToString();

				// A destination whose type name contains BitLocker is always marked encrypted.
				// Other destinations report their own setting when they implement
				// ISupportsEncryption.
				if(destionationString.Contains("BitLocker"))
				{
					report.Encryption = true;
				}
				else
				{
					ISupportsEncryption encryptionDest = this.BackupDestination as ISupportsEncryption;
					if (encryptionDest != null)
					{
						report.Encryption = encryptionDest.IsEncryptionEnabled;
					}
				}
			}
			if (this.BackupEngine != null)
			{
				report.BackupType = this.BackupEngine.UI_GetShortDescription();

				// The engine is consulted only when the destination has not already marked the
				// report encrypted, so the engine cannot clear that flag.
				if (!report.Encryption)
				{
					ISupportsEncryption encryptionEngine = this.BackupEngine as ISupportsEncryption;
					if (encryptionEngine != null)
					{
						report.Encryption = encryptionEngine.IsEncryptionEnabled;
					}
				}
				report.ComputerName = this.BackupEngine.ComputerName;

				if (this.BackupEngine is IBackupVerificationEngine)
				{
					report.IsTestRestoreReport = true;
				}
			}
			if (this.RuntimeInstance != null)
			{
				report.BackupMethod = LocalizedEnums.ToString(this.RuntimeInstance.Method);
			}
		}

		/// <summary>
		/// Marks this execution Died with a report whose start and end are both the job's next run
		/// time. It then records it in the job's runtime state and saves.
		/// </summary>
		public void GenerateMissedExecutionReport(BackupJob job)
		{
			LogDebug("GenerateMissedExecutionReport", string.Format("Reporting missed execution {0} for job '{1}'", this.Key, job.Name));

			this.CurrentStatus = BackupExecutionStatus.Died;

			backupReport = new BackupReport(this.Key);
            PopulateSkeletonReport(backupReport);
			backupReport.OverrideStartAndEndTimes(job.NextRunDateTime, job.NextRunDateTime);

			backupReport.AddCondition(new BackupCondition(BackupConditionSeverity.Information, 
				BackupConditionEnum.EXECUTER_MISSED,
				string.Empty, LogCategory.Category)); // EXECUTER -- this is a spelling mistake that MSPs may be paying models against so LEAVE IT
			backupReport.Status = BackupReportStatus.MajorWarnings;

			job.RuntimeState.AddExecution(this, true);

			SaveSettings();
		}
		
		/// <summary>
		/// Records a queued execution the user cancelled. The report spans zero time at the runtime
		/// instance's start, which must be non-null.
		/// </summary>
		public void GenerateCancelledExecutionOfQueuedJobReport(BackupJob job)
		{
			LogDebug("GenerateCancelledExecutionOfQueuedJobReport", string.Format("Reporting cancelled execution {0} for queued job '{1}'", this.Key, job.Name));

			this.CurrentStatus = BackupExecutionStatus.Cancelled;

			backupReport = new BackupReport(this.Key);
            PopulateSkeletonReport(backupReport);
			backupReport.OverrideStartAndEndTimes(this.RuntimeInstance.StartTime, this.RuntimeInstance.StartTime);

			backupReport.AddCondition(new BackupCondition(BackupConditionSeverity.Information, 
				BackupConditionEnum.USER_CANCELLED_QUEUED_JOB,
				string.Empty, LogCategory.Category));
			backupReport.Status = BackupReportStatus.Cancelled;

			job.RuntimeState.AddExecution(this, true);

			SaveSettings();
		}
		
		/// <summary>
		/// Normalises a stored record, for example after a restart. The steps run in order, so a
		/// queued record cancelled by the first step is not touched by the later ones.
		/// </summary>
		public void CheckExecutionIntegrity(bool removeQueuedExecutions)
		{
			if (removeQueuedExecutions && this.CurrentStatus == BackupExecutionStatus.Queued)
			{
                // Queued executions whose runtime instance must complete the day are kept queued,
                // even during cleanup.
                if(this.RuntimeInstance == null || !this.RuntimeInstance.IsRequiredToCompleteTheDay)
                {
                    LogEvent(EventLevel.Debug, "Execution '" + Key + "' was queued but has been cancelled during a cleanup");
				    CurrentStatus = BackupExecutionStatus.Cancelled;
				    SaveSettings();
                }
			}
			if (CurrentStatus == BackupExecutionStatus.Pending)
			{	
				// reset to queued on next pass
				LogEvent(EventLevel.Debug, "Execution '" + Key + "' was pending when the server was shutdown - resetting it to queued so it will process next");
				CurrentStatus = BackupExecutionStatus.Queued;
				SaveSettings();			
			}
			if (CurrentStatus.IsRunning)
			{
				// A live process is handed back to the job queue for monitoring. Without one, the
				// run cannot be accounted for and is marked Died.
				if (IsExecutorProcessRunning)
				{
					// add back to running jobs queue so it's monitored
					LogEvent(EventLevel.Debug, string.Format("Execution '{0}' executor process was still running, did not terminate, pid: {1}", Key, ServiceLaunchedProcessId));
					JobQueue.Instance.AddRunningJobExecution(this);
				}
				else
				{
					// seems to have completed sucessfully in the interim
					LogEvent(EventLevel.Debug, string.Format("Exeuction '{0}' was running and has since completed, but the server wasn't aware of it - changing the status to died", Key));
					CurrentStatus = BackupExecutionStatus.Died;
					SaveSettings();
				}
			}

			if (JobDependencies == null)
			{
				return;
			}
			foreach(BackupJobDependency dependency in JobDependencies)
			{
				if (dependency != null)
				{
					// Each dependency is cleaned in its own try, so one failure is logged and the
					// rest still run.
					try
					{
						dependency.CleanupDependency(this);
					}
					catch (Exception Ex)
					{
						LogError(ErrorLevel.Warning, LogCategory.ErrorCleaningDependency, string.Format("Error cleaning dependency '{0}' for execution '{1}' of job '{2}')", dependency.GetType().Name, Key, JobName), Ex);
					}
				}
			}
		}

		/// <summary>
		/// Checks the executor id first. If that process exists, its exit state is returned at once
		/// and the service-launched id is not consulted. A lookup that throws, for example because
		/// no process has that id, falls through to the next id.
		/// </summary>
		public bool IsExecutorProcessRunning
		{
			get
			{
				Process serviceLaunchedJobProcess = null;

				if (executorProcessId > 0)
				{
					try 
					{
						serviceLaunchedJobProcess = Process.GetProcessById(ExecutorProcessId);
						return !serviceLaunchedJobProcess.HasExited;
					}
					catch {}
				}
				
				if (serviceLaunchedProcessId > 0)
				{
					try 
					{
						serviceLaunchedJobProcess = Process.GetProcessById(ServiceLaunchedProcessId);
						return !serviceLaunchedJobProcess.HasExited;
					}
					catch {}
				}

				return false;
			}
		}

		private bool IsExecutorQueued
		{
			get
			{
				return (CurrentStatus == BackupExecutionStatus.Queued);
			}
		}

		/// <summary>
		/// Chooses a failure reason from the event log between the given time plus three seconds
		/// and now. It defaults to a plain process termination.
		/// </summary>
		private BackupConditionEnum GetJobTerminationReason(DateTime jobCreationDate)
		{			
			BackupConditionEnum reason = BackupConditionEnum.EXECUTOR_PROCESS_TERMINATED;

			var endTime = DateTimeEx.Now;

			// fudging this args by 3 secs as the event logged by Kamino started jobs are a second behind
			// add 3 second fudge to overcome a 1 second offset in certain event times and clock jitter between the system and the VM/disaster recovery system
			jobCreationDate = jobCreationDate.AddSeconds(3);

			// The search window ends at the first job-end event found. Failing that, it ends at
			// the first job-start event. Otherwise it runs up to now.
			var jobEndEvents = EventLogHelper.GetEventRecords(EventLogHelper.JobEndEventConfiguration, jobCreationDate, endTime, reverse: false, maxEventsToRetrieve: 1);

			if (jobEndEvents.Count > 0)
			{
				if (jobEndEvents[0].TimeCreated.HasValue)
				{
					endTime = jobEndEvents[0].TimeCreated.Value;
				}

				jobEndEvents[0].Dispose();
				jobEndEvents.Clear();
			}
			else
			{
				// may have been interrupted by a shutdown so do a more thorough audit  
				var jobStartEvents = EventLogHelper.GetEventRecords(EventLogHelper.JobStartEventConfiguration, jobCreationDate, endTime, reverse: false, maxEventsToRetrieve: 1);

				if (jobStartEvents.Count > 0)
				{
					if (jobStartEvents[0].TimeCreated.HasValue)
					{
						endTime = jobStartEvents[0].TimeCreated.Value;
					}

					jobStartEvents[0].Dispose();
					jobStartEvents.Clear();
				}
			}

			var shutdownEvents = EventLogHelper.GetShutdownEvents(jobCreationDate, endTime, reverse: false, maxEventsToRetrieve: 1);

			foreach (var shutdownEvent in shutdownEvents.Keys)
			{
				// Within the window, an intentional shutdown means an OS event and an erroneous
				// one means an OS crash. With several entries, the last one processed decides.
				switch (shutdownEvents[shutdownEvent].EventKind)
				{
					case EventKind.Intentional:

						reason = BackupConditionEnum.EXECUTOR_TERMINATED_BY_OS_EVENT;
						break;

					case EventKind.Erroneous:

						reason = BackupConditionEnum.EXECUTOR_TERMINATED_BY_OS_CRASH;
						break;
				}
				shutdownEvent.Dispose();
			}
			shutdownEvents.Clear();

			// check for OOM hang event
			if (reason == BackupConditionEnum.EXECUTOR_PROCESS_TERMINATED)
			{
				var jobHangEvents = EventLogHelper.GetEventRecords(EventLogHelper.JobHangEventConfiguration, jobCreationDate, endTime, reverse: false, maxEventsToRetrieve: 1);

				if (jobHangEvents.Any())
				{
					reason = BackupConditionEnum.EXECUTOR_PROCESS_HANG;
				}
			}

			return reason;
		}

		/// <summary>
		/// Looked up lazily from the daemon proxy and cached; not persisted. A failed lookup leaves
		/// it null, so the next access tries again.
		/// </summary>
		[NonSetting]
		private BackupJob backupJob = null;
		public BackupJob BackupJob
		{
			get
			{
				if (this.backupJob == null && StringHelper.IsNullOrWhiteSpace(this.JobKey) == false)
				{
					this.backupJob = FlexibleBADaemonProxy.Instance?.Jobs?.FetchJob(this.JobKey);
				}
				return this.backupJob;
			}
		}

		/// <summary>
		/// False when the job, destination or scheme is missing, or the scheme does not support
		/// collation.
		/// </summary>
		public bool IsReportCollationEnabled()
		{
			return this.BackupJob?.Destination?.BackupScheme is ICanCollateReports scheme ? scheme.IsReportCollationEnabled : false;
		}

		/// <summary>
		/// The retry count rises on every call, success or not. Once a success is recorded, later
		/// failures do not clear it.
		/// </summary>
		public void UpdateReportSent(bool success)
		{
			this.IsReportSent = success;
			this.ReportSendRetries++;
		}

		/// <summary>
		/// Keeps the transient executor helper across the reload, since it is not among the
		/// persisted fields.
		/// </summary>
		public void LoadSettings()
		{
			BAExecutorHelper helper = BAExecutorInstance;

			base.LoadSettings();

			BAExecutorInstance = helper;
		}

		public void SaveSettings()
		{
			base.SaveSettings();
		}

		public void DeleteSettings()
		{
			base.DeleteSettings();
		}

		#region Serialization

		public BackupJobExecution(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// Lets subscribers inspect or adjust the entry, then returns the same object that was
		/// passed to them.
		/// </summary>
		protected ReplaceableVariable OnExecutionDictionaryChanged(ReplaceableVariable dictionaryEntry)
		{
			ExecutionDictionaryChangedEventArgs args = new ExecutionDictionaryChangedEventArgs(dictionaryEntry);
			EventsHelper.UnsafeFire(this.ExecutionDictionaryChanged, this, args);
			return dictionaryEntry;
		}

		/// <summary>
		/// Returns four variables in a fixed order: computer name, job name, EXECUTION_KEY and
		/// JOB_KEY. Each passes through the change event first.
		/// </summary>
		public ReplaceableVariable[] GetReplaceableVariables()
		{
			ArrayList variables = new ArrayList();

			bool isExecDictInstance = this.isExecutionDictionaryInstance;

			string dynCompName = MachineNameHelper.GetDefaultComputerName();
			string dynJobName = isExecDictInstance ? BackupJob.sJobName : this.jobName;

			variables.Add(this.OnExecutionDictionaryChanged(
				new ReplaceableVariable(
				BackupJob.nComputerName,
				BackupJob.dComputerName,
				dynCompName)));

			variables.Add(this.OnExecutionDictionaryChanged(
				new ReplaceableVariable(
				BackupJob.nJobName,
				BackupJob.dJobName,
				dynJobName)));

			variables.Add(this.OnExecutionDictionaryChanged(
				new ReplaceableVariable(
				"EXECUTION_KEY",
				"",
				this.Key)));

			variables.Add(this.OnExecutionDictionaryChanged(
				new ReplaceableVariable(
				"JOB_KEY",
				"",
				this.JobKey)));

			return (ReplaceableVariable[])variables.ToArray(typeof(ReplaceableVariable));
		}

		ILogCategory ILoggable.LogCategory
		{
			get
			{
				return this.LogCategory;
			}
		}

		public JobsLC LogCategory
		{
			get
			{
				return thisLogCategory;
			}
		}

		/// <summary>
		/// Creates a new category object on every access.
		/// </summary>
		private static JobsLC thisLogCategory
		{
			get
			{
				return new JobsLC();
			}
		}

		/// <summary>
		/// Text summary of an execution. The execution reference is not persisted, so only
		/// instances built from an execution can produce a summary.
		/// </summary>
		[ClassSetting(ClassSectionType.Integration)]
		[Serializable()]
		public class ExecutionNotification : Notification
		{
			[NonSetting]
			private BackupJobExecution execution;

			public ExecutionNotification(BackupJobExecution execution)
			{
				this.execution = execution;
			}

			#region Serialization

			/// <summary>
			/// Initializes a new instance of the <see cref="T:WelmeVio.BA.BackupJobs.BackupJobExecution.ExecutionNotification"/> class.
			/// </summary>
			/// <param name="info">Info.</param>
			/// <param name="context">Context.</param>
			public ExecutionNotification(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}

			#endregion

			/// <summary>
			/// Uses the runtime instance's schedule time when present, else the creation date. The
			/// execution's engine and destination must be non-null.
			/// </summary>
			public override string ToSmallSummary()
			{
				StringBuilder sb = new StringBuilder();

				DateTime timeToScheduleOfExecuter = (this.execution.RuntimeInstance != null) ? this.execution.RuntimeInstance.ScheduleTime : this.execution.CreateDate;

				sb.AppendFormat(BackupJobExecution.lsExecuteTimeFormat, this.execution.JobName, timeToScheduleOfExecuter.ToString(DateTimeFormats.Formats.ShortDateTime));
				sb.AppendFormat(BackupJobExecution.lsJobEngineFormat, this.execution.BackupEngine.UI_GetName());
				sb.AppendFormat(BackupJobExecution.lsDestinationFormat, this.execution.BackupDestination.UI_Name);

				return sb.ToString();
			}
		}

		public override string ToString()
		{
			return new ExecutionNotification(this).ToSmallSummary();
		}

		public string FormatKey()
		{
			return "Job Execution ID: " + this.Key;
		}

		/// <summary>
		/// Two executions are equal only when both keys are non-blank and identical. Blank keys
		/// never compare equal through Equals, although == still returns true for the same
		/// reference.
		/// </summary>
		public override bool Equals(object obj)
		{
			var p = obj as BackupJobExecution;
			if (p == null)
			{
				return false;
			}
			else
			{
				return this.Equals(p);
			}
		}
		public bool Equals(BackupJobExecution p)
		{
			if ((object)p == null || String.IsNullOrWhiteSpace(p.Key) || String.IsNullOrWhiteSpace(this.Key))
			{
				return false;
			}
			return this.Key == p.Key;
		}

		/// <summary>
		/// Blank keys fall back to the reference hash, consistent with Equals never matching them
		/// by key.
		/// </summary>
		public override int GetHashCode()
		{
			if (String.IsNullOrWhiteSpace(this.Key))
			{
				return base.GetHashCode();
			}
			else
			{
				return this.Key.GetHashCode();
			}
		}
		public static bool operator ==(BackupJobExecution a, BackupJobExecution b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}
			return a.Equals(b);
		}
		public static bool operator !=(BackupJobExecution a, BackupJobExecution b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Gives the object a back-reference to this execution when it implements the context
		/// interface; null or other objects are ignored.
		/// </summary>
		private void SetupContext(object obj)
		{
			INeedExecutionContext<BackupJobExecution> cast = obj as INeedExecutionContext<BackupJobExecution>;
			if (cast != null)
			{
				cast.ExecutionContext = this;
			}
		}

		/// <summary>
		/// Wires this execution as the context of its engine and destination.
		/// </summary>
		public void SetupContext()
		{
			SetupContext(this.backupEngine);
			SetupContext(this.backupDestination);
		}
	}
}
