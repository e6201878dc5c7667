using System;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.BA.Poller
{
	/// <summary>
	/// The client's copy of the BA daemon's latest execution summaries (at most MaxSummaries). A
	/// refresh asks the daemon when its history last changed and fetches the summaries again only
	/// when it changed since the copy was taken, raising SummaryContentUpdated. Reports and
	/// executions are fetched from the daemon when asked for.
	/// </summary>
	public class HistoryCache : IHistoryCache
	{
		private static readonly Lazy<HistoryCache> instance = new Lazy<HistoryCache>(() => new HistoryCache());

		private readonly object sync = new object();
		private readonly object refreshSync = new object();
		private BackupJobExecutionSummary[] summaries = new BackupJobExecutionSummary[0];
		private DateTime updatedTime = DateTime.MinValue;
		private bool fetched;
		private bool enabled = true;
		private int maxSummaries = int.MaxValue;

		public static HistoryCache Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// When the daemon's history last changed, as of the last fetch.
		/// </summary>
		public DateTime TimeStamp
		{
			get { lock (sync) { return updatedTime; } }
		}

		public event EventHandler SummaryContentUpdated;

		private static BADaemonProxy_BackupHistory History
		{
			get { return FlexibleBADaemonProxy.Instance.History; }
		}

		/// <summary>
		/// While false, RefreshMe leaves the copy as it is.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// How many of the latest summaries the copy holds; a change takes effect at the next fetch.
		/// </summary>
		public int MaxSummaries
		{
			get { return maxSummaries; }
			set
			{
				lock (sync)
				{
					maxSummaries = value;
					fetched = false;
				}
			}
		}

		/// <summary>
		/// NoWait refreshes on a pool thread; WaitForCurrentRefreshToCompleteOrStartNew waits for a
		/// refresh under way or else runs one; WaitForRefreshToComplete runs one after any under way.
		/// </summary>
		public void RefreshMe(RefreshOptions option)
		{
			switch (option)
			{
				case RefreshOptions.NoWait:
					ThreadPool.QueueUserWorkItem(delegate { RefreshMe(RefreshOptions.WaitForRefreshToComplete); });
					break;
				case RefreshOptions.WaitForCurrentRefreshToCompleteOrStartNew:
					if (Monitor.TryEnter(refreshSync))
					{
						try { Refresh(); }
						finally { Monitor.Exit(refreshSync); }
					}
					else
					{
						lock (refreshSync) { }
					}
					break;
				default:
					lock (refreshSync)
					{
						Refresh();
					}
					break;
			}
		}

		private void Refresh()
		{
			if (!enabled)
			{
				return;
			}
			try
			{
				DateTime updated = History.GetUpdatedTime();
				int max;
				lock (sync)
				{
					if (fetched && updated == updatedTime)
					{
						return;
					}
					max = maxSummaries;
				}
				BackupJobExecutionSummary[] latest = History.FetchLatestSummaries(max) ?? new BackupJobExecutionSummary[0];
				lock (sync)
				{
					summaries = latest.Where(summary => summary != null).ToArray();
					updatedTime = updated;
					fetched = true;
				}
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.Minor, "HistoryCache", string.Empty, "Fetching the latest execution summaries failed", e);
				return;
			}
			EventHandler handler = SummaryContentUpdated;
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
				EventLog.LogError(ErrorLevel.Minor, "HistoryCache", string.Empty, "A history cache subscriber failed", e);
			}
		}

		/// <summary>
		/// The latest summaries, newest as the daemon orders them; fetched first when the copy has none yet.
		/// </summary>
		public BackupJobExecutionSummary[] GetSummaries()
		{
			bool have;
			lock (sync)
			{
				have = fetched;
			}
			if (!have)
			{
				RefreshMe(RefreshOptions.WaitForCurrentRefreshToCompleteOrStartNew);
			}
			lock (sync)
			{
				return summaries;
			}
		}

		/// <summary>
		/// The job's latest summary that ended successfully (or, with allowWarnings, with warnings only).
		/// </summary>
		public Maybe<BackupJobExecutionSummary> GetLastSuccessfulSummaryForJob(string jobKey, bool allowWarnings)
		{
			return GetSummaries()
				.Where(summary => summary.JobKey == jobKey && (summary.Status == BackupReportStatus.Success
					|| allowWarnings && (summary.Status == BackupReportStatus.MinorWarnings || summary.Status == BackupReportStatus.MajorWarnings)))
				.OrderByDescending(summary => summary.StartDateTime)
				.FirstOrNothing();
		}

		public BackupJobExecutionSummary[] GetSummariesForJob(string jobKey, int max)
		{
			return GetSummaries().Where(summary => summary.JobKey == jobKey).Take(max).ToArray();
		}

		/// <summary>
		/// The summary of that execution from the copy, else from the daemon; null when neither has it.
		/// </summary>
		public BackupJobExecutionSummary GetSummaryByKey(string key)
		{
			if (key == null)
			{
				return null;
			}
			return GetSummaries().FirstOrDefault(summary => summary.ExecutionKey == key)
				?? History.FetchExecutionSummary(key, false);
		}

		public BackupReport GetReportByKey(string key)
		{
			return History.FetchReport(key);
		}

		public BackupJobExecution GetExecutionByKey(string key)
		{
			return History.FetchExecution(key);
		}
	}
}
