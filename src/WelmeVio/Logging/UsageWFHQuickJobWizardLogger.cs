/*
 * Provides one lazily created logger for the quick job wizard, enabled from construction,
 * recording shown, creating, cancel and save events.
 */
using System;

namespace WelmeVio.Logging
{
    public class UsageWFHQuickJobWizardLogger : UsageLoggerBase
    {
        protected UsageWFHQuickJobWizardLogger() : base()
        {
            this.Init("");
        }
        private static Lazy<UsageWFHQuickJobWizardLogger> instance = new Lazy<UsageWFHQuickJobWizardLogger>(() => new UsageWFHQuickJobWizardLogger());
        public static UsageWFHQuickJobWizardLogger Instance
        {
            get { return instance.Value; }
        }

        public void LogWizardShown()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_WFHQuickJobWizardShown(this));
            }
        }

        public void LogNewJobCreating(int jobsExisting)
        {
            if (this.IsLoggingEnabled)
            {
                // Increments the visit count before logging and restarts the stopwatch after, so
                // the save event's Elapsed measures from the last creation start.
                this.visits++;
                UsageLog.LogEvent(new UsageEvent_WFHQuickJobWizardCreating(this, jobsExisting));
                this.stopwatch.Restart();
            }
        }

        public void LogNewJobCancel()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_WFHQuickJobWizardCancel(this));
            }
        }

        public void LogNewJobSave(string jobKey, string engine, string selections, string destination, string scheme, bool runNow)
        {
            if (this.IsLoggingEnabled)
            {
                // The job details pass through unchanged; if no creation was logged first, the
                // stopwatch has never run and Elapsed in the save event is zero.
                UsageLog.LogEvent(new UsageEvent_WFHQuickJobWizardSave(this, jobKey, engine, selections, destination, scheme, runNow));
            }
        }
    }
}
