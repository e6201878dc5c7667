/*
 * Holds a fixed retry policy (attempt count, first delay, backoff multiplier, per-try timeout) and
 * passes it to TaskEx.WithRetry for task work or ObservableEx.WithRetry for observable work. Task
 * retries report through RetryNotificationCallback and the OnRetry event. Observable retries push
 * RetryEventArgs into an internal subject exposed as RetryObservable. GetRetrier lets a named
 * configuration adjust the values, then logs the result once per unchanged configuration.
 */
namespace WelmeVio.Async
{
    using System;
    using System.Collections.Concurrent;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using WelmeVio.ErrorHandling;
    using WelmeVio.Logging;
    using WelmeVio.Text;

    public class Retrier<TRetriableException> where TRetriableException: Exception
    {
        /// <summary>
        /// On the observable path this counts all attempts including the first: with 3, failures
        /// leave 2, then 1, then 0, and the third failure becomes MaximumRetriesException.
        /// </summary>
        private readonly int      numTries;
        private readonly TimeSpan initialRetryInterval;
        private readonly double   backoffMultiplier;
        private readonly TimeSpan timeoutValue;

        /// <summary>
        /// Shared across every observable Retry call on this instance, and read as each call's
        /// starting timeout. With 2s and multiplier 2, a timed-out 4s second try raises it to 4s,
        /// so the next call starts at 4s.
        /// </summary>
        private readonly BehaviorSubject<TimeSpan> timeout;
        private readonly IObserver<RetryEventArgs> observer;
        private readonly IObservable<RetryEventArgs> observable;
        /// <summary>
        /// Static in a generic class, so each closed Retrier type keeps its own
        /// name-to-configuration cache.
        /// </summary>
        protected static ConcurrentDictionary<string, string> _retriersConfigInfo = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Number of times to retry the operation.
        /// </summary>
        public int NumTries
        {
            get
            {
                return this.numTries;
            }
        }

        /// <summary>
        /// The delay interval prior to the first retry.
        /// </summary>
        public TimeSpan InitialRetryInterval
        {
            get
            {
                return this.initialRetryInterval;
            }
        }

        /// <summary>
        /// Multiplier that is applied to InitialRetryInterval on each successive retry to implement an exponential retry.
        /// </summary>
        public double BackoffMultiplier
        {
            get
            {
                return this.backoffMultiplier;
            }
        }

        /// <summary>
        /// Maximum amount of time to wait for a single try before considering it timed out and moving on to the next retry.
        /// </summary>
        public TimeSpan TimeoutValue
        {
            get
            {
                return this.timeoutValue;
            }
        }

        /// <summary>
        /// Subscribe to this event to be notified each time a retry occurs.
        /// </summary>
        public event EventHandler<RetryEventArgs> OnRetry;

        /// <summary>
        /// Caught handler exceptions are logged as non-critical instead of propagating to whoever
        /// invoked the callback.
        /// </summary>
        private void FireOnRetry(RetryEventArgs args)
        {
            var handler = this.OnRetry;
            if (handler != null)
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception e)
                {
                    EventLog.LogError(ErrorLevel.NonCritical, "Retrier<>", "", "", e);
                }
            }
        }

        public IObservable<RetryEventArgs> RetryObservable
        {
            get { return this.observable; }
        }

        /// <summary>
        /// Only the task-based Retry overloads use this callback, so OnRetry never fires for
        /// observable retries.
        /// </summary>
        private void RetryNotificationCallback(object sender, RetryEventArgs args)
        {
            this.FireOnRetry(args);
        }

        /// <summary>
        /// Only forwarded to TaskEx; the observable Retry ignores it.
        /// </summary>
        public bool ReportAllExceptions { get; set; }

        public Retrier(
            int            numTries,          
            TimeSpan       initialRetryInterval,
            double         backoffMultiplier,
            TimeSpan       timeout
        )
        {
            this.numTries = numTries;
            this.initialRetryInterval = initialRetryInterval;
            this.backoffMultiplier = backoffMultiplier;
            this.timeoutValue = timeout;
            this.timeout = new BehaviorSubject<TimeSpan>(timeout);

            // Hiding the subject behind AsObserver and AsObservable keeps callers from casting
            // RetryObservable back to push events.
            var subject = new Subject<RetryEventArgs>();
            this.observer = Observer.AsObserver(subject);
            this.observable = subject.AsObservable();
            this.ReportAllExceptions = false;
        }

        /// <summary>
        /// Called twice with the same name and values, the second call finds an identical cached
        /// string, blanks it and logs nothing. Changed values replace the entry and log again.
        /// </summary>
        protected void LogRetrierConfiguration(string retrierNamePrefix)
        {
            var retrierConfigInfo = $"Retrier name: '{retrierNamePrefix}', {this}";
            if (_retriersConfigInfo.TryGetValue(retrierNamePrefix, out string loggedRetrierConfigInfo) && retrierConfigInfo == loggedRetrierConfigInfo)
            {
                retrierConfigInfo = String.Empty;
            }

            if (!retrierConfigInfo.IsNullOrWhiteSpace())
            {
                _retriersConfigInfo.AddOrUpdate(retrierNamePrefix, retrierConfigInfo, (key, value) => retrierConfigInfo);
                EventLog.LogDebug("Retrier", "Configuration - " + retrierConfigInfo);
            }
        }

        /// <summary>
        /// The ref arguments let the named configuration replace the passed values before
        /// construction, so the log shows the final values.
        /// </summary>
        public static Retrier<TRetriableException> GetRetrier(
            string retrierName, int numTries, TimeSpan initialRetryInterval, double retryBackoffMultiplier, TimeSpan retryTimeout
        )
        {
            Retrier.GetRetrierConfiguration(retrierName, ref numTries, ref initialRetryInterval, ref retryBackoffMultiplier, ref retryTimeout);

            Retrier<TRetriableException> retrier = new Retrier<TRetriableException>(numTries, initialRetryInterval, retryBackoffMultiplier, retryTimeout);
            retrier.LogRetrierConfiguration(retrierName);
            return retrier;
        }

        public Task Retry(Func<CancellationToken, Task> f, CancellationToken cancellationToken)
        {
            return TaskEx.WithRetry<TRetriableException>(f, this.numTries, this.initialRetryInterval, this.backoffMultiplier, this.timeoutValue, cancellationToken, RetryNotificationCallback, this.ReportAllExceptions);
        }

        public Task<T> Retry<T>(Func<CancellationToken, Task<T>> f, CancellationToken cancellationToken)
        {
            return TaskEx.WithRetry<T, TRetriableException>(f, this.numTries, this.initialRetryInterval, this.backoffMultiplier, this.timeoutValue, cancellationToken, RetryNotificationCallback, this.ReportAllExceptions);
        }

        public IObservable<T> Retry<T>(Func<IObservable<T>> f)
        {
            return ObservableEx.WithRetry<T, TRetriableException>(f, this.numTries, this.initialRetryInterval, this.backoffMultiplier, this.timeout, this.observer);
        }

        /// <summary>
        /// Feeds the cached comparison in LogRetrierConfiguration, so changing this format changes
        /// when repeat configurations are detected.
        /// </summary>
        public override string ToString()
        {
            return $"numTries: {numTries}, initialRetryInterval: {initialRetryInterval}, backoffMultiplier: {backoffMultiplier}, timeoutValue: {timeoutValue}";
        }
    }
}
