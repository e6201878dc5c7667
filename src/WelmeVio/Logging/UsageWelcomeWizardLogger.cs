/*
 * Provides one lazily created logger for the welcome wizard, enabled from construction with an
 * empty title; its shown, creating, cancel and save events go to UsageLog.LogEvent, which drops
 * them when no usage log instance exists.
 */
using System;

namespace WelmeVio.Logging
{
    public class UsageWelcomeWizardLogger : UsageLoggerBase
    {
        protected UsageWelcomeWizardLogger() : base()
        {
            this.Init("");
        }
        /// <summary>
        /// Created on first use of Instance; the protected constructor keeps other code from
        /// building extra copies, apart from subclasses.
        /// </summary>
        private static Lazy<UsageWelcomeWizardLogger> instance = new Lazy<UsageWelcomeWizardLogger>(() => new UsageWelcomeWizardLogger());
        public static UsageWelcomeWizardLogger Instance
        {
            get { return instance.Value; }
        }
        
        public void LogWizardShown()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_WelcomeWizardShown(this));
            }
        }

        public void LogNewJobCreating(int jobsExisting)
        {
            if (this.IsLoggingEnabled)
            {
                // Each creation attempt counts as a visit and restarts the timer for the events
                // that follow.
                this.visits++;
                UsageLog.LogEvent(new UsageEvent_WelcomeWizardCreating(this, jobsExisting));
                this.stopwatch.Restart();
            }
        }

        public void LogNewJobCancel()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_WelcomeWizardCancel(this));
            }
        }

        public void LogNewJobSave(string jobKey, string engine, string selections, string destination, string scheme, bool runNow)
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_WelcomeWizardSave(this, jobKey, engine, selections, destination, scheme, runNow));
            }
        }
    }
}
