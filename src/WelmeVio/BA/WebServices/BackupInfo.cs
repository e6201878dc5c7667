/*
 * Builds a one-time snapshot of backup job executions for the web services. GetCurrent runs the
 * private constructor, which asks BackupHistory for the executions meant for web logging and wraps
 * each one in a BackupStats.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Statistics;
using WelmeVio.Logging;

namespace WelmeVio.BA.WebServices
{
    public class BackupInfo
    {
        private BackupInfo()
        {
            Init();
        }

        public static BackupInfo GetCurrent()
        {
            return new BackupInfo();
        }

        private BackupStats[] backupStats;
        public BackupStats[] BackupStats
        {
            get { return backupStats; }
        }

        private void Init()
        {
            List<BackupStats> stats = new List<BackupStats>();
            try
            {
                List<BackupJobExecution> executions = BackupHistory.GetInstance().FetchExecutionsForWebLogging();
                foreach (BackupJobExecution execution in executions)
                    stats.Add(new BackupStats(execution));
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("BackupInfo", ex.ToString());
            }

            // This runs even after a failure, so BackupStats is never null. It holds whatever was
            // gathered before the exception, which may be nothing.
            backupStats = stats.ToArray();
        }
    }
}
