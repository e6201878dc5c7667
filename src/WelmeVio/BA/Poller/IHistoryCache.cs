/*
 * Serves cached backup reports, executions and summaries by key, raises SummaryContentUpdated, and
 * has a MaxSummaries setting. RefreshMe takes a RefreshOptions saying whether the caller waits:
 * not at all, for the running refresh or a new one, or for a refresh to finish.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using System;

namespace WelmeVio.BA.Poller {
	public enum RefreshOptions {
		NoWait,
		WaitForCurrentRefreshToCompleteOrStartNew,
		WaitForRefreshToComplete
	}

	public interface IHistoryCache {
		event EventHandler SummaryContentUpdated;

		bool Enabled { get; set; }
		BackupReport GetReportByKey(string key);
		BackupJobExecution GetExecutionByKey(string key);
		BackupJobExecutionSummary GetSummaryByKey(string key);
		BackupJobExecutionSummary[] GetSummaries();
		BackupJobExecutionSummary[] GetSummariesForJob(string jobKey, int max);
		int MaxSummaries { get; set; }
		void RefreshMe(RefreshOptions option);
	}
}
