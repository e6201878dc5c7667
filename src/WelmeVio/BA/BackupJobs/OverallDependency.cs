/*
 * Decides whether a backup job execution may start, using how many executions JobQueue reports
 * running, which engine types are running, and recorded launch and finalise times. Refresh, Set
 * and Reset forward to one lazily created static instance, so every job shares the same timestamps
 * and log state. SetDependency stamps a launch, ResetDependency stamps a finalise and tells
 * JobQueue the execution ended, and CleanupDependency zeroes both stamps. RefreshDependency
 * compares them: a launch newer than the last finalise means a job is still in flight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;
using WelmeVio.Logging;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupJobs
{
    [Serializable]
    [ClassSetting(ClassSectionType.ServerSection)]
    public class OverallDependency : BackupJobDependency
    {
        /// <summary>
        /// Seconds that must pass since the last launch before a parallel job may join running
        /// ones.
        /// </summary>
        [NonSetting]
        const int WAIT_TIME_BETWEEN_JOB_LAUNCH = 20;
        /// <summary>
        /// Seconds after a launch during which an unfinished job always blocks new starts.
        /// </summary>
        [NonSetting]
        const int LAUNCH_TIMEOUT = 120;
        /// <summary>
        /// Parallel-enabled jobs are refused once this many executions are running.
        /// </summary>
        [NonSetting]
        const int MAXIMUM_PARALLEL_EXECUTION = 2;
        [NonSetting]
        static OverallDependency StaticInstance;

        [NonSetting]
        DateTime lastJobLaunchTime = DateTime.MinValue;
        [NonSetting]
        DateTime lastJobFinaliseTime = DateTime.MinValue;
        object syncRoot = new object();

        public OverallDependency() : base() { }

        public OverallDependency(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Starts at -1 so the first call always logs, even for an empty queue.
        /// </summary>
        int lastQueueLength = -1;
        void LogQueueLength(int length)
        {
            if (length != lastQueueLength)
            {
                EventLog.LogDebugVerbose("JobQueue", "OverallDependency - Job Queue Content", string.Format("Queue has {0} entries.", length));
                lastQueueLength = length;
            }
        }

        /// <summary>
        /// Created on first call; the shared instance that the other instances delegate to.
        /// </summary>
        public static OverallDependency GetInstance()
        {
            if (StaticInstance == null)
                StaticInstance = new OverallDependency();
            return StaticInstance;
        }

        /// <summary>
        /// Checks run in order: parallel cap, engine compatibility, single non-parallel rule, then
        /// timestamps. E.g. a parallel job with 1 running standard-compatible execution and a last
        /// launch 30 s ago returns true; with 2 running it returns false at once.
        /// </summary>
        public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
        {
            if (this != StaticInstance)
                return GetInstance().RefreshDependency(runtimeState);

            var dependentJob = runtimeState.BackupJob;
            var currentExecutionKey = runtimeState.LastCreatedExecutionKey;

            int jobsInQueue = JobQueue.Instance.RunningJobExecutions.Length;
            LogQueueLength(jobsInQueue);

            if (dependentJob.EnableParallelExecution)
            {
                if (jobsInQueue >= MAXIMUM_PARALLEL_EXECUTION)
                {
                    LogStatus(currentExecutionKey, false, "Maximum number of concurrent jobs reached");
                    return false;
                }
                if (jobsInQueue > 0)
                {
                    // Either compatibility test can admit the job; if neither matches, control
                    // falls through to the timestamp checks below.
                    if (
                            JobQueue.Instance.BackupEngineTypes.Intersect(dependentJob.BackupEngine.CompatibleStandardEnginesForConcurrentBackup).Any() &&
                            CheckLaunchTimesGap
                        )
                    {
                        LogStatus(currentExecutionKey, true, "Concurrent backup can start alongside a standard backup");
                        return true;
                    }

                    if (
                            JobQueue.Instance.BackupEngineTypes.Intersect(dependentJob.BackupEngine.CompatibleEnginesForConcurrentBackup).Any()
                        )
                    {
                        var launchGapOk = CheckLaunchTimesGap;
                        LogStatus(currentExecutionKey, launchGapOk, launchGapOk ? "Concurrent backup can start alongside concurrent backups" : "Concurrent backup not started alongside concurrent backups because launch times are too close");
                        return launchGapOk;
                    }
                }
            }
            else if (jobsInQueue > 0)
            {
                // A non-parallel job may still start when the only running execution is a crypto
                // scanner engine.
                if (jobsInQueue == 1 && JobQueue.Instance.BackupEngineTypes.Contains(BackupEngineType.CryptoScannerEngine))
                {
                    LogStatus(currentExecutionKey, true, "Allowing parallel execution with running CSG engine.");
                    return true;
                }
                LogStatus(currentExecutionKey, false, "Only 1 non-concurrent job can run at a time.");

                return false;
            }
            // Reached with an empty queue or an unmatched parallel job; a launch still within 120
            // s and not yet finalised blocks.
            if (lastJobLaunchTime > lastJobFinaliseTime)
            {
                if (DateTimeEx.Now.Subtract(new TimeSpan(0, 0, LAUNCH_TIMEOUT)) < lastJobLaunchTime)
                {
                    LogStatus(currentExecutionKey, false, "the job launched in the last two minutes, but hasn't finished");
                    return false;
                }
            }
            // Past 120 s a job is treated as still running, unless it launched over a day ago and
            // the new job is not a Cloud City engine, e.g. launched 25 h ago with no finalise
            // gives true.
            if (lastJobLaunchTime > lastJobFinaliseTime)
            {
                // Never interrupt a Cloud City backup, even it it is residual, since Cloud City supports resume
                if (dependentJob?.BackupEngine?.BackupEngineType != BackupEngineType.CloudCityEngine)
                {
                    // True managed backups can run for 3 to 4 days.  We don't want to wait a day and then start new job.
                    if (DateTimeEx.Now.AddDays(-1) > lastJobLaunchTime)
                    {
                        LogStatus(currentExecutionKey, true, "Detected that a job had been running for over a day. Resetting the dependency.");
                        return true;
                    }
                }

                LogStatus(currentExecutionKey, false, "A job is curently running");
                return false;
            }

            // No launch is newer than the last finalise, so nothing is in flight.
            LogStatus(currentExecutionKey, true, "");
            return true;
        }

        public override void SetDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
            {
                GetInstance().SetDependency(execution);
                return;
            }

            lock (syncRoot)
            {
                // Read by RefreshDependency against lastJobFinaliseTime; a later stamp marks a job
                // as running.
                lastJobLaunchTime = DateTimeEx.Now;                
            }
            EventLog.LogDebug("Overall Dependency", "Signal job launched at " + lastJobLaunchTime.ToString());
        }

        public override void ResetDependency(BackupJobExecution execution, bool executionDied)
        {
            if (this != StaticInstance)
            {
                GetInstance().ResetDependency(execution, executionDied);
                return;
            }

            lock (syncRoot)
            {
                // Drops this execution's dedup entry so lastLogLine does not grow with finished
                // executions.
                lastLogLine.Remove(execution.Key);
                lastJobFinaliseTime = DateTimeEx.Now;
                JobQueue.Instance.SignalJobExecutionEnded(execution.Key);
            }                
            EventLog.LogDebug("Overall Dependency", "Signal job finalised at " + lastJobFinaliseTime.ToString());
        }

        public override void CleanupDependency(BackupJobExecution execution)
        {
            lock (syncRoot)
            {
                // With both at MinValue, launch is not newer than finalise and the launch-gap
                // check passes, so the time checks no longer block.
                lastJobLaunchTime = DateTime.MinValue;
                lastJobFinaliseTime = DateTime.MinValue;
                lastLogLine.Clear();
            }
        }

        /// <summary>
        /// True when the last launch was over 20 s ago; always true while lastJobLaunchTime is
        /// MinValue.
        /// </summary>
        private bool CheckLaunchTimesGap => DateTimeEx.Now.Subtract(new TimeSpan(0, 0, WAIT_TIME_BETWEEN_JOB_LAUNCH)) > lastJobLaunchTime;
    }
}
