using System.Threading;
using WelmeVio.Logging;

namespace WelmeVio.Diagnostics
{
    /// <summary>
    /// Counts events under a name; with logging enabled each change is written to the debug log.
    /// </summary>
    public class PerformanceDiscreteCounter
    {
        private readonly string name;
        private readonly bool loggingEnabled;
        private long value;

        public PerformanceDiscreteCounter(string name, bool loggingEnabled)
        {
            this.name = name;
            this.loggingEnabled = loggingEnabled;
        }

        public long GetValue()
        {
            return Interlocked.Read(ref value);
        }

        public void Increment()
        {
            long now = Interlocked.Increment(ref value);
            if (loggingEnabled)
            {
                EventLog.LogDebug("Performance", string.Format("{0}: {1}", name, now));
            }
        }

        public void Decrement()
        {
            long now = Interlocked.Decrement(ref value);
            if (loggingEnabled)
            {
                EventLog.LogDebug("Performance", string.Format("{0}: {1}", name, now));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", name, GetValue());
        }
    }
}
