/*
 * Logs visits, events and leaves for a page, counting visits and timing from each visit; nothing
 * is logged until Init is called on the instance.
 */
namespace WelmeVio.Logging
{
    public class UsagePageLogger : UsageLoggerBase
    {
        private bool lastVisibilityValue;
        public void LogPageVisit()
        {
            if (this.IsLoggingEnabled)
            {
                this.visits++;
                UsageLog.LogEvent(new UsageEvent_PageVisit(this));
                this.stopwatch.Restart();
            }
        }

        public void LogPageEvent(string eventName)
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_PageEvent(this, eventName));
            }
        }

        public void LogPageLeave()
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_PageLeave(this));
            }
        }

        /// <summary>
        /// Logs only when visibility changes: the stored value starts false, so an initial hidden
        /// call does nothing, a first true logs a visit, and repeated true calls log nothing more.
        /// </summary>
        public void LogPageVisitOrLeave(bool pageVisibility)
        {
            if (pageVisibility != this.lastVisibilityValue)
            {
                if (pageVisibility)
                {
                    this.LogPageVisit();
                }
                else
                {
                    this.LogPageLeave();
                }
                this.lastVisibilityValue = pageVisibility;
            }
        }
    }
}
