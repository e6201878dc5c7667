/*
 * Carries a flag and a time offset as event data; the constructor sets both, and the public
 * setters let any handler change them after the event is raised.
 */
namespace WelmeVio.BA.BackupSchemes.Controls
{
    using System;

    public class LogicalDayStartChangedEventArgs : EventArgs
    {
        private bool logicalDayApplied;
        private TimeSpan logicalDayStart;

        public LogicalDayStartChangedEventArgs(bool logicalDayApplied, TimeSpan logicalDayStart)
        {
            this.logicalDayApplied = logicalDayApplied;
            this.logicalDayStart = logicalDayStart;
        }

        public bool LogicalDayApplied
        {
            get { return logicalDayApplied; }
            set { logicalDayApplied = value; }
        }

        /// <summary>
        /// The value is stored as given with no range check, so negative spans or spans of a day or
        /// more pass through unchanged.
        /// </summary>
        public TimeSpan LogicalDayStart
        {
            get { return logicalDayStart; }
            set { logicalDayStart = value; }
        }
    }
}
