/*
 * Creates a separate log4net repository for audit logging, once, from the static constructor, and
 * hands out ordinary loggers from the default repository. The audit repository gets a single
 * size-based rolling file appender that writes to a file in an AuditLog folder under the data
 * path. If that folder cannot be created, it falls back to the logs path. RollingFileAppenderEx
 * adds RollNow to force a roll on demand.
 */
using WelmeVio.Preferences;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WelmeVio.Logging.log4net
{
    public static class Log4NetHelper
    {
        private const string _auditLogRepositoryName = "AuditLog";        // The repository is a full isolation for configuration, so here we separate our audit log configuration from others
        private const string _auditLoggerName = "AuditLogger";
        private const string _auditLogFileAppenderName = "AuditLogFileAppender";

        private static ILog _auditLogger;

        /// <summary>
        /// Returns the repository name, so the audit folder and the audit repository share the same
        /// name.
        /// </summary>
        public static string AuditLogFolder => _auditLogRepositoryName;

        static Log4NetHelper()
        {
            SetupAuditLog();
        }

        public static ILog AuditLogger => _auditLogger;

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        public static ILog GetLogger(object obj)
        {
            // A null object falls back to the logger for typeof(object).
            return GetLogger(obj?.GetType() ?? typeof(object));
        }

        public static ILog GetLogger<T>(this T obj)
        {
            return GetLogger(typeof(T));
        }

        private static void SetupAuditLog()
        {
            // Avoid resetting configurations, especially the audit setup
            if (LogManager.GetAllRepositories().Any(repository => _auditLogRepositoryName.Equals(repository.Name, StringComparison.InvariantCultureIgnoreCase)))
                return;

            Hierarchy hierarchy = null;
            var auditRepository = LogManager.CreateRepository(_auditLogRepositoryName);
            hierarchy = (Hierarchy) auditRepository;
            hierarchy.Root.Additivity = false;
            var appender = NewRollingAuditLogFileAppenderEx(_auditLoggerName);
            BasicConfigurator.Configure(auditRepository, appender);
            // The logger is looked up in the audit repository, so its output goes only to the
            // appender configured above.
            _auditLogger = LogManager.GetLogger(_auditLogRepositoryName, _auditLoggerName);
        }

        private static IAppender NewRollingAuditLogFileAppenderEx(string name)
        {
            var appender = new RollingFileAppenderEx() {Name = name};

            var currentProcess = Process.GetCurrentProcess();
            // The service writes Audit.log, while other processes add their process name so that
            // each process writes its own file.
            var logFileName = ExceptionCatchingProgram.IsBAService ? "Audit.log" : $"Audit_{currentProcess.ProcessName}.Log";

            var auditLogFolder = Path.Combine(BasicPreferences.GetInstance().DataPath, AuditLogFolder);
            try
            {
                if (!Directory.Exists(auditLogFolder))
                    Directory.CreateDirectory(auditLogFolder);
            }
            catch (Exception ex)
            {
                ex.LogError($"Failed creating '{auditLogFolder}' folder. Using '{BasicPreferences.GetInstance().LogsPath}' for Audit logs.", ErrorLevel.Warning);
                auditLogFolder = BasicPreferences.GetInstance().LogsPath;
            }
            appender.File = Path.Combine(auditLogFolder, logFileName);
            appender.AppendToFile = true;
            appender.RollingStyle = RollingFileAppender.RollingMode.Size;
            // Rolls at 10 MB and keeps unlimited backups (-1). A positive CountDirection gives
            // newer backups higher numbers, and the number is placed before the extension.
            appender.MaxFileSize = 10 * 1024 * 1024;
            appender.MaxSizeRollBackups = -1;
            appender.CountDirection = 1;
            appender.PreserveLogFileNameExtension = true;
            appender.LockingModel = new FileAppender.ExclusiveLock();
            appender.Layout = new PatternLayout("%date\t%message%newline");
            // The settings above take effect only after ActivateOptions, which also opens the
            // file.
            appender.ActivateOptions();

            return appender;
        }
    }

    public class RollingFileAppenderEx : RollingFileAppender
    {
        public RollingFileAppenderEx()
            : base()
        {
        }

        /// <summary>
        /// Forces a roll by setting MaxFileSize to zero for one AdjustFileBeforeAppend call, so the
        /// current file counts as over the limit.
        /// </summary>
        public void RollNow()
        {
            long maxSize = 0;
            try
            {
                if (RollingStyle == RollingMode.Size || RollingStyle == RollingMode.Composite)
                {
                    maxSize = MaxFileSize;
                    MaxFileSize = 0;
                }
                else
                    throw new InvalidOperationException(string.Format("Manual log file rolling by {0} is only supported when the appender's RollingStyle is Size or Composite.", nameof(RollingFileAppenderEx)));

                AdjustFileBeforeAppend();
            }
            finally
            {
                // Restored in finally so an exception thrown while rolling does not leave the zero
                // limit in place.
                MaxFileSize = maxSize;
            }
        }
    }
}
