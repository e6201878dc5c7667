using System;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// A backup engine that can be cancelled while it runs: InitCancellationTokens starts a
	/// BackupJobCancellationMonitor on the execution, which cancels the user cancellation token
	/// once the daemon reports the job execution cancelled; FinalizeCancellationMonitoring stops it.
	/// Unless the engine reports the cancellation itself (MonitorHandlesCancellationReporting
	/// false), the cancellation is also noted in the engine's exception section.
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

		/// <summary>
		/// True when the cancellation is to be noted in BackupReportExceptionSection on detection.
		/// </summary>
		protected virtual bool MonitorHandlesCancellationReporting
		{
			get { return true; }
		}

		/// <summary>
		/// The section of the engine's report that takes the cancellation.
		/// </summary>
		protected abstract ExceptionSection BackupReportExceptionSection { get; }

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
			if (this.MonitorHandlesCancellationReporting)
			{
				this.BackupReportExceptionSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.USER_CANCELLED_BACKUP, string.Empty, string.Empty));
			}
			e.AcknowledgeCancellation = true;
		}
	}
}
