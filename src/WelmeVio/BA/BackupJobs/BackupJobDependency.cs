/*
 * Abstract base for backup-job dependencies: a persisted DependencyMet flag plus four abstract
 * hooks that subclasses implement around an execution's life (check, launch, end, cleanup). It
 * also provides a status logger that drops repeated identical lines per execution key, and exposes
 * a jobs log category for ILoggable.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Settings;
using WelmeVio.Logging;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupJobs
{
    [Serializable]
    [ClassSetting(ClassSectionType.WebControlSection)]
    public abstract class BackupJobDependency : SettingsBase, ILoggable
    {
        [Setting]
        public bool DependencyMet;

        public abstract bool RefreshDependency(BackupJobRuntimeState runtimeState);
        public abstract void SetDependency(BackupJobExecution execution);
        public abstract void ResetDependency(BackupJobExecution execution, bool executionDied);
        public abstract void CleanupDependency(BackupJobExecution execution);

        /// <summary>
        /// Keyed by execution key, holding the last status line logged for that execution;
        /// subclasses must remove entries themselves or they stay for the object's lifetime.
        /// </summary>
        [NonSetting]
        protected Dictionary<string, string> lastLogLine = new Dictionary<string, string>();

        public BackupJobDependency() : base()
        {
            DependencyMet = false;
        }

        /// <summary>
        /// Prefixes "Met" or "Not Met" and logs only when the text differs from the last line for
        /// this key, so repeated polling logs "Not Met - Execution k - x" once until the message or
        /// state changes.
        /// </summary>
        protected virtual void LogStatus(string executionKey, bool dependencyMet, string message)
        {
            var logString = $"{(dependencyMet ? "" : "Not ")}Met - Execution {executionKey} - {message}";
            if (lastLogLine.ContainsKey(executionKey) && logString == lastLogLine[executionKey])
                return;
            lastLogLine[executionKey] = logString;
            EventLog.LogEvent(EventLevel.Info, this.GetType().Name, logString);
        }

        public BackupJobDependency(SerializationInfo info, StreamingContext context) : base(info, context) { }

        ILogCategory ILoggable.LogCategory => LogCategory;
        public JobsLC LogCategory => thisLogCategory;
        /// <summary>
        /// Builds a new JobsLC on every read rather than caching one.
        /// </summary>
        private static JobsLC thisLogCategory => new JobsLC();
    }
}
