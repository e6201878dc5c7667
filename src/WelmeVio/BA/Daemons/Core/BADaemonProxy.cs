/*
 * Client-side proxies that turn job-service calls into named daemon commands and send them through
 * the inherited invoke path. BADaemonProxy_Base holds what these proxies share: the
 * connection-error handler, a redirected flag, and a no-sponsorship switch applied to each command
 * it builds. Its invoke overrides raise the connection-error event, wait one second and rethrow
 * when the remote call fails. BADaemonProxy_JobService wraps each job operation as an Invoke with
 * named CommandParameters, casts the returned object to the method's return type, and writes audit
 * entries for some changes.
 */
using System;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Config;
using WelmeVio.Daemons;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;
using WelmeVio.Text;
using IDesign.Helpers;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.Activities.RemoteWrappers;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.Daemons.Core
{
	[Serializable]
	public abstract class BADaemonProxy_Base : FlexibleDaemonProxy
	{
		/// <summary>
		/// Marked NonSerialized, so a copy of the proxy that is rebuilt from serialized form has
		/// this handler set to null.
		/// </summary>
		[NonSerialized]
		protected BADaemonConnectionErrorEventHandler baDaemonConnectionError;

		/// <summary>
		/// When set, GetService in the derived proxies returns a proxy built on
		/// FlexibleBADaemonProxy.Instance instead of the service object held by the daemon that
		/// runs the command.
		/// </summary>
		protected bool redirected;
		/// <summary>
		/// Read by BuildCommand. Once this is true it stays true for this instance, because nothing
		/// here clears it.
		/// </summary>
		protected bool noSponsorship;

		/// <summary>
		/// The getter has a side effect: it switches this same instance to no-sponsorship and
		/// returns it. Every later command built by the instance is affected, not just the next
		/// call, and fluent use such as new X(...).WithNoSponsorship relies on this.
		/// </summary>
		public BADaemonProxy_Base WithNoSponsorship
		{
			get
			{
				noSponsorship = true;
				return this;
			}
		}

		protected BADaemonProxy_Base(ICommandInvoker commandInvoker, bool redirected, BADaemonConnectionErrorEventHandler baDaemonConnectionError)
			: base(commandInvoker)
		{
			this.redirected = redirected;
			this.baDaemonConnectionError = baDaemonConnectionError;
		}

		/// <summary>
		/// Copies the invoker, the redirected flag and the error handler but not noSponsorship. A
		/// copy of a no-sponsorship proxy therefore starts with sponsorship on again.
		/// </summary>
		protected BADaemonProxy_Base(BADaemonProxy_Base source)
			: base(source.Invoker)
		{
			redirected = source.redirected;
			baDaemonConnectionError = source.baDaemonConnectionError;
		}

		public override CommandDaemon GetDefaultCommandDaemon()
		{
			return BACommandDaemon.GetInstance();
		}

		/// <summary>
		/// The callback of a command begun without waiting: ends it, so its async handle is
		/// closed (a failure of the command surfaces here).
		/// </summary>
		protected void EnsureCommandEnded(IAsyncResult result)
		{
			((ICommandAsyncResult)result).EndInvoke();
		}

		/// <summary>
		/// Fires the handler through EventsHelper.UnsafeFire, with this proxy as sender and new,
		/// empty event args.
		/// </summary>
		private void OnBADaemonConnectionError()
		{
			EventsHelper.UnsafeFire(baDaemonConnectionError, this, new BADaemonConnectionErrorEventArgs());
		}

		/// <summary>
		/// Lets the base build the command and then, when noSponsorship is set, returns the
		/// command's WithNoSponsorship form instead. The as-cast yields null if that form is not a
		/// FlexibleParameterizedDaemonCommand.
		/// </summary>
		protected override FlexibleParameterizedDaemonCommand BuildCommand(ParameterizedDaemonCommandOptions options, string serviceMethodName, CommandParameter[] parameters)
		{
			FlexibleParameterizedDaemonCommand cmd = base.BuildCommand(options, serviceMethodName, parameters);
			if (noSponsorship)
				return cmd.WithNoSponsorship as FlexibleParameterizedDaemonCommand;
			else
				return cmd;
		}

		/// <summary>
		/// Only RemotingServerException is handled here. A TimeoutException thrown while beginning
		/// the call passes through without raising the connection-error event, unlike in the
		/// synchronous Invoke overloads.
		/// </summary>
		public override ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, object asyncState)
		{
			try
			{
				return base.BeginInvoke(command, commandAsyncCallback, asyncState);
			}
			catch (RemotingServerException)
			{
				OnBADaemonConnectionError();
				// The one-second pause runs on the caller's thread before the rethrow, so each
				// failed call takes at least that long. The bare throw keeps the original stack
				// trace.
				Thread.Sleep(1000);
				throw;
			}
		}

		/// <summary>
		/// Handles failures like BeginInvoke, but also treats a TimeoutException as a connection
		/// error.
		/// </summary>
		public override ICommand Invoke(ICommand command)
		{
			try
			{
				return base.Invoke(command);
			}
			catch (RemotingServerException)
			{
				OnBADaemonConnectionError();
				Thread.Sleep(1000);
				throw;
			}
			catch (TimeoutException)
			{
				OnBADaemonConnectionError();
				Thread.Sleep(1000);
				throw;
			}
		}

		/// <summary>
		/// Writes verbose log entries on entry, on success and on each failure with the exception
		/// text. Apart from that logging, it handles both failure types like the overload without a
		/// timeout.
		/// </summary>
		public override ICommand Invoke(ICommand command, TimeSpan timeout)
		{
			EventLog.LogDebugVerbose("IPC",
				"FlexibleBADaemonProxy.Invoke - Enter",
				"Called for {0}".FormatWith(command));

			try
			{
				ICommand result = base.Invoke(command, timeout);
				EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.Invoke - Exit (success)");
				return result;
			}
			catch (RemotingServerException ex)
			{
				EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.Invoke", "Exception during invoke - {0}".FormatWith(ex));
				OnBADaemonConnectionError();
				Thread.Sleep(1000);
				throw;
			}
			catch (TimeoutException ex)
			{
				EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.Invoke", "Timeout during invoke - {0}".FormatWith(ex));
				OnBADaemonConnectionError();
				Thread.Sleep(1000);
				throw;
			}
		}
	}

	/// <summary>
	/// Typed client for the daemon's job service. Each method sends a command named after itself,
	/// with parameter names that match its arguments, then casts the reply. The compiler does not
	/// check these strings, and a reply of the wrong type throws at the cast.
	/// </summary>
	[Serializable]
	public class BADaemonProxy_JobService : BADaemonProxy_Base, IJobService
	{
		public BADaemonProxy_JobService(BADaemonProxy_Base source)
			: base(source)
		{
		}

		/// <summary>
		/// Unless the proxy is redirected, the service is the JobService of the daemon that runs
		/// the command, so that daemon must be a BACommandDaemon for the cast to succeed.
		/// </summary>
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
				return new BADaemonProxy_JobService(FlexibleBADaemonProxy.Instance).WithNoSponsorship;
			else
				return ((BACommandDaemon)daemonCommand.CommandDaemon).JobService;
		}

		public virtual bool DestinationAnalysis_Start(DestinationAnalyser analyser)
		{
			return (bool)Invoke("DestinationAnalysis_Start", new CommandParameter("analyser", analyser));
		}

		/// <summary>
		/// The error parameter goes out ByRef holding an empty string and is read back from the
		/// parameter after the call. The out value is therefore whatever the daemon wrote into it.
		/// </summary>
		public virtual bool DestinationAnalysis_IsRunning(out string error)
		{
			error = string.Empty;
			CommandParameter errorCP = new CommandParameter("error", error, CommandParameterOptions.ByRef);
			bool result = (bool)Invoke("DestinationAnalysis_IsRunning", errorCP);
			error = (string)errorCP.Value;
			return result;
		}

		public virtual BackupJob FetchJob(string key)
		{
			return (BackupJob)Invoke("FetchJob", new CommandParameter("key", key));
		}

		public virtual BackupJobCurrentExecutionStatus[] FetchCurrentJobStatuses()
		{
			return (BackupJobCurrentExecutionStatus[])Invoke("FetchCurrentJobStatuses");
		}

		public virtual BackupJob[] ListJobs()
		{
			return (BackupJob[])Invoke("ListJobs");
		}

		/// <summary>
		/// expectedExecutionKey is sent as a parameter that has only a name, and its Value is read
		/// once the call returns.
		/// </summary>
		public virtual BackupJobOverallStatus UpdateJobForRunNowForConfiguration(string key, RunNowConfiguration runNowConfiguration, out string expectedExecutionKey)
		{
			CommandParameter expectedExecutionKeyCP = new CommandParameter("expectedExecutionKey");
			BackupJobOverallStatus result = (BackupJobOverallStatus)Invoke(
				"UpdateJobForRunNowForConfiguration",
				new CommandParameter("key", key),
				new CommandParameter("runNowConfiguration", runNowConfiguration),
				expectedExecutionKeyCP);
			expectedExecutionKey = (string)expectedExecutionKeyCP.Value;
			return result;
		}

		/// <summary>
		/// The audit entry is written only after the remote add returns a key. If Invoke throws,
		/// nothing is logged.
		/// </summary>
		public virtual string AddJob(BackupJob job)
		{
			string key = (string)Invoke("AddJob", new CommandParameter("job", job));

			LoggingHelper.LogAudit(this,
				AuditLogStrings.lsAddJob.FormatWith(
					job.Name, key));

			return key;
		}

		public virtual string CloneJob(string keyToClone, string newName, string newDescription)
		{
			string key = (string)Invoke("CloneJob",
				new CommandParameter("keyToClone", keyToClone),
				new CommandParameter("newName", newName),
				new CommandParameter("newDescription", newDescription));

			LoggingHelper.LogAudit(this,
				AuditLogStrings.lsCloneJob.FormatWith(
				   keyToClone, key));

			return key;
		}

		/// <summary>
		/// Unlike CloneJob, this method writes no audit entry.
		/// </summary>
		public virtual string CloneJobFromClient(BackupJob job, string newName)
		{
			string key = (string)Invoke("CloneJobFromClient",
				new CommandParameter("job", job),
				new CommandParameter("newName", newName));

			return key;
		}

		public virtual bool CancelJobExecution(string executionKey)
		{
			return (bool)Invoke("CancelJobExecution", new CommandParameter("executionKey", executionKey));
		}

		public bool IsJobExecutionCancelled(string executionKey)
		{
			return (bool)Invoke("IsJobExecutionCancelled", new CommandParameter("executionKey", executionKey));
		}

		public bool AcknowledgeCancelJobExecution(string executionKey)
		{
			return (bool)Invoke("AcknowledgeCancelJobExecution", new CommandParameter("executionKey", executionKey));
		}

        public virtual bool SkipCryptoSafeGuardScan(string executionKey) 
        {
            return (bool)Invoke("SkipCryptoSafeGuardScan", new CommandParameter("executionKey", executionKey));
        }

        public CryptoSafeGuardScanStatus GetCryptoSafeGuardScanStatus(string executionKey)
        {
            return (CryptoSafeGuardScanStatus) Invoke("GetCryptoSafeGuardScanStatus", new CommandParameter("executionKey", executionKey));
        }

        public bool AcknowledgeSkipCryptoSafeGuardScan(string executionKey)
        {
            return (bool)Invoke("AcknowledgeSkipCryptoSafeGuardScan", new CommandParameter("executionKey", executionKey));
        }

        public bool SkipJobExecutionStep(string executionKey, string stepName)
        {
            return (bool)Invoke("SkipJobExecutionStep", new CommandParameter("executionKey", executionKey), new CommandParameter("stepName", stepName));
        }

        public bool IsJobExecutionStepSkipped(string executionKey, string stepName)
        {
            return (bool)Invoke("IsJobExecutionStepSkipped", new CommandParameter("executionKey", executionKey), new CommandParameter("stepName", stepName));
        }

        public bool AcknowledgeSkipJobExecutionStep(string executionKey, string stepName)
        {
            return (bool)Invoke("AcknowledgeSkipJobExecutionStep", new CommandParameter("executionKey", executionKey), new CommandParameter("stepName", stepName));
        }

        /// <summary>
        /// A null reply comes through the nullable cast and is treated as false.
        /// </summary>
        public virtual bool ContainsJob(string name, string notThisKey)
		{
			var result = (bool?)Invoke(
				"ContainsJob",
				new CommandParameter("name", name),
				new CommandParameter("notThisKey", notThisKey));
			return result ?? false;
		}

		public string EnsureUniqueJobName(string name)
		{
			return (string)Invoke(
				"EnsureUniqueJobName",
				new CommandParameter("name", name));
		}

		public string EnsureUniqueJobNameExcluding(string name, string notThisKey)
		{
			// The registry switch TestSimulateJobNameCheckTimeout makes this throw a
			// TimeoutException before any command is sent. Because the throw happens outside
			// Invoke, the connection-error event does not fire and there is no one-second wait.
			if (ConfigHelper.RegistryOnly.GetPropertyAsBool(string.Empty, "TestSimulateJobNameCheckTimeout", false))
			{
				throw new TimeoutException("TestSimulateJobNameCheckTimeout");
			}

			return (string)Invoke(
				"EnsureUniqueJobNameExcluding",
				new CommandParameter("name", name),
				new CommandParameter("notThisKey", notThisKey));
		}

		public virtual bool NTBackupJobsExist()
		{
			return (bool)Invoke("NTBackupJobsExist");
		}

		/// <summary>
		/// This method never throws. Any exception, a null reply or an empty array all return the
		/// coms passed in, so the caller gets its input back whenever the daemon gives no usable
		/// result.
		/// </summary>
		public virtual IServiceConsoleCom[] UpdateInfo(
			IServiceConsoleCom[] coms)
		{
			try
			{
				IServiceConsoleCom[] result =
					(IServiceConsoleCom[])this.Invoke("UpdateInfo", new CommandParameter("coms", coms));
				if ((result == null) || result.Length == 0)
					result = coms;
				return result;
			}
			catch (Exception)
			{
			   return coms;
			}
		}

		public virtual BackupJobCurrentExecutionStatus FetchCurrentJobStatus(string jobKey)
		{
			return (BackupJobCurrentExecutionStatus)Invoke(
				 "FetchCurrentJobStatus",
				 new CommandParameter("jobKey", jobKey));
		}

		/// <summary>
		/// The deletion is audit-logged only when the daemon returns true.
		/// </summary>
		public virtual bool RemoveJob(BackupJob job)
		{
			bool result =
				 (bool)Invoke(
				 "RemoveJob",
				 new CommandParameter("job", job));

			if (result)
			{
				LoggingHelper.LogAudit(this,
					AuditLogStrings.lsDeleteJob.FormatWith(job.Name, job.Key));
			}

			return result;
		}

		public virtual bool UpdateJob(BackupJob job)
		{
			return (bool)Invoke("UpdateJob", new CommandParameter("job", job));
		}

		public virtual BackupJobOverallStatus UpdateJobForRunNow(
			BackupJob job,
			DateTime scheduleTime,
			out string expectedExecutionKey)
		{
			CommandParameter expectedExecutionKeyCP = new CommandParameter("expectedExecutionKey");
			BackupJobOverallStatus result =
				(BackupJobOverallStatus)Invoke(
					"UpdateJobForRunNow",
					new CommandParameter("job", job),
					new CommandParameter("scheduleTime", scheduleTime),
					expectedExecutionKeyCP);

			expectedExecutionKey = (string)expectedExecutionKeyCP.Value;
			return result;
		}

		public virtual void RemoveJobFromQueue(string jobKey)
		{
			Invoke("RemoveJobFromQueue", new CommandParameter("jobKey", jobKey));
		}

		public virtual void CleanupJobRuntimeStates()
		{
			Invoke("CleanupJobRuntimeStates");
		}

		public virtual DateTime GetLastUpdatedTime()
		{
			return (DateTime)Invoke("GetLastUpdatedTime");
		}

		public virtual DateTime GetRuntimeStatusUpdatedTime()
		{
			return (DateTime)Invoke("GetRuntimeStatusUpdatedTime");
		}

		public virtual DateTime GetCSGStatusUpdatedTime()
		{
			return (DateTime)Invoke("GetCSGStatusUpdatedTime");
		}

		public virtual string[] GetInfrastructureFailedJobDisplayNames()
		{
			return (string[])Invoke("GetInfrastructureFailedJobDisplayNames");
		}

		public virtual bool IsExecutionQueued(string executionKey)
		{
			return (bool)Invoke("IsExecutionQueued", new CommandParameter("executionKey", executionKey));
		}

		public virtual void JobExecutionComplete(BackupJobExecution execution)
		{
			Invoke("JobExecutionComplete", new CommandParameter("execution", execution));
		}

		public void WBAdminBackupIsAboutToStartOnSBS(int exchangeConsistencyCheckTimeout)
		{
			this.Invoke("WBAdminBackupIsAboutToStartOnSBS", new CommandParameter("exchangeConsistencyCheckTimeout", exchangeConsistencyCheckTimeout));
		}

		public void CheckNextBackupTaskForSBS()
		{
			this.Invoke("CheckNextBackupTaskForSBS");
		}

		public void CheckRunningExecutions()
		{
			this.Invoke("CheckRunningExecutions");
		}

		public void CheckJobExecutions()
		{
			this.Invoke("CheckJobExecutions");
		}

		public void CheckForMissedJobs()
		{
			this.Invoke("CheckForMissedJobs");
		}

		public bool JobExecutionCanBeCancelled(string executionKey)
		{
			return (bool)this.Invoke("JobExecutionCanBeCancelled", new CommandParameter("executionKey", executionKey));
		}

		public void CheckJobNotifications()
		{
			this.Invoke("CheckJobNotifications");
		}

		public void CheckLicensing()
		{
			this.Invoke("CheckLicensing");
		}

		public void ResetCheckDates()
		{
			this.Invoke("ResetCheckDates");
		}

		public void CleanupHistory()
		{
			this.Invoke("CleanupHistory");
		}

		public void CleanupHistoryToArchive()
		{
			this.Invoke("CleanupHistoryToArchive");
		}
		public void CleanupArchive()
		{
			this.Invoke("CleanupArchive");
		}
		public virtual int PeekNextJobKey()
		{
			return (int)Invoke("PeekNextJobKey");
		}

		public SchOptDailySchedule GetJobSchedule(BackupJob job)
		{
			return (SchOptDailySchedule)Invoke("GetJobSchedule", new CommandParameter("job", job));
		}

		public bool UpdateDependentJobSchedule(
			SchOptDailySchedule oldParentJobSchedule,
			SchOptDailySchedule newParentJobSchedule,
			BackupJob dependentJob)
		{
			return (bool)Invoke(
				"UpdateDependentJobSchedule",
				new CommandParameter("oldParentJobSchedule", oldParentJobSchedule),
				new CommandParameter("newParentJobSchedule", newParentJobSchedule),
				new CommandParameter("dependentJob", dependentJob));
		}

		public void SanityCheckJobRuntimeStates(bool removeQueuedExecutions)
		{
			this.Invoke(
				"SanityCheckJobRuntimeStates",
				new CommandParameter("removeQueuedExecutions", removeQueuedExecutions));
		}

		/// <summary>
		/// Each String.Format("{0}", x) returns x itself, so the command and parameter names are
		/// just UpdateNextJobSequence, key and nextJobSequence.
		/// </summary>
		public void UpdateNextJobSequence(string key, int nextJobSequence)
		{
			this.Invoke(String.Format("{0}", "UpdateNextJobSequence"),
				new CommandParameter(String.Format("{0}", "key"), key),
				new CommandParameter(String.Format("{0}", "nextJobSequence"), nextJobSequence));
		}
	}
}
