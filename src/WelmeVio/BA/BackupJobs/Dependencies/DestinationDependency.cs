using System;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupJobs.Dependencies
{
    /// <summary>
    /// Holds a job back while another job's running execution writes to the same destination:
    /// the same destination path where both have one, otherwise the same kind of destination
    /// with the same description.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Dependency)]
    public class DestinationDependency : BackupJobDependency
    {
        public DestinationDependency() : base() { }

        public DestinationDependency(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
        {
            if (runtimeState == null)
                return DependencyMet;

            BackupJob job = runtimeState.BackupJob;
            BackupJobExecution busy = JobQueue.Instance.RunningJobExecutions
                .FirstOrDefault(execution => execution.JobKey != job.Key && SameDestination(execution.BackupDestination, job.Destination));

            DependencyMet = busy == null;
            LogStatus(runtimeState.LastCreatedExecutionKey, DependencyMet,
                DependencyMet ? "Destination free" : "Waiting for execution " + busy.Key + " writing to the same destination");
            return DependencyMet;
        }

        private static bool SameDestination(BackupDestination running, BackupDestination wanted)
        {
            if (running == null || wanted == null)
                return false;
            var runningPath = running as IBackupDestinationWithDestinationPath;
            var wantedPath = wanted as IBackupDestinationWithDestinationPath;
            if (runningPath != null && wantedPath != null)
                return string.Equals(runningPath.DestinationPath, wantedPath.DestinationPath, StringComparison.OrdinalIgnoreCase);
            return running.DestinationType == wanted.DestinationType && running.UI_DescriptionShort == wanted.UI_DescriptionShort;
        }

        /// <summary>
        /// The destination is taken while the execution runs; nothing is held beyond that.
        /// </summary>
        public override void SetDependency(BackupJobExecution execution)
        {
            DependencyMet = false;
        }

        public override void ResetDependency(BackupJobExecution execution, bool executionDied)
        {
            CleanupDependency(execution);
        }

        public override void CleanupDependency(BackupJobExecution execution)
        {
            DependencyMet = true;
            lastLogLine.Remove(execution.Key);
        }
    }
}
