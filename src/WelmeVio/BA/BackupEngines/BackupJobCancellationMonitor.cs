using System;
using System.Threading;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Diagnostics;


namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// Monitors a running backup job for a cancellation request. When a cancellation is detected the <see cref="JobCancellationRequested"/> event 
    /// is fired asking subscribers to acknowledge that they can handle the cancellation request. If no subscribers acknowledge the cancellation 
    /// that cancellation request will not be acknowledged.
    /// </summary>
    public class BackupJobCancellationMonitor : DisposableObject
    {
        /// <summary>
        /// Signals that the monitor has detected a cancellation request. Subscribers may set <see cref="CancellationMonitorEventArgs.AcknowledgeCancellation"/> to
        /// acknowledge the cancellation request.
        /// </summary>
        public EventHandler<CancellationMonitorEventArgs> JobCancellationRequested;

        /// <summary>
        /// Token that can be used to stop the monitor.
        /// </summary>
        private CancellationTokenSource _monitorCancellationTokenSource;

        /// <summary>
        /// Thread which will be used to run the monitoring loop.
        /// </summary>
        private Thread _cancellationMonitorThread;


        /// <summary>
        /// Initializes <see cref="BackupJobCancellationMonitor"/>.
        /// </summary>
        public BackupJobCancellationMonitor()
        {
            _monitorCancellationTokenSource = new CancellationTokenSource();
        }


        /// <summary>
        /// Starts monitoring on a background thread.
        /// </summary>
        /// <param name="executionKey">Running backup job's execution key.</param>
        public void Start(string executionKey)
        {
            ExceptionIfDisposed();

            // Start is expected once per instance; a second call would replace the field and leave
            // the earlier thread unreferenced by Cleanup.
            _cancellationMonitorThread = new Thread(new ParameterizedThreadStart(MonitorJobCancellation));
            _cancellationMonitorThread.Name = nameof(MonitorJobCancellation);
            // A background thread does not keep the process alive if the monitor is never
            // disposed.
            _cancellationMonitorThread.IsBackground = true;
            _cancellationMonitorThread.Start(executionKey);

        }


        /// <summary>
        /// Repeatedly polls the engine daemon for a cancellation request until either
        /// a cancellation request has been made or the monitor has been disposed.
        /// </summary>
        /// <param name="parameter">
        /// Running backup job's execution key.
        /// </param>
        /// <remarks>
        /// Target of cancellation monitor thread.
        /// </remarks>
        private void MonitorJobCancellation(object parameter)
        {
            string executionKey = parameter as string;
            // This runs on the monitor thread, so the exception is not seen by the caller of Start
            // and ends the thread without polling.
            if (executionKey.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(executionKey));

            LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] Start");
            CancellationToken monitorCancellationToken = _monitorCancellationTokenSource.Token;

            bool cancelJob = false;
            // The loop ends once the daemon reports the job cancelled, so each monitor reports at
            // most one cancellation and then its thread exits.
            while (!cancelJob && !monitorCancellationToken.IsCancellationRequested)
            {
                // WaitOne returns true as soon as the monitor is stopped, so the daemon is polled
                // at most every 500 ms and a stop never waits out the full interval.
                if (!monitorCancellationToken.WaitHandle.WaitOne(500))
                {
                    if (monitorCancellationToken.IsCancellationRequested)
                    {
                        // Stop requested during wait timeout.
                        break;
                    }

                    try
                    {
                        // A daemon failure here is logged and the loop keeps polling, because
                        // cancelJob stays false unless the call itself returns.
                        cancelJob = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(executionKey);
                        // The daemon is only told the cancellation was handled when a subscriber
                        // set AcknowledgeCancellation; otherwise the loop still exits without
                        // acknowledging.
                        if (cancelJob && OnJobCancellationRequested(executionKey))
                        {
                            FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(executionKey);
                            LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] Job cancellation acknowledged.");
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, nameof(MonitorJobCancellation), "", "Unexpected error in cancellation monitor.", ex);
                    }
                }
            }

            if (monitorCancellationToken.IsCancellationRequested)
                LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] Cancellation of job cancellation monitor requested.");

            LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] End");
        }


        /// <summary>
        /// Triggers the event <see cref="JobCancellationRequested"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="CancellationMonitorEventArgs.AcknowledgeCancellation"/> can be set to <see langword="true"/> by subscribers 
        /// to acknowledge the cancellation request.
        /// </remarks>
        /// <seealso cref="CancellationMonitorEventArgs"/>
        private bool OnJobCancellationRequested(string executionKey)
        {
            // With no subscribers the request counts as unacknowledged.
            if (JobCancellationRequested != null)
            {
                var args = new CancellationMonitorEventArgs(executionKey);
                // Handlers run on the monitor thread, and the last value any handler leaves in
                // AcknowledgeCancellation is what gets returned.
                JobCancellationRequested(this, args);
                return args.AcknowledgeCancellation;
            }

            return false;
        }


        /// <summary>
        /// Performs any required destruction code for this instance.
        /// </summary>
        /// <remarks>
        /// Normally called by <see cref="Dispose"/>.
        /// </remarks>
        protected override void Cleanup()
        {
            #region IDisposable clean-up

            // Thread shutdown only happens on an explicit Dispose, not from a finalizer path, and
            // only once.
            if (_cancellationMonitorThread != null && !Disposed && Disposing)
            {
                try
                {
                    if (_cancellationMonitorThread.IsAlive)
                    {
                        if (!_monitorCancellationTokenSource.IsCancellationRequested)
                        {
                            // Cancelling the token wakes the WaitOne in the monitor loop so it can
                            // exit between polls.
                            _monitorCancellationTokenSource.Cancel();

                        }

                        // Wait for gracefull stop.
                        _cancellationMonitorThread.Join(2000);
                    }

                    try
                    {
                        // Reached even if the thread was never alive, so the token source is
                        // disposed in every case.
                        if (_cancellationMonitorThread.IsAlive)
                        {
                            // Force stop.
                            _cancellationMonitorThread.Abort();
                        }
                    }
                    finally
                    {
                        // Disposed only after the thread has stopped or been aborted, since the
                        // monitor loop still reads its token.
                        _monitorCancellationTokenSource.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.AlternateLog(this, $"Cleanup failed: {ex.ToStringEx()}");
                }
                finally
                {
                    // Clearing both fields makes a repeated Cleanup skip the shutdown block.
                    _monitorCancellationTokenSource = null;
                    _cancellationMonitorThread = null;
                }

            }
            #endregion

            base.Cleanup();
        }

    }


    /// <summary>
    /// Provides data for <see cref="BackupJobCancellationMonitor.JobCancellationRequested"/>.
    /// </summary>
    public class CancellationMonitorEventArgs : EventArgs
    {
        public CancellationMonitorEventArgs(string executionKey)
        {
            ExecutionKey = executionKey;
            // Defaults to not acknowledged, so a handler must opt in.
            AcknowledgeCancellation = false;
        }


        /// <summary>
        /// Execution key of running backup job.
        /// </summary>
        public string ExecutionKey { get; }

        /// <summary>
        /// Set to <see langword="true"/> to acknowledge the cancellation request.
        /// </summary>
        public bool AcknowledgeCancellation { get; set; }
    }
}
