/*
 * Works out per-scope backup history figures for notification rules: when the scope's jobs last
 * ran, when they last succeeded, and how many failures lead their history. Resolve memoizes one
 * result per scope for the life of the instance, so later changes in the history source are not
 * seen. Compute gathers the scope's jobs, pulls each job's run summaries, counts leading failures
 * per job, then merges all runs newest-first to pick the last run and the last success. The
 * version of the last success is not fetched here; a resolver handed to the result looks it up on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    public sealed class HistoryMetricsCalculator
    {
        private readonly IList<JobConfigSnapshot> jobs;
        private readonly INotificationHistorySource history;
        private readonly bool tolerateWarnings;
        private readonly Dictionary<Scope, ScopedMetricResult> cache = new Dictionary<Scope, ScopedMetricResult>();

        public HistoryMetricsCalculator(IList<JobConfigSnapshot> jobs, INotificationHistorySource history, bool tolerateWarnings)
        {
            this.jobs = jobs ?? new List<JobConfigSnapshot>();
            this.history = history;
            this.tolerateWarnings = tolerateWarnings;
        }

        public ScopedMetricResult Resolve(Scope scope)
        {
            // A null scope means the whole install, and its result is cached under that scope.
            scope = scope ?? Scope.WholeInstall;
            ScopedMetricResult cached;
            if (cache.TryGetValue(scope, out cached))
            {
                return cached;
            }
            var result = Compute(scope);
            cache[scope] = result;
            return result;
        }

        private ScopedMetricResult Compute(Scope scope)
        {
            var matching = jobs.Where(job => ScopeMatcher.Matches(job, scope)).ToList();
            if (matching.Count == 0)
            {
                return ScopedMetricResult.NoMatchingJob;
            }

            var runs = new List<WelmeVio.BA.BackupJobs.BackupJobExecutionSummary>();
            int maxFailures = 0;
            foreach (var job in matching)
            {
                // Jobs without a key add no runs, and neither does any job when there is no
                // history source. If no job adds runs, the scope reports ConfiguredNeverSucceeded
                // rather than NoMatchingJob.
                if (string.IsNullOrEmpty(job.JobKey) || history == null)
                {
                    continue;
                }
                var jobRuns = history.GetSummaries(job.JobKey);
                if (jobRuns == null || jobRuns.Count == 0)
                {
                    continue;
                }
                var ordered = jobRuns.OrderByDescending(run => run.StartDateTime).ToList();
                runs.AddRange(ordered);
                // The streak is taken per job and the worst job wins. One job with 3 leading
                // failures and another with 0 give 3; the streaks are not summed.
                maxFailures = Math.Max(maxFailures, CountLeadingFailures(ordered));
            }

            if (runs.Count == 0)
            {
                return new ScopedMetricResult { State = ScopeMatchState.ConfiguredNeverSucceeded };
            }

            runs.Sort((a, b) => b.StartDateTime.CompareTo(a.StartDateTime));
            var result = new ScopedMetricResult
            {
                LastRunDate = ToUtc(runs[0].StartDateTime),
                ConsecutiveFailures = maxFailures
            };

            var lastSuccess = runs.FirstOrDefault(run => run.IsSuccessful(tolerateWarnings));
            if (lastSuccess == null)
            {
                result.State = ScopeMatchState.ConfiguredNeverSucceeded;
                return result;
            }

            result.State = ScopeMatchState.HasSuccess;
            result.LastSuccessDate = ToUtc(lastSuccess.StartDateTime);
            string successExecutionKey = lastSuccess.ExecutionKey;
            var source = history;
            // The key and the source are captured in locals so that GetRunVersion is called later,
            // and only if the version is asked for.
            result.SetLastSuccessVersionResolver(() => source != null ? source.GetRunVersion(successExecutionKey) : null);
            return result;
        }

        /// <summary>
        /// Walks from newest to oldest and stops at the first run IsSuccessful accepts. Only
        /// statuses IsGenuineFailure accepts add to the count; any other unsuccessful status is
        /// passed over without ending the streak. So Errors, another status, Errors, then a success
        /// gives 2.
        /// </summary>
        private int CountLeadingFailures(IList<WelmeVio.BA.BackupJobs.BackupJobExecutionSummary> runsMostRecentFirst)
        {
            int count = 0;
            foreach (var run in runsMostRecentFirst)
            {
                if (run.IsSuccessful(tolerateWarnings))
                {
                    break;
                }
                if (IsGenuineFailure(run.Status))
                {
                    count++;
                }
            }
            return count;
        }

        internal static bool IsGenuineFailure(WelmeVio.BA.BackupReporting.BackupReportStatus status)
        {
            switch (status)
            {
                case WelmeVio.BA.BackupReporting.BackupReportStatus.MinorWarnings:
                case WelmeVio.BA.BackupReporting.BackupReportStatus.MajorWarnings:
                case WelmeVio.BA.BackupReporting.BackupReportStatus.Errors:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// ToUniversalTime treats Unspecified values as local time and leaves Utc values unchanged.
        /// </summary>
        private static DateTime ToUtc(DateTime value)
        {
            return value.ToUniversalTime();
        }
    }
}
