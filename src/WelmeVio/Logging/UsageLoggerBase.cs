/*
 * Holds state shared by the usage loggers: a title and enabled flag set only by Init, plus a visit
 * count and stopwatch that subclasses update. Logging is off until Init runs, and elapsed time
 * stays zero until a subclass restarts the stopwatch.
 */
using System;
using System.Diagnostics;

namespace WelmeVio.Logging
{
    public class UsageLoggerBase : ILogUsageVisits
    {
        protected Stopwatch stopwatch = new Stopwatch();
        private string title = "";
        protected int visits = 0;
        private bool loggingEnabled;

        public void Init(string thisPage)
        {
            this.title = thisPage;
            this.loggingEnabled = true;
        }

        public bool IsLoggingEnabled
        {
            get { return this.loggingEnabled; }
        }

        public string UsageTitle
        {
            get { return this.title; }
        }

        public TimeSpan UsageTimeElapsed
        {
            get { return this.stopwatch.Elapsed; }
        }

        public int Visits
        {
            get { return this.visits; }
        }
    }
}
