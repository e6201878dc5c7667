using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging.log4net;

namespace WelmeVio.Logging
{
    /// <summary>
    /// The one entry point for logging. Entries go to the standard logging daemon through
    /// <see cref="StandardLoggingDaemonProxy"/> (set up by each program), and to the debug and
    /// console logs when their .config switches enable them. Until a proxy is set, and whenever
    /// writing fails, the entry goes to the alternate log, a plain text file.
    /// </summary>
    public static class EventLog
    {
        private const int DefaultAlternateLogMaxSize = 1024 * 1024 * 10;
        private const string DefaultAlternateLogName = "PrineRexAlternate";

        private static readonly object alternateLock = new object();
        private static readonly object loggersLock = new object();
        private static IEventLogger[] configuredLoggers;

        private static DateTime verboseExpiry = DateTime.MinValue;
        private static DateTime verboseCheckedAt = DateTime.MinValue;
        private static readonly TimeSpan verboseCheckPeriod = TimeSpan.FromMinutes(1);

        /// <summary>
        /// What the current process is working for (an executor sets its execution key); it is
        /// written with every entry.
        /// </summary>
        public static string Context { get; set; }

        #region Alternate and unsaved logs

        /// <summary>The path of the alternate log file with the given name.</summary>
        public static string LogFileName(string logName)
        {
            return Path.Combine(Path.GetTempPath(), logName + ".log");
        }

        public static void AlternateLog(string category, string message)
        {
            AlternateLog(DefaultAlternateLogName, DefaultAlternateLogMaxSize, category, message);
        }

