using System;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Another backup job taken as a job's source, by its key; kept in BackupJobSelections. A new
    /// selection names no job yet (an empty key).
    /// </summary>
    [Serializable]
    public class BackupJobSelection : IBackupJobSelection
    {
        private string backupJobKey = string.Empty;

        public string BackupJobKey
        {
            get { return backupJobKey; }
            set { backupJobKey = value; }
        }

        /// <summary>
        /// The job with that key, fetched from the job service; null with no key.
        /// </summary>
        public BackupJob BackupJob
        {
            get { return string.IsNullOrEmpty(backupJobKey) ? null : FlexibleBADaemonProxy.Instance.Jobs.FetchJob(backupJobKey); }
        }

        public bool HasActiveSelections()
        {
            return !string.IsNullOrEmpty(backupJobKey);
        }

        /// <summary>
        /// The source job is run and checked on its own, so nothing is tested here.
        /// </summary>
        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock = false)
        {
            conditions = new BackupCondition[0];
            return true;
        }
    }
}
