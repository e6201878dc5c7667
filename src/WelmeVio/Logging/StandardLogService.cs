using System;
using System.Collections.Generic;
using System.Threading;
using WelmeVio.Preferences;

namespace WelmeVio.Logging
{
    /// <summary>
    /// The standard log, kept by the standard logging daemon in the service: entries are queued
    /// and written by the queue's thread to "PrineRex.log" in the logs folder, and read back from
    /// the log files.
    /// </summary>
    [Serializable]
    public class StandardLogService : IEventLogger
    {
        private const string LogName = "PrineRex";
        private const long MaxLogSize = 1024 * 1024 * 10;
        private const int LogFilesKept = 5;
        private static readonly TimeSpan VerboseLoggingPeriod = TimeSpan.FromHours(1);

        private static readonly object instanceLock = new object();
        private static StandardLogService instance;

        private readonly FileLoggingService fileLog;
        private readonly EventLoggerQueue queue;
        private int lastId;
        private DateTime verboseLoggingExpiry = DateTime.MinValue;

        /// <summary>The log in the logs folder of the basic preferences, made on first use.</summary>
        public static IEventLogger GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new StandardLogService(BasicPreferences.GetInstance().LogsPath);
                return instance;
            }
        }

        private StandardLogService(string logsFolder)
        {
            fileLog = new FileLoggingService(logsFolder, LogName, MaxLogSize, LogFilesKept);
            queue = new EventLoggerQueue(fileLog);
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public void AddEvent(string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context)
        {
            StandardLogEntry entry = EventLogEntryFactory.StandardLogEntryFactory.NewLogEntry(
                Interlocked.Increment(ref lastId), level, category, title, description, errorNumber, exception, attachments, context);
            queue.RequestWrite(entry);
        }

        /// <summary>The newest num entries, oldest first; what is still queued is written first.</summary>
        public ILogEntry[] GetCurrentEntries(int num)
        {
            queue.ProcessCommandQueue();
            List<ILogEntry> entries = new List<ILogEntry>();
            foreach (string file in fileLog.GetLogFiles())
            {
                string[] lines = fileLog.ReadLines(file);
                for (int i = lines.Length - 1; i >= 0 && entries.Count < num; i--)
                {
                    StandardLogEntry entry = StandardLogEntry.Parse(lines[i]);
                    if (entry != null)
                        entries.Add(entry);
                }
                if (entries.Count >= num)
                    break;
            }
            entries.Reverse();
            return entries.ToArray();
        }

        /// <summary>
        /// Up to max entries made since begin, newest first, from all the log files.
        /// </summary>
        public IEnumerable<ILogEntry> GetLatestEntriesFromFiles(int max, DateTime begin)
        {
            queue.ProcessCommandQueue();
            DateTime beginUtc = begin.ToUniversalTime();
            List<ILogEntry> entries = new List<ILogEntry>();
            foreach (string file in fileLog.GetLogFiles())
            {
                string[] lines = fileLog.ReadLines(file);
                for (int i = lines.Length - 1; i >= 0; i--)
                {
                    StandardLogEntry entry = StandardLogEntry.Parse(lines[i]);
                    if (entry == null)
                        continue;
                    if (entry.DateTime < beginUtc || entries.Count >= max)
                        return entries;
                    entries.Add(entry);
                }
            }
            return entries;
        }

        public string[] GetLogFiles()
        {
            queue.ProcessCommandQueue();
            return fileLog.GetLogFiles();
        }

        public bool DeleteAll()
        {
            queue.ProcessCommandQueue();
            return fileLog.DeleteAll();
        }

        public void Rotate()
        {
            queue.ProcessCommandQueue();
            fileLog.Rotate();
        }

        public DateTime GetLastUpdatedTime()
        {
            return fileLog.GetLastUpdatedTime();
        }

        /// <summary>Switches verbose logging on for the next hour; returns when it ends.</summary>
        public DateTime EnableVerboseLogging()
        {
            verboseLoggingExpiry = DateTime.Now + VerboseLoggingPeriod;
            return verboseLoggingExpiry;
        }

        public void DisableVerboseLogging()
        {
            verboseLoggingExpiry = DateTime.MinValue;
        }

        public DateTime GetVerboseLoggingExpiry()
        {
            return verboseLoggingExpiry;
        }
    }
}
