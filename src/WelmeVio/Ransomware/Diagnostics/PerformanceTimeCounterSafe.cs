using System;

namespace WelmeVio.Ransomware
{
    /// <summary>
    /// Collects elapsed times (in milliseconds) from any number of threads under one name and
    /// prints their count, total, average and maximum.
    /// </summary>
    public class PerformanceTimeCounterSafe
    {
        private readonly object sync = new object();
        private readonly string name;
        private ulong count;
        private ulong totalMs;
        private ulong maxMs;

        public PerformanceTimeCounterSafe(string name)
        {
            this.name = name;
        }

        public void Enqueue(ulong elapsedMs)
        {
            lock (sync)
            {
                count++;
                totalMs += elapsedMs;
                maxMs = Math.Max(maxMs, elapsedMs);
            }
        }

        public override string ToString()
        {
            lock (sync)
            {
                ulong average = count == 0 ? 0 : totalMs / count;
                return $"{name}: {count} calls, {totalMs} ms total, {average} ms average, {maxMs} ms max";
            }
        }
    }
}
