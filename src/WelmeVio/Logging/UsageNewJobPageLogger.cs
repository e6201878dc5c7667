/*
 * Tracks one page of the new job wizard with its step number, keeping its own title, enabled flag,
 * visit count and stopwatch. Each event also carries the wizard singleton's visit count, tying the
 * page event to the current wizard run; touching that singleton creates it if needed.
 */
using System;
using System.Diagnostics;

namespace WelmeVio.Logging
{
    public class UsageNewJobPageLogger : ILogUsageProgressiveVisits
    {
        private bool loggingEnabled;
        protected Stopwatch stopwatch = new Stopwatch();
        private string title = "";
        protected int visits = 0;
        private int step;

        /// <summary>
        /// Until this runs, logging is off and every Log method does nothing.
        /// </summary>
        public void Init(string thisPage, int stepNo)
        {
            this.title = thisPage;
            this.step = stepNo;
            this.loggingEnabled = true;
        }

        public bool IsLoggingEnabled
        {
            get { return this.loggingEnabled; ; }
        }

        public string UsageTitle
        {
            get { return this.title; ; }
        }

        public TimeSpan UsageTimeElapsed
        {
            get { return this.stopwatch.Elapsed; ; }
        }

        public int Visits
        {
            get { return this.visits; }
        }

        public int Step
        {
            get { return this.step; }
        }

        public void LogPageVisit()
        {
            if (this.IsLoggingEnabled)
            {
                // The count rises before the event is built, so the first visit carries 1; the
                // stopwatch restarts after logging, so later events measure from this visit.
                this.visits++;
                UsageLog.LogEvent(new UsageEvent_NewJobPageVisit(this, UsageNewJobWizardLogger.Instance.Visits));
                this.stopwatch.Restart();
            }
        }

        public void LogPageEvent(string eventName)
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_NewJobPageEvent(this, UsageNewJobWizardLogger.Instance.Visits, eventName));
            }
        }

        public void LogPageLeave()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_NewJobPageLeave(this, UsageNewJobWizardLogger.Instance.Visits));
            }
        }
    }
}
