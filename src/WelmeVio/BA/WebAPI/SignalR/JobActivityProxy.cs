/*
 * Pushes job and activity updates to clients whenever job content changes. Each event first
 * broadcasts up to seven of the most recently modified jobs. It then builds an activity list from
 * current executions, newest first, and tops it up from the history cache's past summaries, so up
 * to seven activities reach clients. A static flag stops handler runs from overlapping. The key of
 * the newest current execution is kept between events to decide whether the history cache needs a
 * refresh.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using WelmeVio.BA.BackupJobs;
	using WelmeVio.BA.Poller;
	using WelmeVio.BA.WebAPI.Helpers;
	using WelmeVio.BA.WebAPI.Models;
	using WelmeVio.Logging;

	class JobActivityProxy : NotificationsProxy, INotificationSource
    {
	    static readonly JobActivityProxy _instance;
		/// <summary>
		/// Holds 0 when idle and 1 while a handler runs; it is static, but only the singleton
		/// instance is ever created.
		/// </summary>
		static int refreshHappening;
		/// <summary>
		/// Key of the newest current execution from the last event that had any; it stays set when
		/// later events find none.
		/// </summary>
		string lastJobsKey = null;

	    static JobActivityProxy()
	    {
		    _instance = new JobActivityProxy();
	    }
	    JobActivityProxy()
	    {
	    }

	    public static JobActivityProxy Instance
	    {
		    get
		    {
			    return _instance;
		    }
	    }

	    #region Overrides of NotificationsProxy
	    protected override void Subscribe()
	    {
		    NotificationHandler.Instance.JobContentUpdated += OnJobContentUpdated;
	    }
	    protected override void Unsubscribe()
	    {
		    NotificationHandler.Instance.JobContentUpdated -= OnJobContentUpdated;
	    }
	    #endregion
		string INotificationSource.Name { get { return "JobNotificationsSource"; } }

		private void OnJobContentUpdated(object sender, EventArgs eventArgs)
		{
			// Exchange sets the flag and returns the old value atomically, so an event that
			// arrives while another run holds the flag is dropped, not queued.
			if (1 == Interlocked.Exchange(ref refreshHappening, 1))
			{
				EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Already handling event - returning");
				return;
			}

			EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Locked event handler");
			try
			{
				var lastModified = JobCache.Instance.GetJobs().OrderByDescending(job => job.SettingsValidityDate).ToList();

				if (lastModified.Count > 0)
				{
					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", String.Format("Got last job: {0}", lastModified.FirstOrDefault()));
					// Each mapped job gets a container built from the full sorted list, not only
					// from the seven that are sent.
					IList<Models.BackupJob> lastJobs = lastModified.Take(7).Select(job =>
							MapperHelper.Map<Models.BackupJob>(job, new BackupJobsContainer(lastModified))).ToList();

					NotifyClients(JobNotificationTypes.JobModified, lastJobs);
				}


				//
				// Get the top 7 most recent activities
				//
				var backupActivities =
				JobCache.Instance.GetJobs().SelectMany
					(
						job => job.RuntimeState.GetExecutions(),
						(job, execution) => new { job, execution }
					)
					.OrderByDescending(a => a.execution.CreateDate)
					.Select(a => MapperHelper.Map<Activity>(a.execution))
					.ToList();


				const int topActivitiesCount = 7;

				int totalToLoadCount = topActivitiesCount;

				if (backupActivities.Count > 0)
				{
					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", String.Format("Got {0} current activities", backupActivities.Count));
					lastJobsKey = backupActivities.First().Key;
				}

				// Past activities only fill the slots left over from seven; with seven or more
				// current executions only the seven newest of them are sent.
				totalToLoadCount = totalToLoadCount - backupActivities.Count;

				// For example, 9 current executions give 7 - 9 = -2, so the seven newest are sent
				// and history is never read; the return still runs the finally block that clears
				// the flag.
				if (totalToLoadCount <= 0)
				{
					NotifyClients(JobNotificationTypes.JobActivityModified, backupActivities.Take(topActivitiesCount).ToList());
					return;
				}

				var backupExecutionActivities = HistoryCache.Instance.GetSummaries().ToList();

				EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", String.Format("Got {0} previous execution summaries", backupExecutionActivities.Count));

				// Refresh when history is empty, or when its first summary's key differs from the
				// newest current execution key; the summaries are then read again.
				if (backupExecutionActivities.Count == 0 || (lastJobsKey != null && backupExecutionActivities.First().Key != lastJobsKey))
				{
					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Refreshing history cache");
					HistoryCache.Instance.RefreshMe(RefreshOptions.NoWait);

					backupExecutionActivities = HistoryCache.Instance.GetSummaries().ToList();

					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Done refreshing history cache");
				}


				// With 3 current executions, totalToLoadCount is 4, so the four past summaries
				// with the latest start times are appended after the current ones.
				var pastBackupActivities = (from backupExecutionSummary in backupExecutionActivities.OrderByDescending(backupExecutionSummary => backupExecutionSummary.StartDateTime)
											select MapperHelper.Map<Activity>(backupExecutionSummary)).Take(totalToLoadCount).ToList();

				backupActivities.AddRange(pastBackupActivities);

				if (backupActivities.Count > 0)
				{
					NotifyClients(JobNotificationTypes.JobActivityModified, backupActivities);
				}

				if (pastBackupActivities.Count > 0)
				{
					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", String.Format("Got past activity: {0}", pastBackupActivities.First()));
				}
				else
				{
					EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "No activity to report");
				}
			}
			finally
			{
				EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Event handler done - unlocking.");
				// Clearing the flag in finally lets the next event run even if this one threw.
				Interlocked.Exchange(ref refreshHappening, 0);
				EventLog.LogDebug("JobActivityProxy.OnJobContentUpdated", "Event handler done - unlocked.");
			}
		}
    }
}
