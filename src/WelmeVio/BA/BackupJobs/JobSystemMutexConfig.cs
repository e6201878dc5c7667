using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Threading;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// Names of the machine-wide locks kept per job: a backup, a recovery from it and a change of
	/// its encryption password take the same lock of the job, so they don't run at once.
	/// </summary>
	public static class JobSystemMutexConfig
	{
		public static string GetBackupRecoveryPasswordChangeMutexId(string jobKey)
		{
			return SystemMutexConfig.BackupRecoveryPasswordChangeMutex + "_" + jobKey;
		}

		public static string GetBackupRecoveryPasswordChangeMutexId(BackupJob job)
		{
			return GetBackupRecoveryPasswordChangeMutexId(job.Key);
		}

		public static string GetBackupRecoveryPasswordChangeMutexId(BackupSummary backupSummary)
		{
			return GetBackupRecoveryPasswordChangeMutexId(backupSummary.JobKey);
		}
	}
}
