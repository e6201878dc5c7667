/*
 * Builds retriers from default settings that the caller passes, each of which configuration
 * properties can override by name. GetRetrier reads these overrides through
 * GetRetrierConfiguration, constructs the retrier and calls its LogRetrierConfiguration. Property
 * lookups go through a process-wide, case-insensitive cache, so each key is fetched from
 * ConfigHelper at most once and later changes are not picked up. RetryEventArgs and
 * RetryTimeoutException are also defined here.
 */
namespace WelmeVio.Async
{
    using WelmeVio.Config;
    using WelmeVio.ErrorHandling;
    using WelmeVio.Text;
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    public class Retrier : Retrier<Exception>
    {
        public Retrier(int numTries, TimeSpan initialRetryInterval, double backoffMultiplier, TimeSpan timeout)
            : base(numTries, initialRetryInterval, backoffMultiplier, timeout)
        {
        }

        public static Retrier GetRetrier(string retrierName, int numTries, TimeSpan initialRetryInterval, double retryBackoffMultiplier, TimeSpan retryTimeout)
        {
            GetRetrierConfiguration(retrierName, ref numTries, ref initialRetryInterval, ref retryBackoffMultiplier, ref retryTimeout);
            var retrier = new Retrier(numTries, initialRetryInterval, retryBackoffMultiplier, retryTimeout);
            retrier.LogRetrierConfiguration(retrierName);
            return retrier;
        }

        public static void GetRetrierConfiguration(string retrierNamePrefix, ref int numTries, ref TimeSpan initialRetryInterval, ref double backoffMultiplier, ref TimeSpan timeout)
        {
            // Each key is the prefix plus a fixed suffix; for example, the prefix "Upload" reads
            // "UploadNumTries". A missing, blank or unconvertible value leaves the caller's value
            // unchanged.
            numTries = GetCachedProperty<int>(retrierNamePrefix + "NumTries", numTries);

            // The interval is configured in whole milliseconds, so the default is rounded to an
            // int before it is offered as the fallback.
            initialRetryInterval = TimeSpan.FromMilliseconds(
                GetCachedProperty<int>(retrierNamePrefix + "InitialRetryIntervalMilliSeconds",
                    Convert.ToInt32(initialRetryInterval.TotalMilliseconds)));

            backoffMultiplier = GetCachedProperty<double>(retrierNamePrefix + "BackoffMultiplier", backoffMultiplier);

            // -1 marks a key as not set. If the seconds key is set, it wins and the minutes key is
            // never read; if neither is set, timeout keeps the caller's value. A configured -1
            // counts as absent.
            var retryTimeoutSeconds = GetCachedProperty<int>(retrierNamePrefix + "RetryTimeoutSeconds", -1);

            if (retryTimeoutSeconds != -1)
            {
                timeout = TimeSpan.FromSeconds(retryTimeoutSeconds);
                return;
            }

            var retryTimeoutMinutes = GetCachedProperty<int>(retrierNamePrefix + "RetryTimeoutMinutes", -1);

            if (retryTimeoutMinutes != -1)
            {
                timeout = TimeSpan.FromMinutes(retryTimeoutMinutes);
            }
        }

        public static Retrier GetSimpleRetrier(string retrierName = "SimpleRetrier")
        {
            // Defaults are 3 tries, a 1-second initial interval, a backoff multiplier of 1 and a
            // zero timeout, and configuration under retrierName can still override each of them.
            return GetRetrier(retrierName, numTries: 3, initialRetryInterval: TimeSpan.FromSeconds(1), retryBackoffMultiplier: 1, retryTimeout: TimeSpan.FromMinutes(0));
        }

        /// <summary>
        /// The Lazy wrapper means that when GetOrAdd races, only the stored instance's Value is
        /// read, so ConfigHelper is called once per key. Null results are cached as well.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<string>> _cachedProperties = new ConcurrentDictionary<string, Lazy<string>>(StringComparer.InvariantCultureIgnoreCase);

        private static T GetCachedProperty<T>(string name, T defaultValue)
        {
            var property = _cachedProperties.GetOrAdd(name, n => new Lazy<string>(() => ConfigHelper.GetProperty("", n, null)));

            if (string.IsNullOrWhiteSpace(property.Value))
                return defaultValue;

            // Any conversion failure returns the default, as does a type with no converter.
            try
            {
                var c = TypeDescriptor.GetConverter(typeof(T));

                if (c == null)
                    return defaultValue;

                return (T)c.ConvertFromString(property.Value);
            }
            catch
            {
                return defaultValue;
            }
        }
    }

    public class RetryEventArgs : EventArgs
    {
        public readonly int RetriesRemaining;
        public readonly Exception Exception;
        public readonly TimeSpan IntervalUntilNextRetry;

        /// <summary>
        /// CanRetry starts as true and, unlike the readonly fields, can be changed after
        /// construction.
        /// </summary>
        public bool CanRetry { get; set; }

        internal RetryEventArgs(int retriesRemaining, Exception exception, TimeSpan intervalUntilNextRetry)
        {
            this.RetriesRemaining = retriesRemaining;
            this.Exception = exception;
            this.IntervalUntilNextRetry = intervalUntilNextRetry;
            this.CanRetry = true;
        }
    }

    [Serializable]
    public class RetryTimeoutException : Exception, IExceptionWithReasonId
    {
        private readonly TimeSpan timeout;

        public TimeSpan Timeout { get { return this.timeout; } }


        public RetryTimeoutException(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        public RetryTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid ReasonId
        {
            get
            {
                // The id is derived from the runtime type name, so a subclass gets a different id
                // from this class.
                return StringHelper.ToUrlGuid(this.GetType().Name);
            }
        }
    }
}
