/*
 * Throttles calls to a wrapped cloud container with one fixed-window rate limiter per group and
 * gathers call statistics for both groups. Reads form one group; writes, deletes and lock
 * extensions form the other. Every override funnels into PlainIOObjectAsync, which takes a lease
 * sized by an adaptive rate index, retries on refusal, and then runs the inner call through
 * PlainIOObjectWithinLimiterAsync to update counters. Throttling replies and high retryable-error
 * ratios raise the index, so each call consumes more permits, while low error ratios on success
 * lower it. A group with no positive per-second maximum gets no limiter, so its calls pass
 * straight through, though they are still counted.
 */
#nullable enable

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Config;
using WelmeVio.Diagnostics;
using WelmeVio.ErrorHandling;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Statistics;
using WelmeVio.Threading;
using EventLog = WelmeVio.Logging.EventLog;


namespace WelmeVio.Cloud
{
    /// <summary>
    /// Holds two parallel sets of state, one per group. Every helper picks between them with the
    /// isPutGroup flag, where true selects the put fields. The two groups share only the call
    /// stopwatch.
    /// </summary>
    public class CloudFileContainerWithLimiter : DecoratedContainer
    {
        /// <summary>
        /// Set once under _stopwatchForCallsSync when the first call enters. It is read without the
        /// lock as a fast path.
        /// </summary>
        private bool _stopwatchForCallsStarted;
        /// <summary>
        /// Counts calls entering each group, with a period of 60 seconds by default. It is always
        /// created, so the Before statistics exist even when no limiter is configured.
        /// </summary>
        private readonly PerformanceTimeWindowPairCounter _numberOfCallsInWindowBeforeGet;
        private readonly PerformanceTimeWindowPairCounter _numberOfCallsInWindowBeforePut;
        /// <summary>
        /// Largest clamped BeforeGet or BeforePut value reported so far. It is updated and read
        /// only in InitBaseStats.
        /// </summary>
        private long _beforeGetMax2;
        private long _beforePutMax2;
        /// <summary>
        /// Pause between refused lease attempts. A value of zero retries immediately.
        /// </summary>
        private readonly int limiterRetryDelayAcquireMs;
        /// <summary>
        /// Attempt cap derived in the constructor from a retry budget in minutes. With the
        /// defaults, 30 minutes divided by 100 ms gives 18000 attempts.
        /// </summary>
        private readonly int limiterRetryLeaseAcquireMax;
        /// <summary>
        /// Error ratio at or above which a non-throttling failure raises the rate index; the
        /// default is 5. A value of zero or less disables this check.
        /// </summary>
        private readonly int limiterThresholdForRateSlowDownPercents;
        /// <summary>
        /// Ratio at or below which a success lowers the rate index; the default is 3.
        /// </summary>
        private readonly int limiterThresholdForRateBoostPercents;
        /// <summary>
        /// Amounts added to the rate index: 4 by default for a throttling reply and 2 when the
        /// error ratio crosses its threshold. The boost value (default 1) is subtracted on a
        /// qualifying success.
        /// </summary>
        private readonly int limiterSlowDownRequestedChangeValue;
        private readonly int limiterSlowDownOnErrorsChangeValue;
        private readonly int limiterBoostOnSuccessChangeValue;
        /// <summary>
        /// Success and error pairs per group that drive the ratio checks. They are null when that
        /// group has no limiter, which turns both the slow-down and boost logic into no-ops.
        /// </summary>
        private readonly PerformanceTimeWindowPairCounter? _numberOfCallsInWindowGet;
        private readonly PerformanceTimeWindowPairCounter? _numberOfCallsInWindowPut;
        /// <summary>
        /// Null for a group whose configured maximum is zero or negative. GetRateLimiterLease then
        /// returns no lease and the call runs unthrottled.
        /// </summary>
        private readonly RateLimiter? _rateLimiterGet;
        private readonly RateLimiter? _rateLimiterPut;
        /// <summary>
        /// Current rate index per group, used as a row of _rateLimiterIndexes. It is null when the
        /// group has no limiter and is then read as 0.
        /// </summary>
        private readonly PerformanceUpdateWindowMaxCounter32? _rateLimiterIndexGet;
        private readonly PerformanceUpdateWindowMaxCounter32? _rateLimiterIndexPut;
        /// <summary>
        /// Doubles as the limiter's PermitLimit, the cap on permits per acquire and the UI clamp.
        /// It stays 0 when the group has no limit.
        /// </summary>
        private readonly int _maxGetRequestsPerSecond;
        private readonly int _maxPutRequestsPerSecond;
        private readonly int _rateLimiterIndexesLength;
        private readonly object _stopwatchForCallsSync = new object();
        /// <summary>
        /// Measures milliseconds since the first call. Every timestamp passed to the window
        /// counters and the statistics comes from this one stopwatch.
        /// </summary>
        private readonly Stopwatch _stopwatchForCalls = new Stopwatch();
        /// <summary>
        /// Running totals per group. The total for a group also serves as the request number that
        /// picks permit counts in GetPermitCount.
        /// </summary>
        private readonly PerformanceDiscreteCounter _numberOfTotalCallsGet = new PerformanceDiscreteCounter($"{nameof(_numberOfTotalCallsGet)}", false);
        private readonly PerformanceDiscreteCounter _numberOfTotalCallsPut = new PerformanceDiscreteCounter($"{nameof(_numberOfTotalCallsPut)}", false);
        private readonly PerformanceDiscreteCounter _numberOfFailedCallsGet = new PerformanceDiscreteCounter($"{nameof(_numberOfFailedCallsGet)}", false);
        private readonly PerformanceDiscreteCounter _numberOfFailedCallsPut = new PerformanceDiscreteCounter($"{nameof(_numberOfFailedCallsPut)}", false);
        /// <summary>
        /// Throttling replies are counted here, kept apart from the failed-call counters.
        /// </summary>
        private readonly PerformanceDiscreteCounter _numberOfSlowDownCallsGet = new PerformanceDiscreteCounter($"{nameof(_numberOfSlowDownCallsGet)}", false);
        private readonly PerformanceDiscreteCounter _numberOfSlowDownCallsPut = new PerformanceDiscreteCounter($"{nameof(_numberOfSlowDownCallsPut)}", false);
        /// <summary>
        /// In-flight calls: incremented on enter and decremented in the finally block, so it
        /// returns to its previous value after each call.
        /// </summary>
        private readonly PerformanceDiscreteCounter _numberOfCurrentCallsGet = new PerformanceDiscreteCounter($"{nameof(_numberOfCurrentCallsGet)}", true);
        private readonly PerformanceDiscreteCounter _numberOfCurrentCallsPut = new PerformanceDiscreteCounter($"{nameof(_numberOfCurrentCallsPut)}", true);

