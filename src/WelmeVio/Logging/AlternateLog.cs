/*
 * Binds a log name and size limit into one object: each Log call passes both, plus category and
 * message, to EventLog.AlternateLog, and LogFileName resolves the path through
 * EventLog.LogFileName.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Runtime.CompilerServices;
using WelmeVio.Text;

namespace WelmeVio.Logging
{
    [Serializable]
    public class AlternateLog
    {
        /// <summary>
        /// Equals 10,485,760; the one-argument constructor uses it.
        /// </summary>
        private const int DEFAULT_MAX_SIZE = 1024 * 1024 * 10;
        public string LogName { get; private set; }
        public int MaxSize { get; set; }

        public AlternateLog(string logName)
            : this(logName, DEFAULT_MAX_SIZE)
        {
        }

        public AlternateLog(string logName, int maxSize)
        {
            this.LogName = logName;
            this.MaxSize = maxSize;
        }

        /// <summary>
        /// Locks this instance, so threads sharing one object write one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(string category, string message)
        {
            EventLog.AlternateLog(this.LogName, this.MaxSize, category, message);
        }

        public string LogFileName
        {
            get
            {
                return EventLog.LogFileName(this.LogName);
            }
        }
    }
}
