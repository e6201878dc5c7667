/*
 * Keeps a read-only snapshot of one job's run state: the constructor sets every private field
 * once, no other member writes them, and each property returns its field unchanged, with no checks
 * on null keys or times.
 */
using System;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// Cached state of a job's run: the execution in progress, if any, and the last completed one;
	/// either key can be null.
	/// </summary>
	[Serializable]
	public class BackupJobCurrentExecutionStatus
	{
		public string JobKey
		{
			get
			{
				return jobKey;
			}
		}

		public string CurrentExecutionKey
		{
			get
			{
				return currentExecutionKey;
			}
		}

		public string LastCompletedExecutionKey
		{
			get
			{
				return lastCompletedExecutionKey;
			}
		}

		public BackupJobOverallStatus CurrentOverallStatus
		{
			get
			{
				return currentOverallStatus;
			}
		}

		public DateTime ExecutionTime
		{
			get
			{
				return executionTime;
			}
		}

		public BackupJobCurrentExecutionStatus(string jobKey, DateTime executionTime, BackupJobOverallStatus currentOverallStatus, string executionKey, string lastCompletedExecutionKey)
		{
			this.jobKey = jobKey;
			this.executionTime = executionTime;
			this.currentOverallStatus = currentOverallStatus;
			// The parameter named executionKey is what CurrentExecutionKey returns; a null passed
			// here comes back as null.
			this.currentExecutionKey = executionKey;
			this.lastCompletedExecutionKey = lastCompletedExecutionKey;
		}

		private string jobKey;
		private DateTime executionTime;
		private string currentExecutionKey;
		private BackupJobOverallStatus currentOverallStatus;
		private string lastCompletedExecutionKey;
	}
}
