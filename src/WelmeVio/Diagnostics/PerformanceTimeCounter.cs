using System;
using System.Diagnostics;
using System.Threading;

namespace WelmeVio.Diagnostics
{
    /// <summary>
    /// Times an operation under a name: each Start..Stop on a thread adds one timing, and
    /// ToString gives their count, total, average and maximum.
    /// </summary>
    public class PerformanceTimeCounter
    {
        private readonly object sync = new object();
        private readonly string name;
        private readonly ThreadLocal<long> startTicks = new ThreadLocal<long>(() => -1);
        private long count;
        private long totalTicks;
        private long maxTicks;

        public PerformanceTimeCounter(string name)
        {
            this.name = name;
        }

        public void Start()
        {
            startTicks.Value = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// A Stop without a Start on the same thread adds nothing.
        /// </summary>
        public void Stop()
        {
            long started = startTicks.Value;
            if (started < 0)
            {
                return;
            }
            long elapsed = Stopwatch.GetTimestamp() - started;
            startTicks.Value = -1;
            lock (sync)
            {
                count++;
                totalTicks += elapsed;
                maxTicks = Math.Max(maxTicks, elapsed);
            }
        }

        public override string ToString()
        {
            lock (sync)
            {
                double totalMs = totalTicks * 1000.0 / Stopwatch.Frequency;
                double maxMs = maxTicks * 1000.0 / Stopwatch.Frequency;
                double averageMs = count == 0 ? 0 : totalMs / count;
                return string.Format("{0}: {1} calls, {2:0} ms total, {3:0.##} ms average, {4:0.##} ms max", name, count, totalMs, averageMs, maxMs);
            }
        }
    }
}