        /// <summary>
        /// Appends a timestamped entry to the named alternate log. A file that has grown past
        /// maxSize is moved aside to ".old" first. Failures are written to the unsaved log.
        /// </summary>
        public static void AlternateLog(string logName, int maxSize, string category, string message)
        {
            try
            {
                string fileName = LogFileName(logName);
                lock (alternateLock)
                {
                    FileInfo file = new FileInfo(fileName);
                    if (file.Exists && file.Length > maxSize)
                    {
                        string oldFileName = fileName + ".old";
                        if (File.Exists(oldFileName))
                            File.Delete(oldFileName);
                        File.Move(fileName, oldFileName);
                    }
                    // The lock is this application domain's: a writer of another domain or
                    // process may have the file open, and the append is tried again.
                    for (int attempt = 1; ; attempt++)
                    {
                        try
                        {
                            File.AppendAllText(fileName,
                                string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now,
                                    Process.GetCurrentProcess().Id, category, message, Environment.NewLine));
                            break;
                        }
                        catch (IOException) when (attempt < 50)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UnsavedLog(category + ": " + message + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// For messages that must not reach a log file (such as failures of the logging itself):
        /// they go to the trace listeners only.
        /// </summary>
        public static void UnsavedLog(string message)
        {
            Trace.WriteLine(message);
        }

        #endregion

        #region Audit log

        public static void LogAudit(string message)
        {
            LogAudit(message, null, null, 0);
        }

        /// <summary>
        /// Writes to the audit log who did what: the user and process given, or this process and
        /// its user.
        /// </summary>
        public static void LogAudit(string message, string userName, string processName, int processId)
        {
            Process process = Process.GetCurrentProcess();
            Log4NetHelper.AuditLogger.Info(string.Format("{0} [{1}:{2}] {3}",
                userName ?? Environment.UserDomainName + "\\" + Environment.UserName,
                processName ?? process.ProcessName,
                processId == 0 ? process.Id : processId,
                message));
        }

        #endregion

        #region Verbose logging

        /// <summary>
        /// True while verbose logging is switched on at the logging daemon; asked again at most
        /// once a minute.
        /// </summary>
        public static bool VerboseLoggingEnabled
        {
            get
            {
                DateTime now = DateTime.Now;
                if (now - verboseCheckedAt > verboseCheckPeriod)
                {
                    verboseCheckedAt = now;
                    try
                    {
                        StandardLoggingDaemonProxy proxy = StandardLoggingDaemonProxy.GetInstance(true);
                        verboseExpiry = proxy == null ? DateTime.MinValue : proxy.GetVerboseLoggingExpiry();
                    }
                    catch (Exception)
                    {
                        verboseExpiry = DateTime.MinValue;
                    }
                }
                return verboseExpiry > now;
            }
        }

        public static void LogDebugVerbose(string category, string title)
        {
            LogDebugVerbose(category, title, null);
        }

        public static void LogDebugVerbose(string category, string title, string description)
        {
            if (!VerboseLoggingEnabled)
                return;
            Write(EventLevel.DebugVerbose.ToString(), category, title, description, null, null, null);
        }

        #endregion

        #region Debug

        public static void LogDebug(string category, string title)
        {
            LogDebug(category, title, (string)null);
        }

        public static void LogDebug(string category, string title, string description)
        {
            Write(EventLevel.Debug.ToString(), category, title, description, null, null, null);
        }

        public static void LogDebug(object sender, string text)
        {
            LogDebug(CategoryOf(sender), text, (string)null);
        }

        public static void LogDebug(object sender, string title, string description)
        {
            LogDebug(CategoryOf(sender), title, description);
        }

        public static void LogDebug(object sender, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            string[] attachments = Attach(ref description, attachmentType, attachment);
            Write(EventLevel.Debug.ToString(), CategoryOf(sender), title, description, null, null, attachments);
        }

        #endregion

        #region Events

        public static void LogEvent(EventLevel level, string category, string title)
        {
            LogEvent(level, category, title, null);
        }

        public static void LogEvent(EventLevel level, string category, string title, string description)
        {
            Write(level.ToString(), category, title, description, null, null, null);
        }

        public static void LogEvent(object sender, EventLevel level, string title)
        {
            LogEvent(level, CategoryOf(sender), title, null);
        }

        public static void LogEvent(object sender, EventLevel level, string title, string description)
        {
            LogEvent(level, CategoryOf(sender), title, description);
        }

        public static void LogEvent(object sender, EventLevel level, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            string[] attachments = Attach(ref description, attachmentType, attachment);
            Write(level.ToString(), CategoryOf(sender), title, description, null, null, attachments);
        }

        #endregion

        #region Errors

        public static void LogError(ErrorLevel level, string category, string errorNumber, string title)
        {
            Write(level.ToString(), category, title, null, errorNumber, null, null);
        }

        public static void LogError(ErrorLevel level, string category, string errorNumber, string title, Exception exception)
        {
            Write(level.ToString(), category, title, null, errorNumber, exception, null);
        }

        public static void LogError(ErrorLevel level, string category, string errorNumber, string title, string description)
        {
            Write(level.ToString(), category, title, description, errorNumber, null, null);
        }

        public static void LogError(ErrorLevel level, string category, string errorNumber, string title, Exception exception, string description)
        {
            Write(level.ToString(), category, title, description, errorNumber, exception, null);
        }

        public static void LogError(object sender, string text, Exception ex)
        {
            LogError(sender, ErrorLevel.Error, "", text, ex);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title)
        {
            LogError(level, CategoryOf(sender), errorNumber, title);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title, Exception exception)
        {
            LogError(level, CategoryOf(sender), errorNumber, title, exception);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title, string description)
        {
            LogError(level, CategoryOf(sender), errorNumber, title, description);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title, Exception exception, string description)
        {
            LogError(level, CategoryOf(sender), errorNumber, title, exception, description);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            string[] attachments = Attach(ref description, attachmentType, attachment);
            Write(level.ToString(), CategoryOf(sender), title, description, errorNumber, null, attachments);
        }

        public static void LogError(object sender, ErrorLevel level, string errorNumber, string title, Exception exception, string description, LogAttachmentType attachmentType, string attachment)
        {
            string[] attachments = Attach(ref description, attachmentType, attachment);
            Write(level.ToString(), CategoryOf(sender), title, description, errorNumber, exception, attachments);
        }

        /// <summary>An exception nobody handled is logged as a critical error.</summary>
        public static void LogUnhandledException(string category, string errorNumber, Exception exception)
        {
            LogError(ErrorLevel.Critical, category, errorNumber, "Unhandled exception", exception);
        }

        public static void LogUnhandledException(object sender, string errorNumber, Exception exception)
        {
            LogUnhandledException(CategoryOf(sender), errorNumber, exception);
        }

        #endregion

        #region Method tracing

        public static void LogMethodStart(object sender, params object[] args)
        {
            if (!VerboseLoggingEnabled)
                return;
            string sourceFile;
            LogDebugVerbose(CategoryOf(sender), "Enter " + GetCallerMethodLogString(2, false, out sourceFile), JoinValues(args));
        }

        public static void LogMethodEnd(object sender)
        {
            LogMethodEnd(sender, new object[0]);
        }

        public static void LogMethodEnd(object sender, object returnValue)
        {
            LogMethodEnd(sender, new object[] { returnValue });
        }

        public static void LogMethodEnd(object sender, params object[] args)
        {
            if (!VerboseLoggingEnabled)
                return;
            string sourceFile;
            LogDebugVerbose(CategoryOf(sender), "Exit " + GetCallerMethodLogString(3, false, out sourceFile), JoinValues(args));
        }

        /// <summary>
        /// Describes the method of the given frame of the caller's stack ("Type.Method", with
        /// ":line" when withLineNumber is set); sourceFile gets the frame's source file, if known.
        /// </summary>
        public static string GetCallerMethodLogString(int frame, bool withLineNumber, out string sourceFile)
        {
            StackFrame stackFrame = new StackFrame(frame + 1, true);
            sourceFile = stackFrame.GetFileName();
            MethodBase method = stackFrame.GetMethod();
            if (method == null)
                return string.Empty;
            string description = (method.DeclaringType == null ? "" : method.DeclaringType.FullName + ".") + method.Name;
            if (withLineNumber && stackFrame.GetFileLineNumber() > 0)
                description += ":" + stackFrame.GetFileLineNumber();
            return description;
        }

        #endregion

        #region Writing

        /// <summary>The category an object logs under: its own, its ILoggable one, or its type name.</summary>
        private static string CategoryOf(object sender)
        {
            if (sender == null)
                return string.Empty;
            if (sender is string)
                return (string)sender;
            ILogCategory category = sender as ILogCategory;
            if (category == null && sender is ILoggable)
                category = ((ILoggable)sender).LogCategory;
            if (category != null)
                return category.Category;
            return sender.GetType().Name;
        }

        private static string[] Attach(ref string description, LogAttachmentType attachmentType, string attachment)
        {
            if (string.IsNullOrEmpty(attachment))
                return null;
            if (attachmentType == LogAttachmentType.File)
                return new string[] { attachment };
            description = string.IsNullOrEmpty(description) ? attachment : description + Environment.NewLine + attachment;
            return null;
        }

        private static string JoinValues(object[] values)
        {
            if (values == null)
                return string.Empty;
            StringBuilder text = new StringBuilder();
            foreach (object value in values)
            {
                if (text.Length > 0)
                    text.Append(", ");
                text.Append(value == null ? "null" : value.ToString());
            }
            return text.ToString();
        }

        /// <summary>The debug and console logs, made once from the .config switches.</summary>
        private static IEventLogger[] ConfiguredLoggers
        {
            get
            {
                lock (loggersLock)
                {
                    if (configuredLoggers == null)
                        configuredLoggers = new IEventLogger[] { new DebugLog(), new ConsoleLog() };
                    return configuredLoggers;
                }
            }
        }

        private static void Write(string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments)
        {
            string context = Context;
            try
            {
                StandardLoggingDaemonProxy proxy = StandardLoggingDaemonProxy.GetInstance(true);
                if (proxy == null)
                    AlternateLog(level + ":" + category, new StandardLogEntry(0, level, category, title, description, errorNumber, exception, attachments, context).GetLineSummary());
                else
                    proxy.AddEvent(level, category, title, description, errorNumber, exception, attachments, context);
            }
            catch (Exception ex)
            {
                AlternateLog("EventLog", "Couldn't write log entry for:" + Environment.NewLine + StandardLogEntry.StartString + Environment.NewLine
                    + new StandardLogEntry(0, level, category, title, description, errorNumber, exception, attachments, context).GetLineSummary()
                    + Environment.NewLine + "*********Reason:**********" + Environment.NewLine + ex);
            }

            foreach (IEventLogger logger in ConfiguredLoggers)
            {
                try
                {
                    logger.AddEvent(level, category, title, description, errorNumber, exception, attachments, context);
                }
                catch (Exception ex)
                {
                    UnsavedLog(ex.ToString());
                }
            }
        }

        #endregion
    }
}
