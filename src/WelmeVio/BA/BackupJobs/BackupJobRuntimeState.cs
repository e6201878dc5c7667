/*
 * Keeps the persisted runtime state of one backup job: a sequence counter, the time of the last
 * scheduled action, and the set of executions that are queued, pending or running. The scheduler
 * asks GetNextExecutionTime for the next slot and then calls Execute, which either queues a new
 * execution or launches its executor process and records it. CheckRunningExecutions later polls
 * each live execution and hands finished ones to FinaliseExecution, which sends reports, moves
 * them into BackupHistory and drops them from the runtime collections. Only executionKeysList and
 * a few scalars are stored, and Init rebuilds the lookup table and the date-sorted list from those
 * keys after each load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Marketing;
using WelmeVio.BA.Marketing;
using WelmeVio.BA.Notifications;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.PowerManagement;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.SupportedApplications.SBS2008;

namespace WelmeVio.BA.BackupJobs
{
	[ClassSetting(ClassSectionType.State, StoreType.XmlFile, "history", false)]
	[Serializable]
	public class BackupJobRuntimeState : SettingsBase, ILoggable
	{
		/// <summary>
		/// Format for the completion log line: {0} is the job name, {1} the execution status, {2}
		/// either empty or a slash plus the report status, and {3} the execution key.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(4, new string[] { })]
		private static string lsJobCompleted;

		/// <summary>
		/// Starts at 1. GetNextJobSequence hands out the current value and then increments it, so
		/// CurrentJobSequence is always one less.
		/// </summary>
		[Setting]
		private int nextJobSequence = 1;

		[Setting]
		private DateTime lastActionTime;

		[Setting]
		private bool lastActionIsLastForDay = true;

		/// <summary>
		/// DateTime.MaxValue means no last-for-day time is known, and GetNextExecutionTime skips
		/// its cap in that case.
		/// </summary>
		[Setting]
		private DateTime lastActionLastForDayTime = DateTime.MaxValue;

		/// <summary>
		/// This is the only stored record of live executions; executionsTable and executionsSorted
		/// are rebuilt from it in Init.
		/// </summary>
		[Setting]
		private ArrayList executionKeysList;

		/// <summary>
		/// Captured when a new execution starts, and compared in FinaliseExecution to detect a
		/// CryptoSafeGuard job status change.
		/// </summary>
		[NonSetting]
		private CryptoSafeGuardJobStatus oldCryptoSafeGuardJobStatus;

		[NonSerialized]
		private BackupJob job;

		[NonSetting]
		private Hashtable executionsTable;

		/// <summary>
		/// Keyed by execution CreateDate, so iteration runs oldest first and two executions with
		/// the same CreateDate cannot both be held.
		/// </summary>
		[NonSetting]
		private SortedList executionsSorted;

		/// <summary>
		/// Stored so that LastCompletedExecution can reload the execution from BackupHistory when
		/// only the key has been restored.
		/// </summary>
		[Setting]
		private string lastCompletedExecutionKey;

		[NonSetting]
		private BackupJobExecution lastCompletedExecution;

		/// <summary>
		/// Set to DateTimeEx.Now when an execution is added to the key list, moved from the queue
		/// to Pending, or finalised.
		/// </summary>
		[NonSetting]
		internal static DateTime LastExecutionChangedTimestamp;

		[NonSetting]
		internal static DateTime LastCSGJobStatusChangedTimestamp;

		[KeySetting]
		public string Key;

		public int NextJobSequence
		{
			get
			{
				return this.nextJobSequence;
			}
		}

		/// <summary>
		/// For example, with nextJobSequence at 5 this returns 4, the number most recently handed
		/// out.
		/// </summary>
		public int CurrentJobSequence
		{
			get
			{
				return this.nextJobSequence - 1;
			}
		}

		public DateTime LastActionTime
		{
			get
			{
				return this.lastActionTime;
			}
		}

		public bool LastActionIsLastForDay
		{
			get
			{
				return this.lastActionIsLastForDay;
			}
		}

		public DateTime LastActionLastForDayTime
		{
			get
			{
				return this.lastActionLastForDayTime;
			}
		}

		public string LastCompletedExecutionKey
		{
			get
			{
				return this.lastCompletedExecutionKey;
			}
		}

		public string LastCreatedExecutionKey
		{
			get
			{
				// For example, Key "J1" with a next sequence of 5 gives "J1.4".
				return string.Format("{0}.{1}", this.Key, this.CurrentJobSequence);
			}
		}

		private void SetLastCompletedExecution(BackupJobExecution value)
		{
			this.lastCompletedExecution = value;
			// The value must not be null. The key is kept in step with the cached object so that
			// it survives a save and reload.
			this.lastCompletedExecutionKey = value.Key;
		}

		public BackupJobExecution LastCompletedExecution
		{
			get
			{
				// Loaded lazily: the first read fetches the execution from BackupHistory by key
				// and caches it. A null fetch result is tried again on the next read.
				if (this.lastCompletedExecution == null && !string.IsNullOrEmpty(this.lastCompletedExecutionKey))
				{
					this.lastCompletedExecution = BackupHistory.GetInstance().FetchExecution(new ExecutionKey(this.LastCompletedExecutionKey));
				}
				return this.lastCompletedExecution;
			}
		}

		public bool HasNeverBeenRun
		{
			get
			{
				// True only when no completed execution can be found and nothing is running or
				// queued.
				return this.LastCompletedExecution == null && this.GetCurrentExecutionStatus().CurrentOverallStatus == BackupJobOverallStatus.NotRunning;
			}
		}

		public BackupJob BackupJob
		{
			get
			{
				return this.job;
			}
		}

		static BackupJobRuntimeState()
		{
			BackupJobRuntimeState.LastExecutionChangedTimestamp = DateTimeEx.Now;
			BackupJobRuntimeState.LastCSGJobStatusChangedTimestamp = DateTimeEx.Now;
			// The default format is assigned before StaticSettings.Load runs for this type, so
			// loaded settings may replace it.
			BackupJobRuntimeState.lsJobCompleted = "The job server has detected that job '{0}' has completed, with status '{1}{2}' (execution {3})";
			StaticSettings.Load(typeof(BackupJobRuntimeState));
		}

		public BackupJobRuntimeState(BackupJob job)
		{
			// Key is set before LoadSettings because it is the field marked KeySetting. Init then
			// creates the collections and re-adds executions from the loaded key list.
			this.job = job;
			this.Key = job.Key;
			base.LoadSettings();
			this.Init();
		}

		public BackupJobRuntimeState(string jobKey)
		{
			// No job object is given here, so Init builds a BackupJob from the key.
			this.Key = jobKey;
			base.LoadSettings();
			this.Init();
		}

		/// <summary>
		/// Synchronized on this instance, so concurrent callers get distinct numbers. On fresh
		/// state the first call returns 1 and leaves 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int GetNextJobSequence()
		{
			return this.nextJobSequence++;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void UpdateNextJobSequence(int newValue)
		{
			this.nextJobSequence = newValue;
		}

		/// <summary>
		/// Priority is running, then queued, then not running. Within a status the execution with
		/// the earliest CreateDate wins, because executionsSorted is ordered by it. When idle, the
		/// reported time is lastActionTime and the execution key is null.
		/// </summary>
		public BackupJobCurrentExecutionStatus GetCurrentExecutionStatus()
		{
			BackupJobExecution firstRunningExecution;
			if ((firstRunningExecution = this.GetFirstRunningExecution()) != null)
			{
				return new BackupJobCurrentExecutionStatus(this.Key, firstRunningExecution.CreateDate, BackupJobOverallStatus.Running, firstRunningExecution.Key, this.lastCompletedExecutionKey);
			}
			if ((firstRunningExecution = this.GetFirstExecution(BackupExecutionStatus.Queued)) != null)
			{
				return new BackupJobCurrentExecutionStatus(this.Key, firstRunningExecution.CreateDate, BackupJobOverallStatus.Queued, firstRunningExecution.Key, this.lastCompletedExecutionKey);
			}
			return new BackupJobCurrentExecutionStatus(this.Key, this.lastActionTime, BackupJobOverallStatus.NotRunning, null, this.lastCompletedExecutionKey);
		}

		private BackupJobExecution GetFirstRunningExecution()
		{
			foreach (BackupJobExecution backupJobExecution in this.executionsSorted.GetValueList())
			{
				// Unlike GetFirstExecution, this matches on CurrentStatus.IsRunning rather than on
				// one exact status value.
				if (backupJobExecution.CurrentStatus.IsRunning)
				{
					return backupJobExecution;
				}
			}
			return null;
		}

		public bool IsJobRunning()
		{
			return this.GetFirstRunningExecution() != null;
		}

		/// <summary>
		/// Returns DateTime.MaxValue when nothing should run. With viewOnly false the call can
		/// change state: the oldest queued execution whose dependencies are met is moved to Pending
		/// and its CreateDate is returned, which is the date Execute uses to look up an existing
		/// execution. With viewOnly true all queue handling is skipped and only the schedule is
		/// searched.
		/// </summary>
		public DateTime GetNextExecutionTime(bool viewOnly)
		{
			if (this.job.JobNotSetup)
			{
				base.LogEvent(EventLevel.Debug, "Job " + this.Key + " not setup - no next execution time");
				return DateTime.MaxValue;
			}
			if (!viewOnly)
			{
				bool isJobRunning = this.IsJobRunning();
				SortedList executions = this.GetExecutions(BackupExecutionStatus.Queued);
				// While the job is running and set to Skip, queued executions are left alone and
				// no time is returned.
				if (isJobRunning && this.job.SelfParallelExecutionOption == ParallelExecutionOption.Skip)
				{
					base.LogEvent(EventLevel.Debug, "Job " + this.Key + " not running queued as job is in progress");
					return DateTime.MaxValue;
				}
				// Only the oldest queued execution is considered. If it is blocked, nothing later
				// runs ahead of it and the schedule is not searched.
				if (executions.Count > 0)
				{
					BackupJobExecution backupJobExecution = (BackupJobExecution)executions.GetByIndex(0);
					if (backupJobExecution.CheckDependencies(this))
					{
						base.LogEvent(EventLevel.Info, "Queued job '" + backupJobExecution.JobName + "' is now ready to run");
						backupJobExecution.CurrentStatus = BackupExecutionStatus.Pending;
						BackupJobRuntimeState.LastExecutionChangedTimestamp = DateTimeEx.Now;
						return backupJobExecution.CreateDate;
					}
					base.LogEvent(EventLevel.Debug, "Job " + this.Key + " queued job waiting on dependencies");
					return DateTime.MaxValue;
				}
			}
			// The search starts at now minus MaxLateTime, and moves forward to LastActionTime when
			// that is later or when late executions must always run. For example, at 10:00 with
			// MaxLateTime of 2 hours, a LastActionTime of 09:30 gives 09:30, while 07:00 gives
			// 08:00, so slots missed by more than two hours are skipped.
			DateTime searchStart = DateTimeEx.SafeSubtractFromNow(this.job.MaxLateTime);
			if (this.job.LateExecutionsMustRun || searchStart < this.LastActionTime)
			{
				searchStart = this.LastActionTime;
			}
			// If the previous action was not the day's last, the start is pulled back to one
			// second before the last-for-day slot so that slot can still be found. A last-for-day
			// time of 22:00 and a start of 23:00 gives 21:59:59.
			if (!this.LastActionIsLastForDay && this.LastActionLastForDayTime != DateTime.MaxValue)
			{
				DateTime justBeforeLastForDay = this.LastActionLastForDayTime.AddSeconds(-1.0);
				if (searchStart > justBeforeLastForDay)
				{
					searchStart = justBeforeLastForDay;
				}
			}
			base.LogEvent(EventLevel.Debug, "Job " + this.Key + " - checking from: " + searchStart.ToString("HH:mm:ss:ffff"));
			return this.GetTimeToRun(searchStart);
		}

		private DateTime GetTimeToRun(DateTime earliestNext)
		{
			// The overall next backup time is computed only for the log. The caller gets the time
			// found from earliestNext, where DateTime.MaxValue means none.
			DateTime nextBackupTime = this.job.GetNextBackupTime();
			DateTime nextBackupTimeToNowFrom = this.job.GetNextBackupTimeToNowFrom(earliestNext);
			if (nextBackupTimeToNowFrom == DateTime.MaxValue)
			{
				base.LogEvent(EventLevel.Debug, "Job " + this.Key + " - no backup to run");
			}
			else
			{
				base.LogEvent(EventLevel.Debug, "Job " + this.Key + " - backup time '" + nextBackupTimeToNowFrom.ToString(DateTimeFormats.Formats.LongDateTime) + "'");
			}
			if (nextBackupTime == DateTime.MaxValue)
			{
				base.LogEvent(EventLevel.Debug, "Job " + this.Key + " - no next backup time");
			}
			else
			{
				base.LogEvent(EventLevel.Debug, "Job " + this.Key + " - next backup time '" + nextBackupTime.ToString(DateTimeFormats.Formats.LongDateTime) + "'");
			}
			return nextBackupTimeToNowFrom;
		}

		public static void RunExecutionDontSave(BackupJobExecution execution, bool requiresElevatedRights, bool isHidden)
		{
			// Launches the executor process and records its process id, launch time and helper,
			// then marks the execution Pending. Nothing is saved here; Execute saves the execution
			// afterwards.
			BAExecutorHelper baexecutorHelper = new BAExecutorHelper(execution.Key, requiresElevatedRights, isHidden, execution.BackupEngine.IsFullUserEnvironmentRequired);
			execution.ServiceLaunchedProcessId = baexecutorHelper.Start();
			execution.ServiceLaunchedDateTime = DateTimeEx.Now;
			WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, "Job Server", "Job started with PID '" + execution.ServiceLaunchedProcessId);
			execution.BAExecutorInstance = baexecutorHelper;
			execution.CurrentStatus = BackupExecutionStatus.Pending;
		}

		public BackupJobExecution Execute(DateTime scheduleTime)
		{
			// Runs or queues the execution for scheduleTime, reusing one already held with that
			// CreateDate or creating a new one. Returns null when the job creates no execution, or
			// when any step throws, which is logged as BJRS01.
			base.LogEvent(EventLevel.Info, string.Concat(new string[]
			{
				"Job ",
				this.Key,
				" being executed for ",
				scheduleTime.ToString(DateTimeFormats.Formats.LongDateTime)
			}));
			BackupJobExecution backupJobExecution = null;
			bool isNewExecution = false;
			bool statusChanged = false;
			bool processStarted = false;
			try
			{
				backupJobExecution = this.GetExecution(scheduleTime);
				if (backupJobExecution == null)
				{
					backupJobExecution = this.job.CreateExecution(scheduleTime);
					if (backupJobExecution == null)
					{
						// There is no execution for this slot: the schedule is logged again from
						// one hour before scheduleTime, and lastActionTime is left unchanged.
						this.GetTimeToRun(scheduleTime.AddHours(-1.0));
						return null;
					}
					isNewExecution = true;
				}
				bool mustQueue = false;
				SortedList queuedExecutions = null;
				// A new execution must wait behind any execution that is already queued.
				if (isNewExecution)
				{
					queuedExecutions = this.GetExecutions(BackupExecutionStatus.Queued);
					if (queuedExecutions.Count > 0)
					{
						mustQueue = true;
					}
				}
				// Dependencies are checked only when the execution is not already being queued.
				if (!mustQueue && !backupJobExecution.CheckDependencies(this))
				{
					mustQueue = true;
				}
				// Keeps per-job order: an execution waits if a queued execution of the same job
				// has an equal or lower sequence. An execution still in Queued status matches
				// itself here, so only one already moved to Pending, as GetNextExecutionTime does,
				// can get past this check.
				if (!mustQueue)
				{
					if (queuedExecutions == null)
					{
						queuedExecutions = this.GetExecutions(BackupExecutionStatus.Queued);
					}
					foreach (BackupJobExecution queuedExecution in queuedExecutions.GetValueList())
					{
						if (queuedExecution.JobKey == backupJobExecution.JobKey && queuedExecution.JobSequence <= backupJobExecution.JobSequence)
						{
							mustQueue = true;
							break;
						}
					}
				}
				if (mustQueue)
				{
					// An execution that is already queued is left as is, so statusChanged stays
					// false and nothing is saved for it.
					if (backupJobExecution.CurrentStatus != BackupExecutionStatus.Queued)
					{
						WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Queuing job '{0}' '{1}' for schedule time '{2}'", this.job.Name, backupJobExecution.Key, scheduleTime.ToString(DateTimeFormats.Formats.ShortDateTime)));
						backupJobExecution.CurrentStatus = BackupExecutionStatus.Queued;
						statusChanged = true;
					}
				}
				else
				{
					WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, "Job Server", string.Concat(new string[]
					{
						"Starting job '",
						this.job.Name,
						"' for schedule time '",
						scheduleTime.ToString(DateTimeFormats.Formats.ShortDateTime),
						"'"
					}));
					bool preventBackup;
					BackupReportSection backupReport;
					// The engine prepares itself in the service before launch. A veto is logged as
					// critical error EX04, with the report text when there is one.
					backupJobExecution.BackupEngine.PreExecutionConfigureByService(out preventBackup, out backupReport);
					if (preventBackup)
					{
						base.LogError(ErrorLevel.Critical, "EX04", "Engine pre-execution failed", (backupReport != null) ? backupReport.ToPlainText() : null);
					}
					bool requiresElevatedRights = backupJobExecution.BackupEngine.IsElevatedRightsRequired;
					bool isHidden = this.job.IsExecuteHidden;
					BackupJobRuntimeState.RunExecutionDontSave(backupJobExecution, requiresElevatedRights, isHidden);
					statusChanged = true;
					processStarted = true;
				}
				if (isNewExecution)
				{
					// The execution is saved before its key is added to executionKeysList and this
					// state is saved, so the stored key list names an execution that has already
					// been saved.
					backupJobExecution.SaveSettings();
					// One second past scheduleTime, so the next schedule search starts after this
					// slot: 09:00:00 gives 09:00:01.
					this.lastActionTime = scheduleTime.AddSeconds(1.0);
					// Copies the instance's last-for-day facts, which the cap in
					// GetNextExecutionTime uses.
					this.lastActionIsLastForDay = backupJobExecution.RuntimeInstance.IsLastForDay;
					this.lastActionLastForDayTime = backupJobExecution.RuntimeInstance.LastForDayBackupScheduleTime;
					this.AddExecution(backupJobExecution, true);
					this.SaveSettings();
					// Builds the start entry passed to ReportStart. It holds the execution's small
					// summary, its formatted key, and a tag produced by K2.EncryptAndBase64Encode
					// from the current UTC time and whether UpgradeProtectionExpiry is not yet
					// past.
					WinEventLog winEventLog = new WinEventLog();
					string text = new BackupJobExecution.ExecutionNotification(backupJobExecution).ToSmallSummary();
					text = text + Environment.NewLine + backupJobExecution.FormatKey();
					bool flag6 = ProductManager.GetInstance().UpgradeProtectionExpiry >= DateTimeEx.UtcNow;
					text += Environment.NewLine;
					System.Text.StringBuilder builder = new System.Text.StringBuilder();
					builder.Append(System.DateTime.UtcNow.ToString()).Append("#").Append(flag6 ? "Yeah" : "Nah");
					string str = WelmeVio.Security.Cryptography.Rijndael.K2.EncryptAndBase64Encode(builder.ToString());
					text = text + "Tag:" + str;
					winEventLog.ReportStart(text);
					// The SBS console start event is logged only when the engine asks for it and
					// the host is SBS 2008 or 2011.
					if (backupJobExecution.BackupEngine.LogSBS08BackupEvents && (SBS08ConsoleIntegration.IsSBS2008 || SBS08ConsoleIntegration.IsSBS2011))
					{
						this.SBSLogJobStartedEvent();
					}
					JobService.Instance.UpdateJob(this.BackupJob);
					InsomniaManager.Instance.BackupJobStarted(this.Key);
					// Sets the baseline for the status-change check in FinaliseExecution.
					this.oldCryptoSafeGuardJobStatus = ProductConfig.CryptoSafeGuardJobStatus;
				}
				else if (statusChanged)
				{
					backupJobExecution.SaveSettings();
				}
				// Dependencies are set only once an executor process has been started, after the
				// execution has been saved.
				if (processStarted)
				{
					backupJobExecution.SetDependencies();
				}
			}
			catch (Exception e)
			{
				base.LogUnhandledException("BJRS01", e);
				return null;
			}
			return backupJobExecution;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SBSLogJobStartedEvent()
		{
			// Nothing is logged unless the integration is enabled, and the event is always logged
			// as not shared.
			SBS08ConsoleIntegration sbs08ConsoleIntegration = new SBS08ConsoleIntegration();
			if (sbs08ConsoleIntegration.Enabled)
			{
				byte templateVersion = sbs08ConsoleIntegration.FigureOutTemplateVersionForEvent(WindowsBackupEventsLogger.eventidBACKUP_START_EVENT);
				bool isSharing = false;
				sbs08ConsoleIntegration.LogBackupStartedEvent(templateVersion, isSharing);
			}
		}

		public void CheckRunningExecutions(bool init)
		{
			// Polls each held execution, and finalises any whose CheckExecution returns false.
			// With init true every finished execution is handled in one pass; otherwise the loop
			// stops after the first. A copy is iterated because FinaliseExecution removes entries
			// from executionsTable.
			ArrayList executionsCopy = null;
			lock (this.executionsTable.SyncRoot)
			{
				executionsCopy = new ArrayList(this.executionsTable.Values);
				foreach (BackupJobExecution backupJobExecution in executionsCopy)
				{
					if (!(backupJobExecution == null) && !backupJobExecution.CheckExecution())
					{
						this.FinaliseExecution(backupJobExecution);
						if (!init)
						{
							break;
						}
					}
				}
			}
		}

		public bool AddExecution(string executionKey, bool alsoAddToKeysList)
		{
			// The & does not short-circuit: a key already in executionKeysList blocks the add only
			// when alsoAddToKeysList is true. This lets Init re-add keys it reads from that list.
			if ((this.executionKeysList.Contains(executionKey) & alsoAddToKeysList) || this.executionsTable.ContainsKey(executionKey))
			{
				return false;
			}
			return this.AddExecution(new BackupJobExecution(executionKey), alsoAddToKeysList);
		}

		public bool AddExecution(BackupJobExecution execution, bool alsoAddToKeysList)
		{
			// Returns false when the key or the CreateDate is already held. Otherwise the
			// execution goes into the table and the date list, and into the stored key list only
			// when alsoAddToKeysList is true, which also updates LastExecutionChangedTimestamp.
			if ((this.executionKeysList.Contains(execution.Key) & alsoAddToKeysList) || this.executionsTable.ContainsKey(execution.Key) || this.executionsSorted.ContainsKey(execution.CreateDate))
			{
				return false;
			}
			if (alsoAddToKeysList)
			{
				this.executionKeysList.Add(execution.Key);
				BackupJobRuntimeState.LastExecutionChangedTimestamp = DateTimeEx.Now;
			}
			this.executionsTable.Add(execution.Key, execution);
			this.executionsSorted.Add(execution.CreateDate, execution);
			return true;
		}

		public void RemoveExecution(string key)
		{
			// The key must be held. Nothing is saved here; FinaliseExecution saves after calling
			// this.
			BackupJobExecution execution = this.GetExecution(key);
			this.executionKeysList.Remove(execution.Key);
			this.executionsTable.Remove(execution.Key);
			this.executionsSorted.Remove(execution.CreateDate);
		}

		public BackupJobExecution GetExecution(string key)
		{
			if (!this.executionsTable.ContainsKey(key))
			{
				return null;
			}
			return (BackupJobExecution)this.executionsTable[key];
		}

		public BackupJobExecution GetExecution(DateTime executionCreateDate)
		{
			if (!this.executionsSorted.ContainsKey(executionCreateDate))
			{
				return null;
			}
			return (BackupJobExecution)this.executionsSorted[executionCreateDate];
		}

		public SortedList GetExecutions(BackupExecutionStatus status)
		{
			// Builds a new SortedList, oldest first, but the executions in it are the same objects
			// that are held here.
			SortedList matchingExecutions = new SortedList();
			foreach (BackupJobExecution backupJobExecution in this.executionsSorted.GetValueList())
			{
				if (backupJobExecution.CurrentStatus == status)
				{
					matchingExecutions.Add(backupJobExecution.CreateDate, backupJobExecution);
				}
			}
			return matchingExecutions;
		}

		public IEnumerable<BackupJobExecution> GetExecutions()
		{
			return this.executionsSorted.GetValueList().OfType<BackupJobExecution>();
		}

		public BackupJobExecution GetFirstExecution(BackupExecutionStatus status)
		{
			foreach (BackupJobExecution backupJobExecution in this.executionsSorted.GetValueList())
			{
				if (backupJobExecution.CurrentStatus == status)
				{
					return backupJobExecution;
				}
			}
			return null;
		}

		public override void OnDeserialization(object sender)
		{
			// Init recreates the job from Key along with any missing collections, and re-adds
			// executions from executionKeysList.
			base.OnDeserialization(sender);
			this.Init();
		}

		public void CheckExecutionIntegrity(bool removeQueuedExecutions)
		{
			// Null keys are removed from the stored list first, and state is saved only if any
			// were removed. Each execution is then checked even if an earlier one throws. Every
			// failure is logged as BJRS02, and the first one is rethrown at the end.
			bool nullKeysRemoved = false;
			while (this.executionKeysList.Contains(null))
			{
				this.executionKeysList.Remove(null);
				base.LogEvent(EventLevel.Warning, "An invalid (null) execution was removed from the runtime list");
				nullKeysRemoved = true;
			}
			if (nullKeysRemoved)
			{
				this.SaveSettings();
			}
			Exception ex = null;
			foreach (BackupJobExecution backupJobExecution in this.executionsTable.Values)
			{
				try
				{
					backupJobExecution.CheckExecutionIntegrity(removeQueuedExecutions);
				}
				catch (Exception exception)
				{
					if (ex == null)
					{
						ex = exception;
					}
					base.LogUnhandledException("BJRS02", exception);
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		private void Init()
		{
			// Shared by both constructors and OnDeserialization, so each field it fills is
			// null-checked first. The collections are synchronized wrappers. Executions are
			// re-added with alsoAddToKeysList false, so the keys being iterated are not added to
			// the list again.
			if (this.job == null && this.Key != null)
			{
				this.job = new BackupJob(this.Key);
			}
			if (this.executionsTable == null)
			{
				this.executionsTable = Hashtable.Synchronized(new Hashtable());
			}
			if (this.executionsSorted == null)
			{
				this.executionsSorted = SortedList.Synchronized(new SortedList());
			}
			if (this.executionKeysList == null)
			{
				this.executionKeysList = ArrayList.Synchronized(new ArrayList());
			}
			foreach (string executionKey in this.executionKeysList)
			{
				if (executionKey != null)
				{
					this.AddExecution(executionKey, false);
				}
			}
		}

		private void FinaliseExecution(BackupJobExecution execution)
		{
			// Reports on a finished execution. In the finally blocks it then tries to move the
			// execution to BackupHistory, remove it from this state, save and notify. Last of all
			// it checks for a CryptoSafeGuard status change, so a failing report step does not
			// stop the cleanup.
			base.LogEvent(EventLevel.Info, string.Format(BackupJobRuntimeState.lsJobCompleted, new object[]
			{
				execution.JobName,
				execution.CurrentStatus,
				(execution.BackupReport == null) ? "" : ("/" + execution.BackupReport.Status.ToString()),
				execution.Key
			}));
			// Read before SetLastCompletedExecution, so the collator receives both the previous
			// completed execution and this one.
			BackupJobExecution oldExecution = this.LastCompletedExecution;
			try
			{
				this.SetLastCompletedExecution(execution);
				ExecutionReportCollator executionReportCollator = new ExecutionReportCollator();
				executionReportCollator.SendReport += delegate(object sender, ExecutionEventArgs args)
				{
					this.job.SendReport(args.Execution);
				};
				executionReportCollator.GenerateReport += delegate(object sender, ReportEventArgs args)
				{
					new BackupReporting.ReportCache.HtmlReportCache(new SingleReportProvider(args.Report)).GenerateHtmlReports(args.Report.Key);
				};
				executionReportCollator.RemoveFromHistory += delegate(object sender, ExecutionEventArgs args)
				{
					BackupHistory.GetInstance().RemoveExecutionFromTable(args.Execution, true);
				};
				// A Died execution with a report has its HTML reports regenerated here, unless the
				// registry flag TestSkipExecutorTerminateHtmlRegen is set.
				bool skipHtmlRegen = ConfigHelper.RegistryOnly.GetPropertyAsBool("", "TestSkipExecutorTerminateHtmlRegen", false);
				if (!skipHtmlRegen && execution.CurrentStatus == BackupExecutionStatus.Died && execution.BackupReport != null)
				{
					new BackupReporting.ReportCache.HtmlReportCache(new SingleReportProvider(execution.BackupReport)).GenerateHtmlReports(execution.Key);
				}
				executionReportCollator.CollateAndSendReports(oldExecution, execution);
				// Marketing alerts are set only after a Success or MinorWarnings report.
				if (execution.BackupReport != null)
				{
					BackupReportStatus status = execution.BackupReport.Status;
					if (status == BackupReportStatus.Success || status == BackupReportStatus.MinorWarnings)
					{
						this.SetPendingMarketingAlerts(execution);
					}
				}
			}
			finally
			{
				try
				{
					BackupHistory.GetInstance().RegisterNewHistoricalExecution(execution);
					this.RemoveExecution(execution.Key);
					this.SaveSettings();
					BackupJobRuntimeState.LastExecutionChangedTimestamp = DateTimeEx.Now;
					JobService.Instance.UpdateJob(this.BackupJob);
					NotificationHandler.Instance.OnBackupHistoryUpdated();
					InsomniaManager.Instance.BackupJobEnded(this.Key);
					JobService.Instance.JobExecutionComplete(execution);
				}
				finally
				{
					// Runs even if the history or notification steps above throw.
					CryptoSafeGuardJobStatus cryptoSafeGuardJobStatus = ProductConfig.CryptoSafeGuardJobStatus;
					if (cryptoSafeGuardJobStatus != this.oldCryptoSafeGuardJobStatus)
					{
						BackupJobRuntimeState.LastCSGJobStatusChangedTimestamp = DateTimeEx.Now;
						NotificationHandler.Instance.OnCryptoSafeGuardJobStatusChanged(new CryptoSafeGuardJobStatusChangedEventArgs(cryptoSafeGuardJobStatus));
					}
				}
			}
		}

		private void SetPendingMarketingAlerts(BackupJobExecution execution)
		{
			MarketingSettings marketingSettings = MarketingSettings.GetInstance();
			// The settings are loaded before flagging. The granular restore alert is skipped when
			// Software.Instance.IsKamino is true.
			marketingSettings.Load();
			marketingSettings.SetCryptoSafeGuardMarketingAlertPending();
			if (!Software.Software.Instance.IsKamino)
			{
				marketingSettings.SetGranularRestoreMarketingAlertPending(execution.BackupJob, false);
			}
		}

		public BackupJobRuntimeState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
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
				return BackupJobRuntimeState.thisLogCategory;
			}
		}

		/// <summary>
		/// A new JobsLC is created on every read.
		/// </summary>
		private static JobsLC thisLogCategory
		{
			get
			{
				return new JobsLC();
			}
		}
	}
}
