/*
 * Looks up backup jobs through the daemon's job service when running inside the service, and
 * through the local job cache otherwise. That choice is made once per process. Each lookup
 * converts the integer id to its string key and catches exceptions, so failures inside the try
 * show up as an empty id list or a null result. Restarting the grace period bypasses both sources
 * and goes straight to the CryptoSafeGuard settings.
 */
namespace WelmeVio.Ransomware.Facades.Job
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using BA.BackupJobs;
    using BA.Daemons.Core;
    using BA.Poller;

    [ExcludeFromCodeCoverage]
    public class JobFacade : IJobFacade
    {
        /// <summary>
        /// This value is read once, when the class is first used, so a later change in the process
        /// is not seen.
        /// </summary>
        private static readonly bool IsRunningInService = ExceptionCatchingProgram.IsBAService;

        private static readonly JobCache JobCache = JobCache.Instance;

        private IJobService JobService
        {
            get
            {
                return FlexibleBADaemonProxy.Instance.Jobs;
            }
        }

        public IEnumerable<int> GetJobIds()
        {
            try
            {
                // Outside the service the jobs come from the job cache.
                var jobs = IsRunningInService ? JobService.ListJobs() : JobCache.GetJobs();
                // The query is deferred, so keys are converted to integers and sorted ascending
                // only when the caller enumerates the result.
                return jobs.Select(j => Convert.ToInt32(j.Key)).OrderBy(j => j);
            }
            catch (Exception)
            {
                return Enumerable.Empty<int>();
            }
        }

        public bool JobExists(int jobId)
        {
            return GetJob(jobId) != null;
        }

        public string GetJobName(int jobId)
        {
            return GetJob(jobId)?.Name;
        }

        public string GetJobType(int jobId)
        {
            return GetJob(jobId)?.BackupEngine?.BackupEngineType.ToString();
        }

        public DateTime? GetJobModifiedDateTime(int jobId)
        {
            var job = GetJob(jobId);
            if (job == null)
            {
                return null;
            }

            // A save date of DateTime.MinValue means no save was recorded, and the method returns
            // null. Any other value is treated as UTC and converted to local time.
            var utcSaveDate = job.UserSaveDate;

            if (utcSaveDate == DateTime.MinValue)
            {
                return null;
            }

            return utcSaveDate.ToLocalTime();
        }

        public void RestartJobGracePeriod(int jobId)
        {
            BA.CryptoSafeGuard.CryptoSafeGuardSettings.GetInstance().RestartGracePeriod(jobId.ToString());
        }

        private BackupJob GetJob(int jobId)
        {
            try
            {
                var jobKey = jobId.ToString();
                return IsRunningInService ? JobService.FetchJob(jobKey) : JobCache.GetJobByKey(jobKey);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
