using System;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Poller;

namespace WelmeVio.BA.WebAPI
{
    /// <summary>
    /// How a job (or one run of it) shows in the Web API: whether it runs, waits or rests, read from
    /// the jobs cache, and how its last finished run ended, read from the history cache.
    /// </summary>
    public class BackupJobDisplayState
    {
        public BackupJobDisplayState(string jobKey)
            : this(jobKey, null)
        {
        }

        /// <param name="executionKey">The run to describe; null for the job's current run.</param>
        public BackupJobDisplayState(string jobKey, string executionKey)
        {
            LastSummary = HistoryCache.Instance.GetSummaries()
                .Where(summary => summary.JobKey == jobKey)
                .OrderByDescending(summary => summary.StartDateTime)
                .FirstOrDefault();
            LastRunStatus = LastSummary != null ? LastSummary.Status : BackupReportStatus.None;
            ScheduledLastRun = LastSummary != null ? LastSummary.StartDateTime : DateTime.MinValue;

            var current = JobCache.Instance.GetCurrentExecutionStatusByJobKey(jobKey);
            if (executionKey != null && (current == null || current.CurrentExecutionKey != executionKey))
            {
                // Not the run going on now: it shows as finished once the history holds it.
                var summary = HistoryCache.Instance.GetSummaryByKey(executionKey);
                DisplayStatus = summary == null ? BackupJobDisplayStatus.NA
                    : summary.Status == BackupReportStatus.Cancelled ? BackupJobDisplayStatus.Cancelled
                    : BackupJobDisplayStatus.Completed;
            }
            else if (current == null)
            {
                DisplayStatus = BackupJobDisplayStatus.NA;
            }
            else
            {
                switch (current.CurrentOverallStatus)
                {
                    case BackupJobOverallStatus.Running:
                        DisplayStatus = BackupJobDisplayStatus.Running;
                        break;
                    case BackupJobOverallStatus.Queued:
                        DisplayStatus = BackupJobDisplayStatus.Queued;
                        break;
                    default:
                        DisplayStatus = LastRunStatus == BackupReportStatus.Cancelled ? BackupJobDisplayStatus.Cancelled : BackupJobDisplayStatus.NotRunning;
                        break;
                }
            }
        }

        public BackupJobDisplayStatus DisplayStatus { get; private set; }

        /// <summary>How the job's last finished run ended (None when it never ran).</summary>
        public BackupReportStatus LastRunStatus { get; private set; }

        /// <summary>When the job's last finished run started; DateTime.MinValue when it never ran.</summary>
        public DateTime ScheduledLastRun { get; private set; }

        /// <summary>The summary of the job's last finished run; null when it never ran.</summary>
        public BackupJobExecutionSummary LastSummary { get; private set; }
    }
}
