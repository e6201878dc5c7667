using System;
using System.Text;

namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// The log of one image backup run (one job execution) as the backup tool's output is parsed:
    /// lines appended for good, plus the latest transient line (a progress line that the next one
    /// replaces), which is dropped once the run has completed.
    /// </summary>
    [Serializable]
    public class WinImageProgress
    {
        private readonly StringBuilder log = new StringBuilder();
        private string transientLog;

        public WinImageProgress(string executionKey)
        {
            this.ExecutionKey = executionKey;
        }

        public string ExecutionKey { get; private set; }

        public void AppendLog(string text)
        {
            lock (log)
            {
                if (log.Length > 0) log.Append("\r\n");
                log.Append(text);
                transientLog = null;
            }
        }

        public void SetTransientLog(string text)
        {
            lock (log)
            {
                transientLog = text;
            }
        }

        public void SetCompleted()
        {
            lock (log)
            {
                transientLog = null;
            }
        }

        /// <summary>
        /// The permanent log, followed by the transient line while the run goes on.
        /// </summary>
        public string Log()
        {
            lock (log)
            {
                if (transientLog == null) return log.ToString();
                return log.Length > 0 ? log + "\r\n" + transientLog : transientLog;
            }
        }
    }
}
