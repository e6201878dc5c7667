/*
 * Keeps one eagerly created session logger, enabled from construction, that records session begin
 * and end events.
 */
using WelmeVio.Statistics;

namespace WelmeVio.Logging
{
    public class UsageSessionLogger : UsageLoggerBase
    {
        private bool isSessionEnded;
        static UsageSessionLogger instance = new UsageSessionLogger();
        protected UsageSessionLogger() : base()
        {
            this.Init("");
        }
        public static UsageSessionLogger Instance
        {
            get { return instance; }
        }

        public void LogSessionBegin(SessionLaunchMethod launchMethod)
        {
            if (this.IsLoggingEnabled)
            {
                UsageLog.LogEvent(new UsageEvent_SessionBegin(launchMethod));
            }
        }

        public void LogSessionEnd(SessionEnded endType)
        {
            // The end event is logged at most once for the singleton; later calls, whatever their
            // end type, are ignored. Begin has no such guard.
            if (this.IsLoggingEnabled && !this.isSessionEnded)
            {
                UsageLog.LogEvent(new UsageEvent_SessionEnd(endType));
                this.isSessionEnded = true;
            }
        }
    }
}
