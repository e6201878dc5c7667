using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Logging;

namespace WelmeVio.BA.Poller
{
	/// <summary>
	/// The client's copy of the BA daemon's jobs and of their current run statuses. A refresh asks
	/// the daemon when its job list and run statuses last changed and fetches again only what
	/// changed since the copy was taken, raising JobContentUpdated or JobExecutionContentUpdated.
	/// </summary>
	public class JobCache
	{
		private static readonly Lazy<JobCache> instance = new Lazy<JobCache>(() => new JobCache());

		private readonly object sync = new object();
		private BackupJob[] jobs = new BackupJob[0];
		private Dictionary<string, BackupJobCurrentExecutionStatus> statuses = new Dictionary<string, BackupJobCurrentExecutionStatus>();
		private DateTime jobsUpdatedTime = DateTime.MinValue;
		private DateTime statusesUpdatedTime = DateTime.MinValue;
		private bool jobsFetched;
		private bool statusesFetched;

		public static JobCache Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// When the daemon's jobs or run statuses last changed, as of the last fetch.
		/// </summary>
		public DateTime TimeStamp
		{
			get { lock (sync) { return jobsUpdatedTime > statusesUpdatedTime ? jobsUpdatedTime : statusesUpdatedTime; } }
		}

		public event EventHandler JobContentUpdated;
		public event EventHandler JobExecutionContentUpdated;

		private static IJobService Jobs
		{
			get { return FlexibleBADaemonProxy.Instance.Jobs; }
		}

		/// <summary>
		/// Fetches the jobs again when the daemon's list changed since the last fetch.
		/// </summary>
		public void RefreshJobsContent(RefreshOptions option)
		{
			DateTime updated = Jobs.GetLastUpdatedTime();
			bool changed;
			lock (sync)
			{
				changed = !jobsFetched || updated != jobsUpdatedTime;
				if (changed)
				{
					jobs = Jobs.ListJobs() ?? new BackupJob[0];
					jobsUpdatedTime = updated;
					jobsFetched = true;
				}
			}
			if (changed)
			{
				Raise(JobContentUpdated);
			}
		}

		/// <summary>
		/// Fetches the run statuses again when a run started, ended or was queued since the last
		/// fetch.
		/// </summary>
		public void RefreshJobsExecutionContent(RefreshOptions option)
		{
			DateTime updated = Jobs.GetRuntimeStatusUpdatedTime();
			bool changed;
			lock (sync)
			{
				changed = !statusesFetched || updated != statusesUpdatedTime;
				if (changed)
				{
					statuses = (Jobs.FetchCurrentJobStatuses() ?? new BackupJobCurrentExecutionStatus[0])
						.Where(status => status != null)
						.ToDictionary(status => status.JobKey);
					statusesUpdatedTime = updated;
					statusesFetched = true;
				}
			}
			if (changed)
			{
				Raise(JobExecutionContentUpdated);
			}
		}

		private void Raise(EventHandler handler)
		{
			if (handler == null)
			{
				return;
			}
			try
			{
				handler(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.Minor, "JobCache", string.Empty, "A job cache subscriber failed", e);
			}
		}

		/// <summary>
		/// The jobs, fetched again first when the daemon's list changed since the last fetch (a
		/// process that no poller refreshes, such as the service's web hosts, sees new jobs too).
		/// </summary>
		public BackupJob[] GetJobs()
		{
			RefreshJobsContent(RefreshOptions.WaitForRefreshToComplete);
			lock (sync)
			{
				return jobs;
			}
		}

		public BackupJob GetJobByKey(string key)
		{
			return GetJobs().FirstOrDefault(job => job.Key == key);
		}

		/// <summary>
		/// The job's current run status, or null when the daemon reported none for it; fetched
		/// again first when a run started, ended or was queued since the last fetch (the service's
		/// web hosts, which no poller refreshes, see a run end too).
		/// </summary>
		public BackupJobCurrentExecutionStatus GetCurrentExecutionStatusByJobKey(string jobKey)
		{
			RefreshJobsExecutionContent(RefreshOptions.WaitForRefreshToComplete);
			lock (sync)
			{
				BackupJobCurrentExecutionStatus status;
				return jobKey != null && statuses.TryGetValue(jobKey, out status) ? status : null;
			}
		}
	}
}
