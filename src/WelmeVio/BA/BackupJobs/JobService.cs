namespace WelmeVio.BA.BackupJobs
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text.RegularExpressions;
	using System.Threading;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.BA.CryptoSafeGuard;
	using WelmeVio.BA.Daemons;
	using WelmeVio.BA.Licensing;
	using WelmeVio.BA.Notifications;
	using WelmeVio.Logging;
	using WelmeVio.Settings;

	/// <summary>
	/// The job store of the BA daemon: the jobs are kept through the settings framework (one
	/// keyed section a job), started on schedule through the job queue, and cancelled, skipped
	/// and cleaned up on request. Clients reach it through BADaemonProxy_JobService.
	/// </summary>
	[Serializable, ClassSetting(ClassSectionType.Global)]
	public class JobService : SettingsBase, IJobService, IJobServiceEvents
	{
		[NonSetting]
		private static JobService StaticInstance;

		[NonSetting]
		private static readonly object staticLock = new object();

		[NonSetting]
		private readonly object lockMe = new object();

		[NonSetting]
		private Dictionary<string, BackupJob> jobs;

		[NonSetting]
		private DateTime updatedTime = DateTimeEx.Now;

		[NonSetting]
		private DateTime lastNotificationCheck = DateTimeEx.Now;

		[NonSetting]
		private DateTime sbsBackupHoldUntil = DateTime.MinValue;

		[NonSetting]
		private DestinationAnalyser runningAnalysis;

		[NonSetting]
		private readonly HashSet<string> cancelledExecutions = new HashSet<string>();

		[NonSetting]
		private readonly HashSet<string> acknowledgedCancels = new HashSet<string>();

		[NonSetting]
		private readonly HashSet<string> csgScanSkips = new HashSet<string>();

		[NonSetting]
		private readonly HashSet<string> stepSkips = new HashSet<string>();

		[StaticSetting]
		private static int MaxUnarchivedExecutions = 500;

		[StaticSetting]
		private static int MaxArchivedExecutions = 5000;

		[Setting]
		private int nextJobKey = 1;

		[NonSetting]
		private JobsChangedEventHandler jobsChanged;

		[NonSetting]
		private EventHandler<ListChangedEventArgs<BackupJob>> jobListChanged;

		static JobService()
		{
			StaticSettings.Load(typeof(JobService));
		}

		public JobService(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		private JobService() : base()
		{
			LoadSettings();
		}

		public static JobService Instance
		{
			get
			{
				lock (staticLock)
				{
					if (StaticInstance == null)
					{
						StaticInstance = new JobService();
					}
					return StaticInstance;
				}
			}
		}

		/// <summary>
		/// The job list's change events of the service in this process.
		/// </summary>
		public static IJobServiceEvents Events
		{
			get { return Instance; }
		}

		#region Events
		public event JobsChangedEventHandler JobsChanged
		{
			add { lock (lockMe) jobsChanged += value; }
			remove { lock (lockMe) jobsChanged -= value; }
		}

		public event EventHandler<ListChangedEventArgs<BackupJob>> JobListChanged
		{
			add { lock (lockMe) jobListChanged += value; }
			remove { lock (lockMe) jobListChanged -= value; }
		}

		private void OnJobsChanged(DataListChangeType changeType, params BackupJob[] changed)
		{
			updatedTime = DateTimeEx.Now;
			JobsChangedEventHandler handler = jobsChanged;
			EventHandler<ListChangedEventArgs<BackupJob>> listHandler = jobListChanged;
			try
			{
				if (handler != null)
				{
					handler(this, new JobsChangedEventArgs(changeType));
				}
				if (listHandler != null)
				{
					// Its subscribers (the Web API's notifications) map the jobs through caches that ask this
					// daemon, so they run beside the daemon's command thread, not on it.
					ListChangedEventArgs<BackupJob> args = new ListChangedEventArgs<BackupJob>(changed, changeType);
					ThreadPool.QueueUserWorkItem(delegate
					{
						try
						{
							listHandler(this, args);
						}
						catch (Exception e)
						{
							EventLog.LogError(ErrorLevel.NonCritical, "Job Server", new JobsLC().ErrorFiringOnJobsChanged, "Failed to fire the job list changed event", e);
						}
					});
				}
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.NonCritical, "Job Server", new JobsLC().ErrorFiringOnJobsChanged, "Failed to fire the jobs changed event", e);
			}
		}
		#endregion

		#region Store
		/// <summary>
		/// The jobs by key, read from the store on first use.
		/// </summary>
		private Dictionary<string, BackupJob> Jobs
		{
			get
			{
				lock (lockMe)
				{
					if (jobs == null)
					{
						jobs = new Dictionary<string, BackupJob>();
						KeysAndRawSectionData saved = KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob));
						foreach (string key in saved.Keys)
						{
							try
							{
								jobs[key] = new BackupJob(key, saved.RawSectionData);
							}
							catch (Exception e)
							{
								EventLog.LogError(ErrorLevel.Medium, "Job Server", string.Empty, "Unable to load job " + key, e);
							}
						}
						foreach (string key in jobs.Keys)
						{
							int number;
							if (int.TryParse(key, out number) && number >= nextJobKey)
							{
								nextJobKey = number + 1;
							}
						}
					}
					return jobs;
				}
			}
		}

		private BackupJob[] JobsSnapshot()
		{
			lock (lockMe)
			{
				return Jobs.Values.ToArray();
			}
		}

		public string AddJob(BackupJob job)
		{
			string key;
			lock (lockMe)
			{
				Dictionary<string, BackupJob> all = Jobs;
				key = (nextJobKey++).ToString();
				SaveSettings();
				job.Key = key;
				job.SaveSettings();
				all[key] = job;
			}
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Job '{0}' added with key '{1}'", job.Name, key));
			OnJobsChanged(DataListChangeType.ItemAdded, job);
			return key;
		}

		public int PeekNextJobKey()
		{
			lock (lockMe)
			{
				// Reading the jobs first moves the counter past every key already saved.
				Dictionary<string, BackupJob> all = Jobs;
				return nextJobKey;
			}
		}

		public bool UpdateJob(BackupJob job)
		{
			lock (lockMe)
			{
				if (job == null || job.Key == null || !Jobs.ContainsKey(job.Key))
				{
					return false;
				}
				job.SaveSettings();
				Jobs[job.Key] = job;
			}
			OnJobsChanged(DataListChangeType.ItemChanged, job);
			return true;
		}

		public BackupJob FetchJob(string key)
		{
			BackupJob job;
			lock (lockMe)
			{
				if (key == null || !Jobs.TryGetValue(key, out job))
				{
					return null;
				}
			}
			return job;
		}

		public BackupJob[] ListJobs()
		{
			return JobsSnapshot().OrderBy(job => job.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
		}

		public bool RemoveJob(BackupJob job)
		{
			BackupJob stored;
			lock (lockMe)
			{
				if (job == null || job.Key == null || !Jobs.TryGetValue(job.Key, out stored))
				{
					return false;
				}
				Jobs.Remove(job.Key);
			}
			RemoveJobFromQueue(stored.Key);
			BackupJobRuntimeState runtimeState = stored.RuntimeState;
			stored.DeleteSettings();
			if (runtimeState != null)
			{
				runtimeState.DeleteSettings();
			}
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Job '{0}' ({1}) removed", stored.Name, stored.Key));
			OnJobsChanged(DataListChangeType.ItemDeleted, stored);
			return true;
		}

		public string CloneJob(string keyToClone, string newName, string newDescription)
		{
			BackupJob original = FetchJob(keyToClone);
			if (original == null)
			{
				return null;
			}
			BackupJob clone = SettingsBase.CloneLocal(original);
			clone.Name = newName;
			clone.Description = newDescription;
			return AddJob(clone);
		}

		public string CloneJobFromClient(BackupJob job, string newName)
		{
			BackupJob clone = SettingsBase.CloneLocal(job);
			clone.Name = newName;
			return AddJob(clone);
		}

		public DateTime GetLastUpdatedTime()
		{
			return updatedTime;
		}

		public DateTime GetRuntimeStatusUpdatedTime()
		{
			return BackupJobRuntimeState.LastExecutionChangedTimestamp;
		}

		public DateTime GetCSGStatusUpdatedTime()
		{
			return BackupJobRuntimeState.LastCSGJobStatusChangedTimestamp;
		}

		public bool NTBackupJobsExist()
		{
			return JobsSnapshot().Any(job => job.BackupEngine != null && job.BackupEngine.GetType().Name.StartsWith("NTBackup", StringComparison.Ordinal));
		}

		public bool ContainsJob(string name, string notThisKey)
		{
			return JobsSnapshot().Any(job => job.Key != notThisKey && string.Equals(job.Name, name, StringComparison.CurrentCultureIgnoreCase));
		}

		public string EnsureUniqueJobName(string name)
		{
			return EnsureUniqueJobNameExcluding(name, null);
		}

		/// <summary>
		/// The name itself when no other job has it, else the first free "name (n)": "Job (1)"
		/// becomes "Job (2)" when a job already holds "Job (1)".
		/// </summary>
		public string EnsureUniqueJobNameExcluding(string name, string notThisKey)
		{
			if (!ContainsJob(name, notThisKey))
			{
				return name;
			}
			string baseName = name;
			int number = 1;
			Match numbered = Regex.Match(name, @"^(.*) \((\d+)\)$");
			if (numbered.Success)
			{
				baseName = numbered.Groups[1].Value;
				number = int.Parse(numbered.Groups[2].Value);
			}
			string candidate;
			do
			{
				number++;
				candidate = string.Format("{0} ({1})", baseName, number);
			}
			while (ContainsJob(candidate, notThisKey));
			return candidate;
		}

		public void UpdateNextJobSequence(string key, int nextJobSequence)
		{
			BackupJob job = FetchJob(key);
			if (job == null)
			{
				return;
			}
			job.RuntimeState.UpdateNextJobSequence(nextJobSequence);
			job.RuntimeState.SaveSettings();
		}

		public SchOptDailySchedule GetJobSchedule(BackupJob job)
		{
			DailyBackupScheme scheme = job == null || job.Destination == null ? null : job.Destination.BackupScheme as DailyBackupScheme;
			return scheme == null ? null : scheme.Schedule;
		}

		/// <summary>
		/// A dependent job runs on its parent's days and times: when the parent's schedule changes
		/// the dependent job takes the new one and is saved.
		/// </summary>
		public bool UpdateDependentJobSchedule(SchOptDailySchedule oldParentJobSchedule, SchOptDailySchedule newParentJobSchedule, BackupJob dependentJob)
		{
			SchOptDailySchedule schedule = GetJobSchedule(dependentJob);
			if (schedule == null || newParentJobSchedule == null || !dependentJob.IsDependent)
			{
				return false;
			}
			schedule.CopySettingsFrom(newParentJobSchedule);
			return UpdateJob(dependentJob);
		}
		#endregion

		#region Status
		public BackupJobCurrentExecutionStatus FetchCurrentJobStatus(string jobKey)
		{
			BackupJob job = FetchJob(jobKey);
			return job == null ? null : job.RuntimeState.GetCurrentExecutionStatus();
		}

		public BackupJobCurrentExecutionStatus[] FetchCurrentJobStatuses()
		{
			return JobsSnapshot().Select(job => job.RuntimeState.GetCurrentExecutionStatus()).ToArray();
		}

		private BackupJobExecution FindExecution(string executionKey, out BackupJob owner)
		{
			foreach (BackupJob job in JobsSnapshot())
			{
				BackupJobExecution execution = job.RuntimeState.GetExecution(executionKey);
				if (execution != null)
				{
					owner = job;
					return execution;
				}
			}
			owner = null;
			return null;
		}

		public bool IsExecutionQueued(string executionKey)
		{
			BackupJob owner;
			BackupJobExecution execution = FindExecution(executionKey, out owner);
			return execution != null && execution.CurrentStatus == BackupExecutionStatus.Queued;
		}

		public bool JobExecutionCanBeCancelled(string executionKey)
		{
			BackupJob owner;
			BackupJobExecution execution = FindExecution(executionKey, out owner);
			return execution != null && !execution.CurrentStatus.IsFinished;
		}

		public string[] GetInfrastructureFailedJobDisplayNames()
		{
			List<string> names = new List<string>();
			foreach (BackupJob job in JobsSnapshot())
			{
				BackupJobExecution last = job.RuntimeState.LastCompletedExecution;
				if (last != null && last.CurrentStatus == BackupExecutionStatus.Died)
				{
					names.Add(job.Name);
				}
			}
			return names.ToArray();
		}

		/// <summary>
		/// Brings each console communication item up to date that asks for it.
		/// </summary>
		public IServiceConsoleCom[] UpdateInfo(IServiceConsoleCom[] coms)
		{
			foreach (IServiceConsoleCom com in coms)
			{
				if (com.RequiresUpdating())
				{
					com.FetchContent();
				}
			}
			return coms;
		}
		#endregion

		#region Cancel and skip
		public bool CancelJobExecution(string executionKey)
		{
			BackupJob owner;
			BackupJobExecution execution = FindExecution(executionKey, out owner);
			if (execution == null || execution.CurrentStatus.IsFinished)
			{
				return false;
			}
			if (execution.CurrentStatus == BackupExecutionStatus.Queued)
			{
				// A queued run never started: it ends here, with a report saying it was cancelled.
				execution.GenerateCancelledExecutionOfQueuedJobReport(owner);
				execution.CurrentStatus = BackupExecutionStatus.Cancelled;
				execution.SaveSettings();
				return true;
			}
			lock (lockMe)
			{
				cancelledExecutions.Add(executionKey);
			}
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Cancel requested for execution '{0}'", executionKey));
			return true;
		}

		public bool IsJobExecutionCancelled(string executionKey)
		{
			lock (lockMe)
			{
				return cancelledExecutions.Contains(executionKey);
			}
		}

		public bool AcknowledgeCancelJobExecution(string executionKey)
		{
			lock (lockMe)
			{
				if (!cancelledExecutions.Contains(executionKey))
				{
					return false;
				}
				return acknowledgedCancels.Add(executionKey);
			}
		}

		public bool SkipCryptoSafeGuardScan(string executionKey)
		{
			if (!JobExecutionCanBeCancelled(executionKey))
			{
				return false;
			}
			lock (lockMe)
			{
				return csgScanSkips.Add(executionKey);
			}
		}

		public CryptoSafeGuardScanStatus GetCryptoSafeGuardScanStatus(string executionKey)
		{
			lock (lockMe)
			{
				if (cancelledExecutions.Contains(executionKey))
				{
					return CryptoSafeGuardScanStatus.Cancelled;
				}
				return csgScanSkips.Contains(executionKey) ? CryptoSafeGuardScanStatus.Skipped : CryptoSafeGuardScanStatus.Okay;
			}
		}

		public bool AcknowledgeSkipCryptoSafeGuardScan(string executionKey)
		{
			lock (lockMe)
			{
				return csgScanSkips.Remove(executionKey);
			}
		}

		private static string StepKey(string executionKey, string stepName)
		{
			return executionKey + "\n" + stepName;
		}

		public bool SkipJobExecutionStep(string executionKey, string stepName)
		{
			if (!JobExecutionCanBeCancelled(executionKey))
			{
				return false;
			}
			lock (lockMe)
			{
				return stepSkips.Add(StepKey(executionKey, stepName));
			}
		}

		public bool IsJobExecutionStepSkipped(string executionKey, string stepName)
		{
			lock (lockMe)
			{
				return stepSkips.Contains(StepKey(executionKey, stepName));
			}
		}

		public bool AcknowledgeSkipJobExecutionStep(string executionKey, string stepName)
		{
			lock (lockMe)
			{
				return stepSkips.Remove(StepKey(executionKey, stepName));
			}
		}
		#endregion

		#region Running
		public BackupJobOverallStatus UpdateJobForRunNowForConfiguration(string key, RunNowConfiguration runNowConfiguration, out string expectedExecutionKey)
		{
			BackupJob job = FetchJob(key);
			if (job == null || !runNowConfiguration.CommitConfiguration(job))
			{
				expectedExecutionKey = null;
				return BackupJobOverallStatus.NotRunning;
			}
			return UpdateJobForRunNow(job, runNowConfiguration.RunNowTime, out expectedExecutionKey);
		}

		/// <summary>
		/// Saves the job as given and starts (or queues) a run for scheduleTime at once. A job
		/// the licence does not cover is not run.
		/// </summary>
		public BackupJobOverallStatus UpdateJobForRunNow(BackupJob job, DateTime scheduleTime, out string expectedExecutionKey)
		{
			expectedExecutionKey = null;
			if (!UpdateJob(job))
			{
				return BackupJobOverallStatus.NotRunning;
			}
			if (!IsLicensedToRun(job))
			{
				return BackupJobOverallStatus.NotRunning;
			}
			BackupJobExecution execution = JobQueue.Instance.ProcessJobExecution(job, scheduleTime);
			if (execution == null)
			{
				return BackupJobOverallStatus.NotRunning;
			}
			expectedExecutionKey = execution.Key;
			return execution.CurrentStatus == BackupExecutionStatus.Queued ? BackupJobOverallStatus.Queued : BackupJobOverallStatus.Running;
		}

		private bool IsLicensedToRun(BackupJob job)
		{
			// An expired trial no longer counts: backups are then not attempted.
			bool allowTrial = !BAProductManager.GetInstance().IsTrialExpired;
			if (job.IsLicensed(allowTrial))
			{
				return true;
			}
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Job '{0}' is not licensed to run", job.Name));
			return false;
		}

		public void RemoveJobFromQueue(string jobKey)
		{
			BackupJob job = FetchJob(jobKey);
			if (job == null)
			{
				return;
			}
			foreach (BackupJobExecution execution in job.RuntimeState.GetExecutions(BackupExecutionStatus.Queued).GetValueList().Cast<BackupJobExecution>().ToArray())
			{
				execution.GenerateCancelledExecutionOfQueuedJobReport(job);
				execution.CurrentStatus = BackupExecutionStatus.Cancelled;
				execution.SaveSettings();
			}
		}

		/// <summary>
		/// Starts each job whose next run is due; nothing starts while a Windows Server Backup
		/// run on SBS holds the machine.
		/// </summary>
		public void CheckJobExecutions()
		{
			if (DateTimeEx.Now < sbsBackupHoldUntil)
			{
				return;
			}
			foreach (BackupJob job in JobsSnapshot())
			{
				try
				{
					DateTime next = job.RuntimeState.GetNextExecutionTime(false);
					if (next == DateTime.MaxValue || next > DateTimeEx.Now || !IsLicensedToRun(job))
					{
						continue;
					}
					JobQueue.Instance.ProcessJobExecution(job, next);
				}
				catch (Exception e)
				{
					EventLog.LogError(ErrorLevel.Medium, "Job Server", string.Empty, "Unable to check job " + job.Key, e);
				}
			}
		}

		public void CheckRunningExecutions()
		{
			foreach (BackupJob job in JobsSnapshot())
			{
				job.RuntimeState.CheckRunningExecutions(false);
			}
		}

		public void JobExecutionComplete(BackupJobExecution execution)
		{
			JobQueue.Instance.SignalJobExecutionEnded(execution.Key);
			lock (lockMe)
			{
				cancelledExecutions.Remove(execution.Key);
				acknowledgedCancels.Remove(execution.Key);
				csgScanSkips.Remove(execution.Key);
				stepSkips.RemoveWhere(key => key.StartsWith(execution.Key + "\n", StringComparison.Ordinal));
			}
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Execution '{0}' of job '{1}' ended: {2}", execution.Key, execution.JobName, execution.CurrentStatus));
		}

		/// <summary>
		/// A scheduled run that was missed by more than the job's late time, and that the job does
		/// not run late, gets a report saying it was missed, once.
		/// </summary>
		public void CheckForMissedJobs()
		{
			DateTime now = DateTimeEx.Now;
			foreach (BackupJob job in JobsSnapshot())
			{
				if (job.LateExecutionsMustRun || job.JobNotSetup || job.RuntimeState.HasNeverBeenRun)
				{
					continue;
				}
				// A missed run reported before is the last execution taken in: the search goes on after it.
				DateTime from = job.RuntimeState.LastActionTime;
				BackupJobExecution last = job.RuntimeState.LastCompletedExecution;
				if (last != null && last.RuntimeInstance != null && last.RuntimeInstance.ScheduleTime >= from)
					from = last.RuntimeInstance.ScheduleTime.AddSeconds(1);
				DateTime missed = job.GetNextBackupTimeFrom(from);
				if (missed == DateTime.MinValue || missed >= now - job.MaxLateTime)
				{
					continue;
				}
				BackupJobExecution execution = job.CreateExecution(missed);
				if (execution != null)
				{
					execution.GenerateMissedExecutionReport(job);
				}
			}
		}

		public void SanityCheckJobRuntimeStates(bool removeQueuedExecutions)
		{
			foreach (BackupJob job in JobsSnapshot())
			{
				job.RuntimeState.CheckExecutionIntegrity(removeQueuedExecutions);
			}
		}

		/// <summary>
		/// Drops the saved runtime states of jobs that no longer exist.
		/// </summary>
		public void CleanupJobRuntimeStates()
		{
			HashSet<string> keys = new HashSet<string>(JobsSnapshot().Select(job => job.Key));
			foreach (string key in KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobRuntimeState)))
			{
				if (!keys.Contains(key))
				{
					new BackupJobRuntimeState(key).DeleteSettings();
				}
			}
		}

		public void ResetCheckDates()
		{
			lastNotificationCheck = DateTimeEx.Now;
			sbsBackupHoldUntil = DateTime.MinValue;
		}
		#endregion

		#region Notifications and licensing
		/// <summary>
		/// Sends each job's notifications (reminders, reports) that fall due since the last check.
		/// </summary>
		public void CheckJobNotifications()
		{
			DateTime from = lastNotificationCheck;
			DateTime to = DateTimeEx.Now;
			lastNotificationCheck = to;
			foreach (BackupJob job in JobsSnapshot())
			{
				if (job.Notifications == null)
				{
					continue;
				}
				foreach (NotificationSettings notification in job.Notifications.MyNotifications)
				{
					try
					{
						if (notification.ShouldRunForJobBetween(job, from, to))
						{
							EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format(JobServiceStrings.lsSendingNotificationForJobFormat, notification.NotificationType, job.Name));
							notification.Send(job);
						}
					}
					catch (Exception e)
					{
						EventLog.LogError(ErrorLevel.Medium, "Job Server", string.Empty, "Unable to send a notification for job " + job.Name, e);
					}
				}
			}
		}

		/// <summary>
		/// Sends the trial's warning or expiry mail, once, to the e-mail recipients of the jobs'
		/// notifications.
		/// </summary>
		public void CheckLicensing()
		{
			BAProductManager productManager = BAProductManager.GetInstance();
			bool isExpiry;
			WelmeVio.Web.Mail.MailContent mail = productManager.GetTrialEmailIfNecessary(out isExpiry);
			if (mail == null)
			{
				return;
			}
			bool sent = false;
			foreach (BackupJob job in JobsSnapshot())
			{
				if (job.Notifications == null)
				{
					continue;
				}
				foreach (NotificationSettings notification in job.Notifications.MyNotifications)
				{
					EmailAddressKeysList recipients = notification.Recipients as EmailAddressKeysList;
					if (recipients == null || recipients.Count == 0)
					{
						continue;
					}
					try
					{
						NotificationService.GetInstance().SendEmail(recipients.GetMailRecipients(), mail);
						sent = true;
					}
					catch (Exception e)
					{
						EventLog.LogError(ErrorLevel.Medium, "Job Server", string.Empty, "Unable to send the trial mail", e);
					}
				}
			}
			if (sent)
			{
				productManager.MarkEmailAsSent(isExpiry);
			}
		}
		#endregion

		#region SBS
		/// <summary>
		/// A Windows Server Backup run on SBS is about to start: no job starts until its Exchange
		/// consistency check has had the given number of seconds.
		/// </summary>
		public void WBAdminBackupIsAboutToStartOnSBS(int exchangeConsistencyCheckTimeout)
		{
			sbsBackupHoldUntil = DateTimeEx.Now.AddSeconds(exchangeConsistencyCheckTimeout);
			EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format("Windows Server Backup starting on SBS: jobs held until {0}", sbsBackupHoldUntil));
		}

		public void CheckNextBackupTaskForSBS()
		{
			if (sbsBackupHoldUntil != DateTime.MinValue && DateTimeEx.Now >= sbsBackupHoldUntil)
			{
				sbsBackupHoldUntil = DateTime.MinValue;
				EventLog.LogEvent(EventLevel.Info, "Job Server", "Windows Server Backup hold on SBS ended");
			}
		}
		#endregion

		#region Destination analysis
		public bool DestinationAnalysis_Start(DestinationAnalyser analyser)
		{
			lock (lockMe)
			{
				runningAnalysis = analyser;
			}
			return analyser.LaunchAnalysisProcess();
		}

		public bool DestinationAnalysis_IsRunning(out string error)
		{
			error = string.Empty;
			DestinationAnalyser started;
			lock (lockMe)
			{
				started = runningAnalysis;
			}
			if (started == null)
			{
				return false;
			}
			try
			{
				DestinationAnalyser current = DestinationAnalyser.CreateFromSettings(started.Key);
				if (!current.Completed && current.DoesAnalysisTakesLongerThanAllowed())
				{
					current.ReportTimeout();
				}
				if (!current.Completed)
				{
					return true;
				}
				if (!current.Succeeded)
				{
					error = current.Details;
				}
				return false;
			}
			catch (Exception e)
			{
				error = e.Message;
				return false;
			}
		}
		#endregion

		#region History cleanup
		/// <summary>
		/// Cleanup in three stages: the history of jobs that no longer exist, then the oldest
		/// runs moved out of the live history, then the archive trimmed.
		/// </summary>
		public void CleanupHistory()
		{
			BackupHistory history = BackupHistory.GetInstance();
			HashSet<string> keys = new HashSet<string>(JobsSnapshot().Select(job => job.Key));
			foreach (ExecutionKey key in history.GetAllExecutionKeysSnapshot())
			{
				if (keys.Contains(key.JobKey))
				{
					continue;
				}
				BackupJobExecution execution = history.FetchExecution(key);
				if (execution != null)
				{
					history.RemoveExecutionFromTable(execution, true);
				}
			}
			CleanupHistoryToArchive();
			CleanupArchive();
		}

		/// <summary>The runs by their start, oldest first (a run without a summary before all).</summary>
		private static List<ExecutionKey> OldestFirst(BackupHistory history, List<ExecutionKey> runs)
		{
			return runs.OrderBy(key => history.FetchExecutionSummary(key.Key, false)?.StartDateTime ?? DateTime.MinValue).ToList();
		}

		/// <summary>
		/// Keeps the newest runs in the live history; the older ones leave it (their files stay).
		/// </summary>
		public void CleanupHistoryToArchive()
		{
			BackupHistory history = BackupHistory.GetInstance();
			List<ExecutionKey> all = history.GetAllExecutionKeysSnapshot();
			if (all.Count <= MaxUnarchivedExecutions)
			{
				return;
			}
			all = OldestFirst(history, all);
			history.RemoveFromMemory(all.Take(all.Count - MaxUnarchivedExecutions).ToList());
		}

		/// <summary>
		/// Deletes the oldest runs, files too, beyond the most the history and archive hold (the
		/// runs whose summaries are kept, in the live history or not).
		/// </summary>
		public void CleanupArchive()
		{
			BackupHistory history = BackupHistory.GetInstance();
			List<ExecutionKey> all = KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobExecutionSummary)).Select(key => new ExecutionKey(key)).ToList();
			if (all.Count <= MaxArchivedExecutions)
			{
				return;
			}
			all = OldestFirst(history, all);
			foreach (ExecutionKey key in all.Take(all.Count - MaxArchivedExecutions))
			{
				BackupJobExecution execution = history.FetchExecution(key);
				if (execution != null)
				{
					// Its summary taken in first, so that it is deleted with the run.
					history.FetchExecutionSummary(key.Key, true);
					history.RemoveExecutionFromTable(execution, true);
				}
			}
		}
		#endregion
	}
}
