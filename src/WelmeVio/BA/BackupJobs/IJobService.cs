/*
 * Service contract for backup jobs: adding, cloning, updating, fetching and removing jobs;
 * tracking executions by execution key; and periodic checks, licensing, notifications and history
 * cleanup. Separate timestamps are exposed for job data, runtime status and CSG status. Cancel,
 * CryptoSafeGuard-scan skip and step skip each come as a request, a query and an acknowledge
 * method, keyed by the execution key, plus the step name for steps.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.Daemons;
using System;

namespace WelmeVio.BA.BackupJobs
{
    public interface IJobService
    {
        /// <summary>
        /// Starts a destination analysis; its state is then read through
        /// DestinationAnalysis_IsRunning, which also hands back any error text through its out
        /// string.
        /// </summary>
        bool DestinationAnalysis_Start(DestinationAnalyser analyser);

        /// <summary>
        /// False if exception or analysis is complete, true otherwise.
        /// </summary>
        bool DestinationAnalysis_IsRunning(out string error);

        /// <param name="coms">
        /// IMPORTANT NOTE:
        /// Request items will have new messages added.
        /// Complete items will become a zero length array.
        /// The actual items will become Request and then flag set to ResponseRecieved,
        /// which is also returned here, so caller is free to clear flag at sees fit.
        /// </param>
        IServiceConsoleCom[] UpdateInfo(IServiceConsoleCom[] coms);
        string AddJob(BackupJob job);
        /// <summary>
        /// Returns when job data last changed; the two getters below do the same for runtime status
        /// and CSG status.
        /// </summary>
        DateTime GetLastUpdatedTime();
        bool NTBackupJobsExist();
        DateTime GetRuntimeStatusUpdatedTime();
        DateTime GetCSGStatusUpdatedTime();
        /// <summary>
        /// Clones a stored job by key with a new name and description; the next method clones from
        /// a job object the client supplies.
        /// </summary>
        string CloneJob(string keyToClone, string newName, string newDescription);
        string CloneJobFromClient(BackupJob job, string newName);
        /// <summary>
        /// Cancelling takes three calls keyed by executionKey: request here, query with
        /// IsJobExecutionCancelled, confirm with AcknowledgeCancelJobExecution.
        /// </summary>
        bool CancelJobExecution(string executionKey);
        bool IsJobExecutionCancelled(string executionKey);
        bool AcknowledgeCancelJobExecution(string executionKey);
        bool IsExecutionQueued(string executionKey);
        bool SkipCryptoSafeGuardScan(string executionKey);
        CryptoSafeGuardScanStatus GetCryptoSafeGuardScanStatus(string executionKey);
        bool AcknowledgeSkipCryptoSafeGuardScan(string executionKey);
        /// <summary>
        /// Step skips are keyed by both execution key and step name, so skipping one step leaves
        /// other steps of the same run untouched.
        /// </summary>
        bool SkipJobExecutionStep(string executionKey, string stepName);
        bool IsJobExecutionStepSkipped(string executionKey, string stepName);
        bool AcknowledgeSkipJobExecutionStep(string executionKey, string stepName);
        bool UpdateJob(BackupJob job);
        BackupJob FetchJob(string key);
        BackupJobCurrentExecutionStatus FetchCurrentJobStatus(string jobKey);
        BackupJobCurrentExecutionStatus[] FetchCurrentJobStatuses();
        /// <summary>
        /// ContainsJob and EnsureUniqueJobNameExcluding take a key to leave out of the name check,
        /// so a job being updated is not counted against its own name.
        /// </summary>
        bool ContainsJob(string name, string notThisKey);
        string EnsureUniqueJobName(string name);
        string EnsureUniqueJobNameExcluding(string name, string notThisKey);
        bool RemoveJob(BackupJob job);
        BackupJob[] ListJobs();
        void JobExecutionComplete(BackupJobExecution execution);
        void WBAdminBackupIsAboutToStartOnSBS(int exchangeConsistencyCheckTimeout);
        void CheckNextBackupTaskForSBS();
        void CheckRunningExecutions();
        void CheckJobExecutions();
        /// <summary>
        /// Both run-now variants return the overall status and give back, through an out parameter,
        /// the execution key the caller can expect.
        /// </summary>
        BackupJobOverallStatus UpdateJobForRunNowForConfiguration(string key, RunNowConfiguration runNowConfiguration, out string expectedExecutionKey);
        BackupJobOverallStatus UpdateJobForRunNow(BackupJob job, DateTime scheduleTime, out string expectedExecutionKey);
        void RemoveJobFromQueue(string jobKey);
        void CheckForMissedJobs();
        bool JobExecutionCanBeCancelled(string executionKey);
        void CheckJobNotifications();
        void CheckLicensing();
        void ResetCheckDates();
        void CleanupHistory();
        void CleanupHistoryToArchive();
        void CleanupArchive();
        int PeekNextJobKey();
        SchOptDailySchedule GetJobSchedule(BackupJob job);
        /// <summary>
        /// Takes the parent job's old and new schedules along with the dependent job to update.
        /// </summary>
        bool UpdateDependentJobSchedule(SchOptDailySchedule oldParentJobSchedule, SchOptDailySchedule newParentJobSchedule, BackupJob dependentJob);
        void CleanupJobRuntimeStates();
        /// <summary>
        /// The flag chooses whether queued executions are removed during the check.
        /// </summary>
        void SanityCheckJobRuntimeStates(bool removeQueuedExecutions);
        void UpdateNextJobSequence(string key, int nextJobSequence);
        string[] GetInfrastructureFailedJobDisplayNames();
    }

    /// <summary>
    /// Handler for JobsChanged; its arguments carry one DataListChangeType.
    /// </summary>
    public delegate void JobsChangedEventHandler(object sender, JobsChangedEventArgs e);
}
