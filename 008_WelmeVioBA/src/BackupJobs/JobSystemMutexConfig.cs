using System;
using WelmeVio.Threading;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// Names of the machine-wide locks held per job: a recovery from a job's backups and a change of
	/// that job's encryption password take the same lock, so they never run at once; other jobs'
	/// work goes on.
	/// </summary>
	public static class JobSystemMutexConfig
	{
		public static string GetBackupRecoveryPasswordChangeMutexId(BackupJob job)
		{
			return GetBackupRecoveryPasswordChangeMutexId(job == null ? null : job.Key);
		}

		public static string GetBackupRecoveryPasswordChangeMutexId(IMachineNameJobKey backup)
		{
			return GetBackupRecoveryPasswordChangeMutexId(backup == null ? null : backup.JobKey);
		}

		/// <summary>
		/// Without a job key (a job that could not be loaded) the lock is the one shared by every job.
		/// </summary>
		private static string GetBackupRecoveryPasswordChangeMutexId(string jobKey)
		{
			return String.IsNullOrEmpty(jobKey)
				? SystemMutexConfig.BackupRecoveryPasswordChangeMutex
				: SystemMutexConfig.BackupRecoveryPasswordChangeMutex + "_" + jobKey;
		}
	}
}
