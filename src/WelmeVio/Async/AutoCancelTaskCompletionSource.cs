using System;
using System.Threading.Tasks;
using WelmeVio.Logging;

namespace WelmeVio.Async
{
    /// <summary>
    /// Class AutoCancelTaskCompletionSource automatically tries to cancel the underlying
    /// Task if not disposed properly - basically off-the-shelf replacement for AsyncManualResetEvent.
    /// This is an exception-safe construct
    /// </summary>
    /// <typeparam name="T">The type of the result</typeparam>
    /// <seealso cref="System.Threading.Tasks.TaskCompletionSource{T}" />
    /// <seealso cref="System.IDisposable" />
    public class AutoCancelTaskCompletionSource<T> : TaskCompletionSource<T>, IDisposable
    {
        /// <summary>
        /// Cancels the task on Dispose or, if it is never disposed, when it is finalized.
        /// </summary>
        private readonly IDisposable _disposable;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCancelTaskCompletionSource{T}"/> class.
        /// </summary>
        public AutoCancelTaskCompletionSource()
        {
            // TrySetCanceled leaves a task that already has a result or exception unchanged.
            _disposable = FinalizableDisposable.Create(
                // call TSCS.TrySetCancelled
                () => TrySetCanceled());
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The cancel runs at most once; later calls find no action left.
            _disposable.Dispose();
        }
    }
}
