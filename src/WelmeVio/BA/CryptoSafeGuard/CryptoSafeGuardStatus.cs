using System;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;

namespace WelmeVio.BA.CryptoSafeGuard
{
	/// <summary>
	/// The detail of a job's CryptoSafeGuard scan activity: which job, what the scanner is doing,
	/// and whether the scan should go on (the job cancelled, or the user asked to skip the scan).
	/// </summary>
	[Serializable]
	public class CryptoSafeGuardStatus
	{
		private readonly string executionKey;
		private readonly string jobKey;
		private readonly string jobName;
		private readonly string jobType;
		private readonly DateTime startTime;
		private DateTime finishTime = DateTime.MinValue;
		private RansomwareScannerAction lastAction = RansomwareScannerAction.None;
		private string currentFile = string.Empty;
		private string logText = string.Empty;

		[NonSerialized]
		private CancellationToken jobCancellationToken;

		[NonSerialized]
		private DateTime lastStatusQuery = DateTime.MinValue;

		[NonSerialized]
		private CryptoSafeGuardScanStatus lastScanStatus = CryptoSafeGuardScanStatus.Okay;

		public CryptoSafeGuardStatus(string executionKey, string jobKey, string jobName, string jobType, CancellationToken jobCancellationToken)
		{
			this.executionKey = executionKey;
			this.jobKey = jobKey;
			this.jobName = jobName;
			this.jobType = jobType;
			this.jobCancellationToken = jobCancellationToken;
			this.startTime = DateTimeEx.Now;
		}

		public string ExecutionKey { get { return executionKey; } }
		public string JobKey { get { return jobKey; } }
		public string JobName { get { return jobName; } }
		public string JobType { get { return jobType; } }
		public DateTime StartTime { get { return startTime; } }

		/// <summary>
		/// MinValue until the scan ends.
		/// </summary>
		public DateTime FinishTime { get { return finishTime; } }
		public RansomwareScannerAction LastAction { get { return lastAction; } }
		public string CurrentFile { get { return currentFile; } }

		/// <summary>
		/// The current step as a line of text, with the file being scanned while scanning.
		/// </summary>
		public string LogTextForNextGen { get { return logText; } }

		/// <summary>
		/// Cancelled once the job is cancelled; otherwise what the job service says about a skip
		/// request, asked at most once a second.
		/// </summary>
		public CryptoSafeGuardScanStatus ScanStatus
		{
			get
			{
				if (jobCancellationToken.IsCancellationRequested)
				{
					return CryptoSafeGuardScanStatus.Cancelled;
				}
				if (DateTimeEx.Now - lastStatusQuery >= TimeSpan.FromSeconds(1))
				{
					lastStatusQuery = DateTimeEx.Now;
					lastScanStatus = FlexibleBADaemonProxy.Instance.Jobs.GetCryptoSafeGuardScanStatus(executionKey);
				}
				return lastScanStatus;
			}
		}

		/// <summary>
		/// Records the step and hands the updated detail to the activity.
		/// </summary>
		public void Progress(Activity activity, RansomwareScannerProgress progress)
		{
			lastAction = progress.Action;
			if (progress.Args != null && progress.Args.PeriodicProgressData != null)
			{
				currentFile = progress.Args.PeriodicProgressData.FileProcessed ?? string.Empty;
			}
			if (progress.Action.IsFinalState())
			{
				finishTime = DateTimeEx.Now;
				currentFile = string.Empty;
			}
			string description = LocalizedEnums.ToString(progress.Action);
			logText = string.IsNullOrEmpty(currentFile) ? description : description + ": " + currentFile;
			activity.Detail = this;
		}
	}
}
