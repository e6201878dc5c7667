/*
 * Wraps another stream and slows its reads, writes and copies so that, together with other
 * transfers, they stay under one overall bytes-per-second limit. Each path adds the bytes it moved
 * to a running total and then calls Throttle. Throttle divides the overall limit by the number of
 * concurrent transfers and sleeps until that total matches the allowed rate. CopyToAsync runs its
 * own stopwatch, and while that stopwatch runs ReadAsync and WriteAsync pass straight through, so
 * each buffer is throttled only once. Once BeginRead has been used, streams also register in a
 * static count that all instances share.
 */
using WelmeVio.Async;
using WelmeVio.Core.Streams;
using WelmeVio.Logging;
using WelmeVio.Text;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Cloud.Streams
{
    public class ThrottledStream : ManagedStream
    {
        static ThrottledStream() { }

        /// <summary>
        /// Reads through ReadAsync, which passes straight through while copyAsyncTimer runs, and
        /// throttles after each write against copyAsyncTimer. The measured time therefore covers
        /// both the read and the write of every buffer.
        /// </summary>
        private async System.Threading.Tasks.Task CopyToAsyncInternal(Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            // Starting this timer first is what turns ReadAsync and WriteAsync into pass-through
            // via IsCopyToAsyncUsed. The finally block stops it, so later calls are throttled by
            // their own timers again.
            copyAsyncTimer.Start();

            try
            {
                byte[] buffer = new byte[bufferSize];

                // The count restarts at zero for each copy, and it is the same field that Read and
                // ReadAsync add to.
                totalReadBytes = 0;
                int bytesRead;
                while ((bytesRead = await ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
                {
                    totalReadBytes += (ulong)bytesRead;

                    await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);

                    Throttle(this.copyAsyncTimer, totalReadBytes, cancellationToken);
                }
            }
            finally { copyAsyncTimer.Stop(); }
        }

        public override Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            EventLog.LogDebugVerbose("ThrottledStream", $"CopyToAsync call...");
            return CopyToAsyncInternal(destination, bufferSize, cancellationToken);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object stateIgnored)
        {
            EventLog.LogDebugVerbose("ThrottledStream", $"(#{currentStreamId}) BeginRead call... (callback={callback != null}, state={stateIgnored != null})");

            // This flag is never cleared. From the first BeginRead on, Throttle also weighs the
            // registered-stream count, and ReadAsync registers and deregisters this stream.
            uploadingToWebDAV = true;

            // The callback and the caller both receive the same Task<int>, which carries the
            // caller's state as AsyncState, so EndRead can take the byte count from task.Result.
            var tcs = new TaskCompletionSource<int>(stateIgnored);
            tcs.TrySetFromTask(Task.Run(async () => await ReadAsync(buffer, offset, count, CancellationToken.None)))
                .ContinueWith(task =>
                {
                    if (callback != null)
                    {
                        EventLog.LogDebugVerbose("ThrottledStream", $"(#{currentStreamId}) invoke BeginRead callback...");
                        callback(tcs.Task);
                    }
                }, TaskScheduler.Default);
            return tcs.Task;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));

            if (!(asyncResult is Task<int> task))
                throw new InvalidOperationException(nameof(asyncResult));

            // Result waits for the read if it has not finished yet, and a failed read surfaces
            // here as an AggregateException.
            int result = task.Result;

            EventLog.LogDebugVerbose("ThrottledStream", $"(#{currentStreamId}) EndRead: Bytes={result}.");
            
            return result;
        }

        public override void Close()
        {
            // Deregistering before closing lowers the shared count, so the remaining streams each
            // get a larger share. The flag makes this a no-op if EOF already deregistered the
            // stream.
            RegisterThisStreamAsActuallyThrottling(false);
            base.Close();
        }

        private bool UseConcurrentStreamsInsteadOfTasks { get { return uploadingToWebDAV; } }

        /// <summary>
        /// A stream that cannot seek or cannot read counts as being at its end. Under BeginRead
        /// such a stream is therefore deregistered again right after each read.
        /// </summary>
        private bool EOF()
        {
            if (!_underlyingStream.CanSeek || !_underlyingStream.CanRead)
                return true;

            return _underlyingStream.Position == _underlyingStream.Length;
        }

        /// <summary>
        /// Keeps increments and decrements of the shared counter paired, so a stream is counted at
        /// most once however often it registers.
        /// </summary>
        private bool registeredAsActuallyThrottlingStream;
        private void RegisterThisStreamAsActuallyThrottling(bool register)
        {
            // Outside BeginRead mode the shared count is not used, so nothing is registered or
            // released.
            if (!UseConcurrentStreamsInsteadOfTasks)
                return;

            EventLog.LogDebugVerbose("ThrottledStream", $"(#{currentStreamId}) {nameof(RegisterThisStreamAsActuallyThrottling)}({register})...");

            if (register)
            {
                if (!registeredAsActuallyThrottlingStream)
                {
                    Interlocked.Increment(ref numberOfActuallyThrottlingStreams);
                    registeredAsActuallyThrottlingStream = true;
                }
            }
            else
            {
                if (registeredAsActuallyThrottlingStream)
                {
                    Interlocked.Decrement(ref numberOfActuallyThrottlingStreams);
                    registeredAsActuallyThrottlingStream = false;
                }
            }
        }

        private bool IsCopyToAsyncUsed { get { return copyAsyncTimer.IsRunning; } }

        private Func<int> funcCurrentNumberOfThrottlingTasks = null;
        private int overallLimitBps;

        private ulong totalReadBytes = 0;
        private ulong totalWriteBytes = 0;

        private static int staticIdCounter = 0;
        private int currentStreamId;

        public ThrottledStream(Stream underlyingStream, int overallLimitBps, Func<int> currentNumberOfThrottlingTasks)
            : base(underlyingStream)
        {
            if (underlyingStream == null)
                throw new ArgumentNullException(nameof(underlyingStream));

            // Only zero is rejected. A negative limit is accepted, and
            // CalculateSleepTimeInMilliseconds then never asks for a sleep.
            if (overallLimitBps == 0)
                throw new ArgumentOutOfRangeException(nameof(overallLimitBps));

            if (currentNumberOfThrottlingTasks == null)
                throw new ArgumentNullException(nameof(currentNumberOfThrottlingTasks));

            this.overallLimitBps = overallLimitBps;
            this.funcCurrentNumberOfThrottlingTasks = currentNumberOfThrottlingTasks;

            // The Interlocked increment gives each instance a distinct id even when instances are
            // built on several threads; the id is used only in log messages.
            this.currentStreamId = Interlocked.Increment(ref staticIdCounter);
        }

        readonly System.Diagnostics.Stopwatch copyAsyncTimer = new System.Diagnostics.Stopwatch();
        readonly System.Diagnostics.Stopwatch readingTimer = new System.Diagnostics.Stopwatch();
        readonly System.Diagnostics.Stopwatch writingTimer = new System.Diagnostics.Stopwatch();

        private bool uploadingToWebDAV = false;

        private static int numberOfActuallyThrottlingStreams = 0;

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Start does nothing once the stopwatch is running, so Elapsed counts from the first
            // read. The limit is therefore an average over the stream's whole life, idle gaps
            // included.
            readingTimer.Start();

            int bytesRead = _underlyingStream.Read(buffer, offset, count);

            // Counts the bytes actually returned, which can be fewer than count.
            totalReadBytes += (ulong)bytesRead;
            
            Throttle(this.readingTimer, totalReadBytes, CancellationToken.None);
            return bytesRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            writingTimer.Start();

            _underlyingStream.Write(buffer, offset, count);
            totalWriteBytes += (ulong)count;

            Throttle(this.writingTimer, totalWriteBytes, CancellationToken.None);
        }

        public override System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // During CopyToAsync the copy loop throttles itself; throttling here as well would
            // slow each buffer twice.
            if (IsCopyToAsyncUsed)
                return _underlyingStream.ReadAsync(buffer, offset, count, cancellationToken);

            readingTimer.Start();

            var task = _underlyingStream.ReadAsync(buffer, offset, count, cancellationToken);

            // The read is waited on here so that its byte count can be added and the throttling
            // sleep done before the task is returned.
            ulong bytesRead = (ulong)task.Result;

            if (bytesRead > 0)
            {
                // Only a stream that has actually delivered data is counted among the throttling
                // streams.
                RegisterThisStreamAsActuallyThrottling(true);
            }

            totalReadBytes += bytesRead;

            Throttle(this.readingTimer, totalReadBytes, cancellationToken);

            // Once the underlying stream reaches its end, this stream stops taking a share of the
            // limit.
            if (UseConcurrentStreamsInsteadOfTasks && EOF())
            {
                RegisterThisStreamAsActuallyThrottling(false);
            }

            return task;
        }

        public override System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (IsCopyToAsyncUsed)
                return _underlyingStream.WriteAsync(buffer, offset, count, cancellationToken);

            writingTimer.Start();

            var task = _underlyingStream.WriteAsync(buffer, offset, count, cancellationToken);
            // The bytes are counted as soon as the write is started, not when it completes.
            totalWriteBytes += (ulong)count;

            Throttle(this.writingTimer, totalWriteBytes, cancellationToken);

            return task;
        }

        /// <summary>
        /// Gives the wait that makes the transfer take as long as the limit allows. For example,
        /// 500,000 bytes at 250,000 Bps should take 2 s; if the timer shows 1.2 s, the result is
        /// 800. Zero bytes, a limit of zero or less, or a transfer already slow enough each give 0.
        /// </summary>
        private int CalculateSleepTimeInMilliseconds(System.Diagnostics.Stopwatch runningTimer, ulong bytesTransmitted, int limitBpsPerStream)
        {
            int result = 0;

            if (bytesTransmitted > 0 && limitBpsPerStream > 0)
            {
                TimeSpan activityDurationNecessary = TimeSpan.FromSeconds((double)bytesTransmitted / limitBpsPerStream);

                var runningDuration = runningTimer.Elapsed;

                if (activityDurationNecessary > runningDuration)
                {
                    var waitMillis = activityDurationNecessary - runningDuration;

                    // The cast drops any fraction of a millisecond.
                    result = (int)waitMillis.TotalMilliseconds;

                    if (EventLog.VerboseLoggingEnabled)
                    {
                        // Elapsed times under 10 microseconds are raised to that floor, so the
                        // logged speed never divides by zero.
                        decimal truespeedInBps = (decimal)(bytesTransmitted / (runningDuration.TotalSeconds < 0.00001 ? 0.00001 : runningDuration.TotalSeconds));
                        
                        EventLog.LogDebugVerbose("ThrottledStream", $"{bytesTransmitted:N0} Bytes in {runningDuration.TotalMilliseconds:N1} ms. Should take {activityDurationNecessary.TotalMilliseconds:N1} ms. Speed: {CloudSettings.ToKbpsFromBytesPerSecond(truespeedInBps),1:N1} Kbps, Sleep {result} ms...");
                    }
                }
                else
                {
                    EventLog.LogDebugVerbose("ThrottledStream", $"{bytesTransmitted:N0} Bytes in {runningDuration.TotalMilliseconds:N1} ms. Should take: {activityDurationNecessary.TotalMilliseconds:N1} ms. Wasted: {(runningDuration - activityDurationNecessary).TotalMilliseconds:N2} ms");
                }
            }

            return result;
        }

        private void Throttle(System.Diagnostics.Stopwatch timer, ulong totalBytesTransmitted, CancellationToken cancellationToken)
        {
            // In BeginRead mode the smaller of the delegate's count and the static registered
            // count is used; otherwise only the delegate's count is used.
            int numberOfConcurrentTransmissions = (UseConcurrentStreamsInsteadOfTasks ?  Math.Min(funcCurrentNumberOfThrottlingTasks.Invoke(), numberOfActuallyThrottlingStreams) : funcCurrentNumberOfThrottlingTasks.Invoke());

            // Clamping to 1 avoids dividing by zero when nothing is reported as active, and the
            // full limit then applies.
            if (numberOfConcurrentTransmissions < 1)
            {
                numberOfConcurrentTransmissions = 1;
            }

            // For example, 1,000,000 Bps shared by 4 transfers gives 250,000 Bps each; shared by
            // 3, it rounds 333,333.3 to 333,333.
            int perOperationThrottleLimitBps = (int)Math.Round((double)overallLimitBps / numberOfConcurrentTransmissions);

            EventLog.LogDebugVerbose("ThrottledStream", $"ConcurrentThrottles: {numberOfConcurrentTransmissions} Limit: {perOperationThrottleLimitBps:N0} Bps (= {CloudSettings.ToKbpsFromBytesPerSecond(perOperationThrottleLimitBps)} Kbps)");
            
            int silenceMillis = CalculateSleepTimeInMilliseconds(timer, totalBytesTransmitted, perOperationThrottleLimitBps);

            // Waits of 0 or 1 ms are skipped.
            if (silenceMillis > 1)
            {
                // WaitOne returns early if the token is cancelled, and the next line then throws
                // OperationCanceledException. With CancellationToken.None it sleeps the full time.
                cancellationToken.WaitHandle.WaitOne(silenceMillis);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
