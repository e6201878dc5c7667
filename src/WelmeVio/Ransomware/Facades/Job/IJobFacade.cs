/*
 * Describes looking up backup jobs by integer id and restarting a job's CryptoSafeGuard grace
 * period.
 */
namespace WelmeVio.Ransomware.Facades.Job
{
    using System;
    using System.Collections.Generic;

    public interface IJobFacade
    {
        IEnumerable<int> GetJobIds();

        bool JobExists(int jobId);

        string GetJobName(int jobId);

        string GetJobType(int jobId);

        DateTime? GetJobModifiedDateTime(int jobId);

        void RestartJobGracePeriod(int jobId);
    }
}
