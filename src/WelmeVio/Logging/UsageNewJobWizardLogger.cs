/*
 * Provides one lazily created logger for the new job wizard, enabled from construction with an
 * empty title. Each creation attempt counts as a visit and restarts the stopwatch, and the
 * per-page logger reads that visit count to tag its events.
 */
using System;

namespace WelmeVio.Logging
{
    public class UsageNewJobWizardLogger : UsageLoggerBase
    {
        protected UsageNewJobWizardLogger() : base()
        {
            this.Init("");
        }
        /// <summary>
        /// Lazy creates the instance on first access to Instance, and by default does so once even
        /// with concurrent callers.
        /// </summary>
        private static Lazy<UsageNewJobWizardLogger> instance = new Lazy<UsageNewJobWizardLogger>(() => new UsageNewJobWizardLogger());
        public static UsageNewJobWizardLogger Instance
        {
            get { return instance.Value; }
        }
        
        public void LogWizardShown()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_NewJobWizardShown(this));
            }
        }

        public void LogNewJobCreating(int jobsExisting)
        {
            if (this.IsLoggingEnabled)
            {
                // Counted before logging, so the first creation event carries visit 1.
                this.visits++;
                UsageLog.LogEvent(new UsageEvent_NewJobWizardCreating(this, jobsExisting));
                this.stopwatch.Restart();
            }
        }

        public void LogNewJobCancel()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_NewJobWizardCancel(this));
            }
        }

        public void LogNewJobSave(string jobKey, string engine, string selections, string destination, string scheme)
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_NewJobWizardSave(this, jobKey, engine, selections, destination, scheme));
            }
        }        
    }
}
