using System;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// A backup engine that can be cancelled while it runs: InitCancellationTokens starts a
	/// BackupJobCancellationMonitor on the execution, which cancels the user cancellation token
	/// once the daemon reports the job execution cancelled; FinalizeCancellationMonitoring stops it.
	/// </summary>
	[Serializable]
	public abstract class BackupEngineWithCancellation : BackupEngine
	{
		[NonSerialized, NonSetting]
		private CancellationTokenSource userCancellationTokenSource;

		[NonSerialized, NonSetting]
		private BackupJobCancellationMonitor cancellationMonitor;

		protected BackupEngineWithCancellation()
		{
		}

		protected BackupEngineWithCancellation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Cancelled when the user cancels the running job.
		/// </summary>
		protected CancellationToken UserCancellationToken
		{
			get { return this.userCancellationTokenSource == null ? CancellationToken.None : this.userCancellationTokenSource.Token; }
		}

		protected override CancellationToken JobCancellationToken
		{
			get { return this.UserCancellationToken; }
		}

		protected void InitCancellationTokens()
		{
			FinalizeCancellationMonitoring();

			this.userCancellationTokenSource = new CancellationTokenSource();
			this.cancellationMonitor = new BackupJobCancellationMonitor();
			this.cancellationMonitor.JobCancellationRequested += OnJobCancellationRequested;
			this.cancellationMonitor.Start(this.ExecutionKey);
		}

		protected void FinalizeCancellationMonitoring()
		{
			if (this.cancellationMonitor != null)
			{
				this.cancellationMonitor.JobCancellationRequested -= OnJobCancellationRequested;
				this.cancellationMonitor.Dispose();
				this.cancellationMonitor = null;
			}
		}

		private void OnJobCancellationRequested(object sender, CancellationMonitorEventArgs e)
		{
			this.userCancellationTokenSource.Cancel();
			e.AcknowledgeCancellation = true;
		}
	}
}
