/*
 * Works out what a job-status display shows for one BackupJob: its last finished run, the run now
 * in progress if there is one, a pending cancel and whether the job is overdue.
 * GetLastExecutionResults fills the fields from the poller's job cache and history cache. If the
 * history cache has no summary, it fetches the execution from the daemon proxy instead. The
 * properties then read those fields back, so GetLastExecutionResults has to be called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupJobs
{
	public class LastExecutionHelper
	{
		public void GetLastExecutionResults(BackupJob job)
		{
			var cache = Poller.JobCache.Instance;
			var key = job.Key;
			// With no execution status for the job, every field keeps its earlier value; on a new
			// helper that means an empty key, empty lists and NotRunning.
			var status = cache.GetCurrentExecutionStatusByJobKey(key);

			if (status == null) {
				return;
			}

			_latestExecutionKey = status.LastCompletedExecutionKey;

			var summary = Poller.HistoryCache.Instance.GetSummaryByKey(_latestExecutionKey);

			if (summary != null) {
				_lastFinishedRunDuration = summary.Duration;
				_lastFinishedRunStartDateTime = summary.StartDateTime;
				_lastFinishedRunStatus = summary.Status;
				// The cached summary is used first. The daemon is asked only when that cache has
				// nothing for a key that is not null.
				_lastFinishedRunConditions = summary.Conditions.ToList();
			}
			else if (_latestExecutionKey != null) {
				var execution = FlexibleBADaemonProxy.Instance.History.FetchExecution(_latestExecutionKey);

				_lastFinishedRunStartDateTime = execution.ServiceLaunchedDateTime;

				// A fetched execution always gives a start time. Duration, status and conditions
				// are set only when it carries a report.
				if (execution.BackupReport != null) {
					_lastFinishedRunDuration = execution.BackupReport.Duration;
					_lastFinishedRunStatus = execution.BackupReport.Status;
					_lastFinishedRunConditions = execution.BackupReport.Conditions.ToList();
				}
			}

			_overallStatus = status.CurrentOverallStatus;

			// When the job is idle, the last run is the last finished run.
			if( _overallStatus == BackupJobOverallStatus.NotRunning ) {
				_lastRunDuration = _lastFinishedRunDuration;
				_lastRunStartDateTime = _lastFinishedRunStartDateTime;
				_lastRunStatus = _lastFinishedRunStatus;
				_lastRunConditions = _lastFinishedRunConditions;
			}
			else {
				// While a run is queued or active, the key now points at the current execution,
				// not the last completed one.
				_latestExecutionKey = status.CurrentExecutionKey;

				BackupJobExecution latestExecution = job.RuntimeState.GetExecution(_latestExecutionKey);

				_cancelPending = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(_latestExecutionKey);

				if (latestExecution != null) {
					_lastRunDuration = null;
					// A queued execution has not been launched yet, so its creation time stands in
					// for the start. Duration stays null and status None until it finishes, and
					// conditions keep their earlier value.
					_lastRunStartDateTime = _overallStatus == BackupJobOverallStatus.Queued ? latestExecution.CreateDate : latestExecution.ServiceLaunchedDateTime;
					_lastRunStatus = BackupReportStatus.None;						
					
					// A cancel counts as pending only while the execution has not reached Died,
					// Cancelled or Completed.
					_cancelPending &= !latestExecution.CurrentStatus.IsFinished;
				}
				else {
					// The current execution is missing from the job's runtime state, so the
					// finished-run values are shown instead.
					_lastRunDuration = _lastFinishedRunDuration;
					_lastRunStartDateTime = _lastFinishedRunStartDateTime;
					_lastRunStatus = _lastFinishedRunStatus;
					_lastRunConditions = _lastFinishedRunConditions;
				}
			}

			// With no finished run on record, the current time is passed to Overdue.
			_jobStalled = job.Overdue(_lastFinishedRunStartDateTime.HasValue ? _lastFinishedRunStartDateTime.Value : DateTime.Now);
		}

		public string LatestExecutionKey
		{
			get { return _latestExecutionKey; }
		}

		public DateTime? LastRunStartDateTime
		{
			get
			{
				return _lastRunStartDateTime;
			}
		}

		public TimeSpan? LastRunDuration
		{
			get
			{
				return _lastRunDuration;
			}
		}

		public List<BackupCondition> LastRunConditions
		{
			get
			{
				return _lastRunConditions;
			}
		}

		public BackupReportStatus LastRunStatus
		{
			get
			{
				return _lastRunStatus;
			}
		}

		public DateTime? LastFinishedRunStartDateTime
		{
			get
			{
				return _lastFinishedRunStartDateTime;
			}
		}

		public TimeSpan? LastFinishedRunDuration
		{
			get
			{
				return _lastFinishedRunDuration;
			}
		}

		public List<BackupCondition> LastFinishedRunConditions
		{
			get
			{
				return _lastFinishedRunConditions;
			}
		}

		public BackupReportStatus LastFinishedRunStatus
		{
			get
			{
				return _lastFinishedRunStatus;
			}
		}

		public BackupJobOverallStatus OverallStatus
		{
			get
			{
				return _overallStatus;
			}
		}

		public bool CancelPending
		{
			get
			{
				return _cancelPending;
			}
		}

		public bool JobStalled
		{
			get
			{
				return _jobStalled;
			}
		}

		/// <summary>
		/// The last-run fields follow the current execution while one exists. The last-finished
		/// fields always describe the last completed execution.
		/// </summary>
		string _latestExecutionKey = "";
		DateTime? _lastRunStartDateTime;
		TimeSpan? _lastRunDuration;
		BackupReportStatus _lastRunStatus;
		List<BackupCondition> _lastRunConditions = new List<BackupCondition>();
		DateTime? _lastFinishedRunStartDateTime;
		TimeSpan? _lastFinishedRunDuration;
		BackupReportStatus _lastFinishedRunStatus;
		List<BackupCondition> _lastFinishedRunConditions = new List<BackupCondition>();
		BackupJobOverallStatus _overallStatus = BackupJobOverallStatus.NotRunning;
		bool _cancelPending;
		bool _jobStalled;
	}
}