        /// <summary>
        /// Each row is one rate index. Column 0 is the default permit count, column 1 the
        /// alternative count, column 2 the first divider and column 3 how many consecutive dividers
        /// to try against the request number. Rows 0, 10, 15, 16, 18 and 19 are answered directly
        /// in GetPermitCount without reading the table. Permits per call roughly grow with the row,
        /// so the effective call rate falls toward the maximum divided by the permit count.
        /// </summary>
        private readonly int[,] _rateLimiterIndexes = new int[,]
        {
            { 1, 0, 0, 0 },
            { 1, 2, 19, 1 },
            { 1, 2, 9, 1 },
            { 1, 2, 15, 3 },
            { 1, 2, 4, 1 },
            { 1, 2, 3, 1 },
            { 1, 2, 5, 3 },
            { 2, 1, 8, 6 },
            { 2, 1, 3, 1 },
            { 2, 1, 10, 2 },
            { 2, 0, 0, 0 },
            { 2, 3, 8, 2 },
            { 2, 3, 2, 1 },
            { 3, 2, 7, 1 },
            { 3, 4, 3, 1 },
            { 4, 0, 0, 0 },
            { 5, 0, 0, 0 },
            { 7, 6, 3, 1 },
            { 10, 0, 0, 0 },
            { 20, 0, 0, 0 },
        };

        /// <summary>
        /// The settings object gives the per-second maxima, and registry values of the same name
        /// override them. Every other tuning value comes from the registry, with the default shown.
        /// The delay must be read before the attempt cap, because the cap is computed from it.
        /// </summary>
        public CloudFileContainerWithLimiter(ICloudFileContainerAsync container, CloudLimiterSettings limiterSettings)
            : base(container)
        {
            // A null settings object yields 0, meaning no limit for that group unless the registry
            // supplies one.
            int tmpMaxGetRequestsPerSecond = limiterSettings?.MaxGetRequestsPerSecond ?? 0;
            int tmpMaxPutRequestsPerSecond = limiterSettings?.MaxPutRequestsPerSecond ?? 0;

            tmpMaxGetRequestsPerSecond = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterMaxGetRequestsPerSecond", tmpMaxGetRequestsPerSecond);
            tmpMaxPutRequestsPerSecond = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterMaxPutRequestsPerSecond", tmpMaxPutRequestsPerSecond);

            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"maxGetRequestsPerSecond: {tmpMaxGetRequestsPerSecond}");
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"maxPutRequestsPerSecond: {tmpMaxPutRequestsPerSecond}");

