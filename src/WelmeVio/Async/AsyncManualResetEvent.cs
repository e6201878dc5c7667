using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Logging;

namespace WelmeVio.Async
{
    /// <summary>
    /// Provides an async implementation of <see cref="ManualResetEvent"/>.
    /// </summary>
    public class AsyncManualResetEvent : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncManualResetEvent"/> class.
        /// </summary>
        public AsyncManualResetEvent()
        {
            // _tcsValue carries the set/reset signal and is replaced on reset. _tcsError carries
            // cancellation or an exception and is never replaced, so once it completes, that state
            // stays.
            _cancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncManualResetEvent"/> class.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public AsyncManualResetEvent(
            CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;

            // Registration is skipped for None, since that token can never be cancelled.
            if (_cancellationToken != CancellationToken.None)
            {
                _cancellationTokenRegistration =
                    _cancellationToken.Register(TryCancel);
            }
        }

        /// <summary>
        /// Waits until the event is signalled asynchronously.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task<bool> WaitAsync()
        {
            this.LogVerbose(
                () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}>");

            // Once cancelled or faulted, every later wait throws: TaskCanceledException or the
            // stored exception.
            if (_tcsError.Task.IsCanceled || _tcsError.Task.IsFaulted)
            {
                // rethrow we expect this behavior
                await _tcsError.Task;
            }

            // True only when the current value source was set with true. A reset, a
            // TrySetException, a Dispose or a cancellation arriving during the wait yields false.
            var t = await Task.WhenAny(_tcsValue.Task, _tcsError.Task);
            return t == _tcsValue.Task && _tcsValue.Task.Result;
        }

        /// <summary>
        /// Sets this instance.
        /// </summary>
        public void Set()
        {
            // Set does nothing once the current value source holds a result, including the false
            // set by TrySetException or Dispose.
            if (_tcsValue.Task.Status == TaskStatus.RanToCompletion ||
                _tcsError.Task.Status == TaskStatus.RanToCompletion)
            {
                this.LogVerbose(
                    () => $"hashCode:<{GetHashCode():X8}> "
                          + $"task:<{_tcsValue.Task.GetHashCode():X8}> - the result has already been "
                          + $"set or the wait has been cancelled.");
                return;
            }

            // TrySetResult, so a race with Reset or another Set does not throw.
            var wasSet = _tcsValue.TrySetResult(true);
            this.LogVerbose(() => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> - {wasSet}");
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            this.LogVerbose(
               () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> - Start");

            // ReSharper disable once InconsistentlySynchronizedField
            if (_tcsError.Task.Status == TaskStatus.RanToCompletion)
            {
                this.LogVerbose(
                    () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> - wait has been previously cancelled.");
                return;
            }

            // The current source is captured and compared again after the semaphore is taken, so
            // only one Reset replaces a given source.
            var tcs = _tcsValue;

            // Only a completed source is replaced; resetting an unset event does nothing. Wait(0)
            // does not block: if another Reset holds the semaphore, this call leaves the event
            // unchanged. A cancelled token throws here.
            if (tcs.Task.IsCompleted &&
                _resetSemaphore.Wait(0, _cancellationToken))
            {
                this.LogVerbose(
                    () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> - Resetting");
                try
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    if (ReferenceEquals(tcs, _tcsValue))
                    {
                        _tcsValue =
                            new TaskCompletionSource<bool>();

                        // set the old value to be sure that if somebody is waiting on it
                        // they are released immediately
                        // the _tcs value is assigned before this action so further
                        // waiters should pickup a new one
                        tcs.TrySetResult(false);

                        this.LogVerbose(
                            () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> - Reset - done");
                    }
                }
                finally
                {
                    _resetSemaphore.Release();
                }
            }

            this.LogVerbose(
                () => $"hashCode:<{GetHashCode():X8}> task:<{_tcsValue.Task.GetHashCode():X8}> cancellationRequested: {_cancellationToken.IsCancellationRequested} - End");
        }

        /// <summary>
        /// Tries to set exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns><c>true</c> if setting the exception succeeded; otherwise <c>false</c>.</returns>
        public bool TrySetException(Exception exception)
        {
            this.LogVerbose(() => $"hashCode:<{GetHashCode():X8}> task.HC:<{_tcsValue.Task.GetHashCode():X8}>, task.Id: {_tcsValue.Task.Id} - {exception}");

            // The error is stored before the value source completes, so waiters woken by it get
            // false and any later WaitAsync throws.
            var result = _tcsError.TrySetException(exception);
            // to unblock other waiters
            _tcsValue.TrySetResult(false);
            return result;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Disposing the registration stops TryCancel from running after Dispose.
            if (_cancellationTokenRegistration != null)
            {
                using (_cancellationTokenRegistration.Value)
                {
                    _cancellationTokenRegistration = null;
                }
            }

            if (!_tcsValue.Task.IsCompleted)
            {
                // Pending waiters are released with false before the task is disposed.
                _tcsValue.TrySetResult(false);
            }

            _tcsValue.Task.Dispose();

            if (_tcsError.Task.IsFaulted)
            {
                // access the exception to avoid unhandled exception message
                // ReSharper disable once UnusedVariable
                var ex = _tcsError.Task.Exception;

                _tcsError.Task.Dispose();
            }
            else
            {
                // An error source that never completed is cancelled before it is disposed.
                var timedOut = !_tcsError.Task.IsCompleted;
                if (timedOut && _tcsError.TrySetCanceled())
                {
                    _tcsError.Task.Dispose();
                }
            }
        }

        public string Category { get; } = nameof(AsyncManualResetEvent);

        /// <summary>
        /// Tries to set the TCS task to be cancelled.
        /// </summary>
        private void TryCancel()
        {
            var wasCancelled = _tcsError.TrySetCanceled();
            this.LogVerbose(() => $"hashCode:<{GetHashCode():X8}> task.HC:<{_tcsValue.Task.GetHashCode():X8}>, task.Id: {_tcsValue.Task.Id} - {wasCancelled}");
        }

        /// <summary>
        /// Per instance, so only a concurrent Reset on this same instance can make a Reset skip.
        /// </summary>
        private SemaphoreSlim _resetSemaphore = new SemaphoreSlim(1, 1);
        private CancellationToken _cancellationToken;
        private CancellationTokenRegistration? _cancellationTokenRegistration;
        private volatile TaskCompletionSource<bool> _tcsValue = new TaskCompletionSource<bool>();
        private volatile TaskCompletionSource<bool> _tcsError = new TaskCompletionSource<bool>();
        private static object _tcsLock = new object();
    }
}
