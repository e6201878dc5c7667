/*
 * Wraps a dispose callback so that it runs at most once, either from an explicit Dispose or from
 * the finalizer when the owner never disposes. Each instance gets an id and logs its creation
 * stack trace. Traces are trimmed to start after the Create frame and deduplicated across
 * instances, so a repeated trace logs only a reference to the first id. A static counter goes up
 * on creation and down on Dispose or finalization, and is only reported in the log.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using WelmeVio.Logging;

namespace WelmeVio.Async
{
    /// <summary>
    /// Class FinalizableDisposable implements exception-safe idempotent Dispose method.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class FinalizableDisposable : IDisposable
    {
        private static volatile int _nextId = 0;
        private static volatile int _instancesInUse = 0;
        private static ConcurrentDictionary<string, int> _stackTraces = new ConcurrentDictionary<string, int>();
        private static int _stackTracePrefixLength = -1;
        private System.Action<bool> _dispose;
        private readonly int _id;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalizableDisposable" /> class.
        /// </summary>
        /// <param name="dispose">The dispose.</param>
        private FinalizableDisposable(Action<bool> dispose)
        {
            _id = Interlocked.Increment(ref _nextId);
            var count = Interlocked.Increment(ref _instancesInUse);
            var st = Environment.StackTrace;
            try
            {
                // The prefix length is static and computed lazily from a trace that contains the
                // Create frame. While it stays -1 or 0, each new instance retries.
                if (_stackTracePrefixLength <= 0)
                {
                    const int maxCtorLocatorLength = 4096;
                    const string ctorLocator = "FinalizableDisposable.Create";
                    var idx = st.IndexOf(ctorLocator, 0, maxCtorLocatorLength);
                    if (idx > -1)
                    {
                        // Points at the first "at " after the Create frame, so a trimmed trace
                        // begins at the frame that called Create. It is reused as a fixed offset
                        // for every later trace.
                        _stackTracePrefixLength = st.IndexOf("at ", idx, 1024);
                    }
                }

                if (_stackTracePrefixLength > 0)
                {
                    st = st.Substring(_stackTracePrefixLength);
                }
            }
            catch
            {
                // Reached when an IndexOf window runs past the end of the trace or Substring
                // fails; the untrimmed trace is logged instead.
                st = Environment.StackTrace;
            }

            // The first instance with a given trimmed trace stores its id. Later ones log a
            // reference instead of the whole trace, e.g. id 7 finding id 3 stored logs st-3.
            var ci = _stackTraces.GetOrAdd(st, _id);
            if (ci != _id)
            {
                st = $"st-{ci}";
            }

            const string category = nameof(FinalizableDisposable);

            EventLog.LogDebugVerbose(category, $"Created <{_id} / {count}> {st}");

            _dispose = dispose;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="FinalizableDisposable" /> class.
        /// </summary>
        ~FinalizableDisposable()
        {
            var count = Interlocked.Decrement(ref _instancesInUse);

            const string category = nameof(FinalizableDisposable);

            EventLog.LogDebugVerbose(category, $"Finalizing <{_id}>");

            Dispose(false);

            EventLog.LogDebugVerbose(category, $"Finalized <{_id} / {count}>");
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            const string category = nameof(FinalizableDisposable);
            try
            {
                // Exchange takes the callback and nulls it atomically, so repeated or concurrent
                // Dispose calls and the finalizer invoke it at most once.
                var disposeAction = Interlocked.Exchange(ref _dispose, null);
                disposeAction?.Invoke(disposing);
            }
            catch (Exception exc)
            {
                EventLog.LogError(ErrorLevel.TransientError, category, disposing ? string.Empty : "finalizing", "", exc);

                // Exceptions reach the caller only on an explicit Dispose. On the finalizer thread
                // they are logged and swallowed, because an unhandled exception there would end
                // the process.
                if (disposing)
                {
                    throw;
                }
            }
            finally
            {
                // Runs even if the callback threw, so an explicitly disposed instance is still
                // removed from finalization and the counter still goes down.
                if (disposing)
                {
                    GC.SuppressFinalize(this);

                    EventLog.LogDebugVerbose(category, $"suppressed <{_id}>");
                    Interlocked.Decrement(ref _instancesInUse);
                }
            }
        }

        /// <summary>
        /// Disposes of the subscription.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <param name="dispose">The dispose.</param>
        /// <returns>IDisposable.</returns>
        public static IDisposable Create(Action<bool> dispose)
        {
            return new FinalizableDisposable(dispose);
        }

        /// <summary>
        /// Creates the specified dispose.
        /// </summary>
        /// <param name="dispose">The dispose.</param>
        /// <returns>IDisposable.</returns>
        public static IDisposable Create(Action dispose)
        {
            // Adapts a parameterless callback by ignoring the disposing flag, so it behaves the
            // same from Dispose and from the finalizer.
            return new FinalizableDisposable(_ => dispose());
        }
    }
}