            limiterRetryDelayAcquireMs = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterRetryDelayAcquireMs", 100);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterRetryDelayAcquireMs)}: {limiterRetryDelayAcquireMs}");

            int tmpLimiterRetryLeaseAcquireMaxMins = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterRetryLeaseAcquireMaxMins", 30);
            // Converts the total retry budget into an attempt count. Math.Max guards the division
            // when the delay is 0; with the default budget the cap then becomes 1,800,000
            // immediate attempts.
            limiterRetryLeaseAcquireMax = (int)TimeSpan.FromMinutes(tmpLimiterRetryLeaseAcquireMaxMins).TotalMilliseconds / Math.Max(limiterRetryDelayAcquireMs, 1);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterRetryLeaseAcquireMax)}: {limiterRetryLeaseAcquireMax}");

            limiterThresholdForRateSlowDownPercents = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterThresholdForRateSlowDownPercents", 5);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterThresholdForRateSlowDownPercents)}: {limiterThresholdForRateSlowDownPercents}");

            limiterThresholdForRateBoostPercents = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterThresholdForRateBoostPercents", 3);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterThresholdForRateBoostPercents)}: {limiterThresholdForRateBoostPercents}");

            limiterSlowDownRequestedChangeValue = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterSlowDownRequestedChangeValue", 4);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterSlowDownRequestedChangeValue)}: {limiterSlowDownRequestedChangeValue}");

            limiterSlowDownOnErrorsChangeValue = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterSlowDownOnErrorsChangeValue", 2);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterSlowDownOnErrorsChangeValue)}: {limiterSlowDownOnErrorsChangeValue}");

            limiterBoostOnSuccessChangeValue = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterBoostOnSuccessChangeValue", 1);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(limiterBoostOnSuccessChangeValue)}: {limiterBoostOnSuccessChangeValue}");

            int tmpTimeWindowInSecondsToComputeGetStats = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterTimeWindowInSecondsToComputeGetStats", 60);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"timeWindowInSecondsToComputeGetStats: {tmpTimeWindowInSecondsToComputeGetStats}");
            // Created regardless of the limits, so the Before statistics always have a counter.
            _numberOfCallsInWindowBeforeGet = new PerformanceTimeWindowPairCounter($"{nameof(_numberOfCallsInWindowBeforeGet)}", tmpTimeWindowInSecondsToComputeGetStats, true, true);

            int tmpTimeWindowInSecondsToComputePutStats = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterTimeWindowInSecondsToComputePutStats", 60);
            EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"timeWindowInSecondsToComputePutStats: {tmpTimeWindowInSecondsToComputePutStats}");
            _numberOfCallsInWindowBeforePut = new PerformanceTimeWindowPairCounter($"{nameof(_numberOfCallsInWindowBeforePut)}", tmpTimeWindowInSecondsToComputePutStats, true, true);

            // GetLength(0) is 20 rows, so 19 is the highest valid index. It is passed to each rate
            // index counter.
            _rateLimiterIndexesLength = _rateLimiterIndexes.GetLength(0) - 1;

            // Limiter-related objects are built only for groups with a positive maximum. The other
            // group's optional fields stay null and its maximum stays 0.
            if (tmpMaxGetRequestsPerSecond > 0 || tmpMaxPutRequestsPerSecond > 0)
            {
                int tmpLimiterTimeWindowForUpdateRateSecs = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterTimeWindowForUpdateRateSecs", 100);
                EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"limiterTimeWindowForUpdateRateSecs: {tmpLimiterTimeWindowForUpdateRateSecs}");

                int tmpLimiterTimeWindowToAnalyzeErrorsSecs = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterTimeWindowToAnalyzeErrorsSecs", 100);
                EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"limiterTimeWindowToAnalyzeErrorsSecs: {tmpLimiterTimeWindowToAnalyzeErrorsSecs}");

                // Multiplied by the per-second maximum in CreateRateLimiter to size the waiting
                // queue.
                int maxRequestsPerSecondQueueSize = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCLimiterMaxRequestsPerSecondQueueSize", 1800);
                EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{nameof(maxRequestsPerSecondQueueSize)}: {maxRequestsPerSecondQueueSize}");

                if (tmpMaxGetRequestsPerSecond > 0)
                {
                    // Takes the highest row index and the update window in seconds.
                    this._rateLimiterIndexGet = new PerformanceUpdateWindowMaxCounter32($"{nameof(this._rateLimiterIndexGet)}", this._rateLimiterIndexesLength, tmpLimiterTimeWindowForUpdateRateSecs);
                    this._numberOfCallsInWindowGet = new PerformanceTimeWindowPairCounter($"{nameof(_numberOfCallsInWindowGet)}", tmpLimiterTimeWindowToAnalyzeErrorsSecs, false, false);
                    this._maxGetRequestsPerSecond = tmpMaxGetRequestsPerSecond;
                    this._rateLimiterGet = CreateRateLimiter(tmpMaxGetRequestsPerSecond, maxRequestsPerSecondQueueSize);
                }

                if (tmpMaxPutRequestsPerSecond > 0)
                {
                    this._rateLimiterIndexPut = new PerformanceUpdateWindowMaxCounter32($"{nameof(this._rateLimiterIndexPut)}", this._rateLimiterIndexesLength, tmpLimiterTimeWindowForUpdateRateSecs);
                    this._numberOfCallsInWindowPut = new PerformanceTimeWindowPairCounter($"{nameof(_numberOfCallsInWindowPut)}", tmpLimiterTimeWindowToAnalyzeErrorsSecs, false, false);
                    this._maxPutRequestsPerSecond = tmpMaxPutRequestsPerSecond;
                    this._rateLimiterPut = CreateRateLimiter(tmpMaxPutRequestsPerSecond, maxRequestsPerSecondQueueSize);
                }
            }
        }

        /// <summary>
        /// Builds a new wrapper around the inner container's settings on each read.
        /// </summary>
        public override ICloudSettings ProviderSpecificSettings => new CloudFileContainerWithLimiterSettings(container.ProviderSpecificSettings);

        /// <summary>
        /// Reads (lock configuration, object, existence and metadata) pass false. Lock extension,
        /// create and delete pass true. Methods without a second argument pass Unit.Instance, and
        /// their lambda ignores it.
        /// </summary>
        public override async Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(false,
                (o, u, c) => base.GetLockConfigurationAsync(o, c),
                objectName, Unit.Instance, cancellationToken);
        }
        public override async Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(true,
                (a, e, f) => base.ExtendLockAsync(a, e, f),
                objectName, retainUntilDate, cancellationToken);
        }

        public override async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(true,
                (a, e, f) => base.CreateObjectAsync(a, e, f),
                objectName, objectArgs, cancellationToken);
        }

        public override async Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken? token, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(true,
                (a, e, f) => base.DeleteObjectAsync(a, e, f),
                objectName, token, cancellationToken);
        }

        /// <summary>
        /// Batch deletion is reported as unsupported, leaving DeleteObjectAsync, which goes through
        /// the limiter.
        /// </summary>
        public override bool IsDeleteObjectsAsyncSupported => false;

        public override async Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(false,
                (a, e, f) => base.GetObjectAsync(a, e, f),
                objectName, outputStream, cancellationToken);
        }
        public override async Task<bool> ObjectExistsAsync(CloudObjectName objectName, bool strongCheck, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(false,
                (a, e, f) => base.ObjectExistsAsync(a, e, f),
                objectName, strongCheck, cancellationToken);
        }

        public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
        {
            return await PlainIOObjectAsync(false,
                (o, u, c) => base.GetObjectMetadataAsync(o, c),
                objectName, Unit.Instance, cancellationToken);
        }

        /// <summary>
        /// Exposes GetRequestsStats; the bool argument selects the full statistics.
        /// </summary>
        public override Func<bool, ICloudLimiterRequestsStats?> RequestsStatsFunc => GetRequestsStats;


        /// <summary>
        /// Loops until a lease is granted or the attempt cap is hit. A null lease means the group
        /// has no limiter, so the call runs at once. A refused lease, which the fixed-window
        /// limiter returns when its queue is full, is disposed and retried after the delay.
        /// Cancellation during the wait or the delay ends the loop with the token's exception.
        /// </summary>
        private async Task<T> PlainIOObjectAsync<T, V, U>(
            bool isPutGroup,
            Func<U, V, CancellationToken, Task<T>> funcToExecute,
            U objectName,
            V args,
            CancellationToken cancellationToken
            )
        {
            for (int retryLeaseAcquireCounter = 0; retryLeaseAcquireCounter < limiterRetryLeaseAcquireMax; retryLeaseAcquireCounter++)
            {
                // The lease is disposed when the block ends, which for an acquired lease is after
                // the inner call has completed.
                using (var rateLease = await GetRateLimiterLease(isPutGroup, cancellationToken))
                {
                    if (rateLease == null || rateLease.IsAcquired)
                    {
                        return await PlainIOObjectWithinLimiterAsync(isPutGroup, funcToExecute, objectName, args, cancellationToken);
                    }
                }

                if (limiterRetryDelayAcquireMs != 0)
                    await Task.Delay(limiterRetryDelayAcquireMs, cancellationToken);
            }

            // Reached only after limiterRetryLeaseAcquireMax refusals in a row. With a cap of zero
            // or less the loop never runs and this throws at once.
            throw new MaximumRetriesException("Maximum retries for RateLimiter lease acquire exceeded");
        }

        /// <summary>
        /// Wraps one admitted call in bookkeeping. Enter counts the call, success may lower the
        /// rate index, and failure records the kind of error and may raise it. The finally block
        /// always releases the in-flight count, and the exception is rethrown unchanged.
        /// </summary>
        private async Task<T> PlainIOObjectWithinLimiterAsync<T, V, U>(
            bool isPutGroup,
            Func<U, V, CancellationToken, Task<T>> funcToExecute,
            U objectName,
            V args,
            CancellationToken cancellationToken
            )
        {
            CalledInPlainIOEnter(isPutGroup);

            try
            {
                T funcResult = await funcToExecute(objectName, args, cancellationToken);
                CalledInPlainIOSuccess(isPutGroup);
                return funcResult;
            }
            catch (Exception ex)
            {
                CalledInPlainIOException(isPutGroup, ex);

                // The caller will most likely log the exception itself; the current request
                // statistics are logged here to give more context for the failure
                if (cancellationToken.IsCancellationRequested == false)
                {
                    EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), GetRequestsStats(true).ToString());
                }

                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, keeping the in-flight counter
                // balanced with CalledInPlainIOEnter.
                CalledInPlainIOFinally(isPutGroup);
            }
        }

        /// <summary>
        /// Double-checked start: the unlocked read skips the lock once the stopwatch is running.
        /// The locked re-check stops two first callers from both calling Start.
        /// </summary>
        private void StartStopwatchForCallsIfNotStarted()
        {
            if (_stopwatchForCallsStarted)
                return;

            lock (_stopwatchForCallsSync)
            {
                if (_stopwatchForCallsStarted)
                    return;

                _stopwatchForCalls.Start();
                _stopwatchForCallsStarted = true;
            }
        }

        /// <summary>
        /// Milliseconds since the first call entered; this is 0 before any call.
        /// </summary>
        private long GetCurrentTimestampForCallsMs()
        {
            return _stopwatchForCalls.ElapsedMilliseconds;
        }

        private PerformanceDiscreteCounter GetTotalCallsCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfTotalCallsPut : _numberOfTotalCallsGet;
        }

        private PerformanceDiscreteCounter GetFailedCallsCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfFailedCallsPut : _numberOfFailedCallsGet;
        }

        private PerformanceDiscreteCounter GetSlowDownCallsCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfSlowDownCallsPut : _numberOfSlowDownCallsGet;
        }

        private PerformanceDiscreteCounter GetCurrentCallsCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfCurrentCallsPut : _numberOfCurrentCallsGet;
        }

        private PerformanceTimeWindowPairCounter GetNumberOfCallsInWindowBeforeCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfCallsInWindowBeforePut : _numberOfCallsInWindowBeforeGet;
        }

        /// <summary>
        /// The lease is taken before CalledInPlainIOEnter, so this number counts earlier calls in
        /// the group, not the one asking for permits.
        /// </summary>
        private long GetRequestNumber(bool isPutGroup) => GetTotalCallsCounter(isPutGroup).GetValue();

        /// <summary>
        /// Keep ui values in range 0 .. max requests per second to avoid spikes in graphs
        /// </summary>        
        private long GetValueForUI(bool isPutGroup, long val)
        {
            // For example, with a maximum of 50, a window count of 73 is shown as 50. With no
            // limit (0) the value passes through unchanged.
            var maxRequestPerSecond = GetMaxRequestsPerSecond(isPutGroup);

            if (maxRequestPerSecond <= 0)
                return val;

            if (val > maxRequestPerSecond)
                return maxRequestPerSecond;

            return val;
        }

        /// <summary>
        /// Reads the entered-call counter's first value at the given time and clamps it for
        /// display.
        /// </summary>
        private long GetCounterOneForUI(bool isPutGroup, long elapsedMs) => GetValueForUI(isPutGroup, GetNumberOfCallsInWindowBeforeCounter(isPutGroup).GetCounterOne(elapsedMs));

        /// <summary>
        /// Fills the fields common to both stats shapes. The averages are total calls per second
        /// since the first call; for example, 600 gets over 120000 ms gives 5.
        /// </summary>
        private void InitBaseStats(ref CloudLimiterRequestsStats stats, long elapsedMs, long totalGet, long totalPut)
        {
            stats.MaxGetPerSec = GetMaxRequestsPerSecond(false);
            stats.MaxPutPerSec = GetMaxRequestsPerSecond(true);
            stats.TotalGetAvg = (int)Math.Round((totalGet * 1000.0d) / elapsedMs);
            stats.TotalPutAvg = (int)Math.Round((totalPut * 1000.0d) / elapsedMs);
            stats.BeforeGet = GetCounterOneForUI(false, elapsedMs);
            // Offers the clamped value to the running maximum before it is read back below.
            _beforeGetMax2.AssignIfNewValueGreater(stats.BeforeGet);
            stats.BeforePut = GetCounterOneForUI(true, elapsedMs);
            _beforePutMax2.AssignIfNewValueGreater(stats.BeforePut);
            stats.BeforeGetMax2 = Interlocked.Read(ref _beforeGetMax2);
            stats.BeforePutMax2 = Interlocked.Read(ref _beforePutMax2);
        }

        /// <summary>
        /// Builds the full subclass when asked, so the extra fields can be set on the same object.
        /// Both parts use one timestamp and the same totals, so they agree with each other.
        /// </summary>
        private ICloudLimiterRequestsStats GetRequestsStats(bool full)
        {
            CloudLimiterRequestsStats stats = full
                ? new CloudLimiterRequestsStatsFull()
                : new CloudLimiterRequestsStats();

            var currentTimestampMs = GetCurrentTimestampForCallsMs();
            var totalGet = GetTotalCallsCounter(false).GetValue();
            var totalPut = GetTotalCallsCounter(true).GetValue();

            InitBaseStats(ref stats, currentTimestampMs, totalGet, totalPut);

            if (full)
            {
                // This cast cannot fail, since stats was created as the full type in this branch.
                CloudLimiterRequestsStatsFull fullStats = stats as CloudLimiterRequestsStatsFull ?? throw new InvalidOperationException("unexpected");

                fullStats.ElapsedMs = currentTimestampMs;
                fullStats.TotalGet = totalGet;
                fullStats.TotalPut = totalPut;
                fullStats.FailedGet = GetFailedCallsCounter(false).GetValue();
                fullStats.FailedPut = GetFailedCallsCounter(true).GetValue();
                fullStats.SlowDownGet = GetSlowDownCallsCounter(false).GetValue();
                fullStats.SlowDownPut = GetSlowDownCallsCounter(true).GetValue();
                fullStats.CurrentGet = GetCurrentCallsCounter(false).GetValue();
                fullStats.CurrentPut = GetCurrentCallsCounter(true).GetValue();
                fullStats.CurrentGetMax = GetCurrentCallsCounter(false).GetValueMax();
                fullStats.CurrentPutMax = GetCurrentCallsCounter(true).GetValueMax();
                fullStats.BeforeGetMax = GetNumberOfCallsInWindowBeforeCounter(false).GetCounterOneMax();
                fullStats.BeforePutMax = GetNumberOfCallsInWindowBeforeCounter(true).GetCounterOneMax();

                var avg = GetNumberOfCallsInWindowBeforeCounter(false).GetAvgInt32(currentTimestampMs);
                // Negative averages are reported as 0.
                if (avg < 0)
                    avg = 0;
                fullStats.BeforeGetAvg = avg;

                avg = GetNumberOfCallsInWindowBeforeCounter(true).GetAvgInt32(currentTimestampMs);
                if (avg < 0)
                    avg = 0;
                fullStats.BeforePutAvg = avg;

                // Reports 0 for a group without a limiter.
                fullStats.RateIdxGet = GetRateIndexCounterValue(false);
                fullStats.RateIdxPut = GetRateIndexCounterValue(true);
            }

            return stats;
        }

        /// <summary>
        /// Runs after the lease is granted and before the inner call. On the first call it also
        /// starts the shared stopwatch.
        /// </summary>
        private void CalledInPlainIOEnter(bool isPutGroup)
        {
            StartStopwatchForCallsIfNotStarted();
            GetTotalCallsCounter(isPutGroup).Increment();
            GetCurrentCallsCounter(isPutGroup).Increment();
            GetNumberOfCallsInWindowBeforeCounter(isPutGroup).Increment(GetCurrentTimestampForCallsMs(), false);
        }

        /// <summary>
        /// A throttling reply counts as a slow-down and anything else as a failure, so each
        /// exception lands in exactly one counter. Both kinds then go to the slow-down logic.
        /// </summary>
        private void CalledInPlainIOException(bool isPutGroup, Exception e)
        {
            if (e.GetTooManyRequests())
                GetSlowDownCallsCounter(isPutGroup).Increment();
            else
                GetFailedCallsCounter(isPutGroup).Increment();

            SlowDownRateLimiterInCaseOfError(isPutGroup, e);
        }

        /// <summary>
        /// Only the rate index reacts to success; no separate success counter exists here.
        /// </summary>
        private void CalledInPlainIOSuccess(bool isPutGroup)
        {
            BoostRateLimiterIfPossibleOnSuccess(isPutGroup);
        }

        private void CalledInPlainIOFinally(bool isPutGroup)
        {
            GetCurrentCallsCounter(isPutGroup).Decrement();
        }

        /// <summary>
        /// Returns null for a non-positive maximum, but a non-positive queue size with a real limit
        /// is rejected as a configuration error. Each one-second window grants maxRequestsPerSecond
        /// permits. Waiters queue oldest first, up to PermitLimit times the queue size; for
        /// example, 50 times 1800 gives 90000 permits.
        /// </summary>
        private static RateLimiter? CreateRateLimiter(int maxRequestsPerSecond, int maxRequestsPerSecondQueueSize)
        {
            if (maxRequestsPerSecond <= 0)
                return null;

            if (maxRequestsPerSecondQueueSize <= 0)
                throw new InvalidOperationException($"{nameof(maxRequestsPerSecondQueueSize)} is invalid");

            var options = new FixedWindowRateLimiterOptions
            {
                Window = TimeSpan.FromSeconds(1),
                QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                PermitLimit = maxRequestsPerSecond,
            };
            options.QueueLimit = options.PermitLimit * maxRequestsPerSecondQueueSize;

            return new FixedWindowRateLimiter(options);
        }

        private RateLimiter? GetRateLimiter(bool isPutGroup)
        {
            return isPutGroup ? _rateLimiterPut : _rateLimiterGet;
        }

        private PerformanceTimeWindowPairCounter? GetNumberOfCallsInWindowCounter(bool isPutGroup)
        {
            return isPutGroup ? _numberOfCallsInWindowPut : _numberOfCallsInWindowGet;
        }

        private PerformanceUpdateWindowMaxCounter32? GetRateIndexCounter(bool isPutGroup)
        {
            return isPutGroup ? _rateLimiterIndexPut : _rateLimiterIndexGet;
        }

        private int GetMaxRequestsPerSecond(bool isPutGroup)
        {
            return isPutGroup ? _maxPutRequestsPerSecond : _maxGetRequestsPerSecond;
        }

        /// <summary>
        /// A null counter means the group has no limiter; the resulting 0 selects one permit per
        /// call.
        /// </summary>
        private int GetRateIndexCounterValue(bool isPutGroup)
        {
            var counter = GetRateIndexCounter(isPutGroup);
            if (counter == null)
                return 0;

            return counter.GetValue();
        }

        /// This function will return number of permits that should be acquired at once
        private int GetPermitCount(bool isPutGroup)
        {
            // Indexes with a single fixed permit count are answered here without the table. Index
            // 19 and above give 20, so the table is never read past its last row.
            var rateIndex = GetRateIndexCounterValue(isPutGroup);

            if (rateIndex <= 0)
                return 1;
            if (rateIndex == 10)
                return 2;
            if (rateIndex == 15)
                return 4;
            if (rateIndex == 16)
                return 5;
            if (rateIndex == 18)
                return 10;
            if (rateIndex >= 19)
                return 20;

            long requestNumber = GetRequestNumber(isPutGroup);

            // We access a 2D array and iterate in this way:
            // [rateIndex, 2] -- this is a divider value 
            // [rateIndex, 3] -- this is how many more dividers we have sequentially ordered
            // If any divider matched '0' remainder -- we return permit count
            // [rateIndex, 1]
            // If none of the dividers matched '0' remainder -- we fallback to
            // [rateIndex, 0]

            int firstDivider = _rateLimiterIndexes[rateIndex, 2];
            // For index 1, row {1, 2, 19, 1}, only divider 19 is tried, so request numbers
            // divisible by 19 take 2 permits and the rest take 1. For index 6, row {1, 2, 5, 3},
            // dividers 5, 6 and 7 are tried, so 30 takes 2 and 11 takes 1. Request number 0 always
            // matches. Rows whose count is 0 skip the loop, so their zero divider is never used.
            for (int divider = firstDivider; divider < (firstDivider + _rateLimiterIndexes[rateIndex, 3]); divider++)
            {
                if (requestNumber % divider == 0)
                    return _rateLimiterIndexes[rateIndex, 1];
            }

            return _rateLimiterIndexes[rateIndex, 0];
        }
        /// <summary>
        /// Null means the group has no limiter, which the caller treats as permission to run.
        /// </summary>
        private async Task<RateLimitLease?> GetRateLimiterLease(bool isPutGroup, CancellationToken cancellationToken)
        {
            RateLimiter? rateLimiter = GetRateLimiter(isPutGroup);
            if (rateLimiter == null)
                return null;

            var permitCount = GetPermitCount(isPutGroup);

            // The permit count must never exceed the configured maximum per second,
            // which is the permit limit of the limiter
            permitCount = Math.Min(permitCount, GetMaxRequestsPerSecond(isPutGroup));

            // Waits in the limiter's queue until enough permits are free in a window. If the queue
            // cannot take the request, an unacquired lease is returned instead.
            return await rateLimiter.AcquireAsync(permitCount, cancellationToken);
        }

        /// <summary>
        /// Positive values slow the group by raising permits per call; negative values speed it up.
        /// The counter decides whether the change applies, with forceUpdate passed through to it.
        /// Only an applied change is logged and reported as true.
        /// </summary>
        private bool ChangeRateLimiterIndex(bool isPutGroup, long elapsedMs, int indexAddValue, bool forceUpdate = false)
        {
            var windowCounter = GetRateIndexCounter(isPutGroup);
            if (windowCounter == null)
                return false;

            var before = windowCounter.GetValue();
            if (windowCounter.AddValue(elapsedMs, indexAddValue, forceUpdate))
            {
                var rateChange = (indexAddValue > 0 ? "SlowDownRate" : "BoostRate");
                EventLog.LogDebug(nameof(CloudFileContainerWithLimiter), $"{rateChange} from {before} to {windowCounter.GetValue()}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throttling replies bypass the ratio and raise the index by
        /// limiterSlowDownRequestedChangeValue straight away. Other errors raise it by
        /// limiterSlowDownOnErrorsChangeValue once the window ratio reaches the threshold; with the
        /// defaults, a ratio of 5 or more adds 2. Groups without a limiter return early.
        /// </summary>
        private void SlowDownRateLimiterInCaseOfError(bool isPutGroup, Exception? e)
        {
            if (e == null)
                return;

            var windowCounter = GetNumberOfCallsInWindowCounter(isPutGroup);
            if (windowCounter == null)
                return;

            var timestampMs = GetCurrentTimestampForCallsMs();

            if (e.GetTooManyRequests())
            {
                // The service asked us to slow down -- react immediately, hence 'forceUpdate'
                ChangeRateLimiterIndex(isPutGroup, timestampMs, limiterSlowDownRequestedChangeValue, true);
                return;
            }

            if (e is RetryableCloudException)
            {
                // Only retryable errors count towards the error ratio
                windowCounter.Increment(timestampMs, true);
            }

            // Checked for every non-throttling error, including non-retryable ones that were not
            // added to the window.
            var windowRatio = windowCounter.GetRatioInt32(timestampMs);
            if (limiterThresholdForRateSlowDownPercents > 0 && windowRatio >= limiterThresholdForRateSlowDownPercents)
            {
                // No need to force update here; we can receive multiple errors
                ChangeRateLimiterIndex(isPutGroup, timestampMs, limiterSlowDownOnErrorsChangeValue, false);
            }
        }

        /// <summary>
        /// Each success is recorded before the ratio is read, so a run of successes pulls the ratio
        /// down. Once it is at or below limiterThresholdForRateBoostPercents,
        /// limiterBoostOnSuccessChangeValue is subtracted from the index.
        /// </summary>
        private void BoostRateLimiterIfPossibleOnSuccess(bool isPutGroup)
        {
            var windowCounter = GetNumberOfCallsInWindowCounter(isPutGroup);
            if (windowCounter == null)
                return;

            var timestampMs = GetCurrentTimestampForCallsMs();

            // This call is counted as a success, not as an error
            windowCounter.Increment(timestampMs, false);

            var windowRatio = windowCounter.GetRatioInt32(timestampMs);

            // A negative ratio is ignored, and the index is left unchanged.
            if (windowRatio < 0)
                return;

            if (windowRatio <= limiterThresholdForRateBoostPercents)
            {
                ChangeRateLimiterIndex(isPutGroup, timestampMs, -limiterBoostOnSuccessChangeValue, false);
            }
        }
    }
}
