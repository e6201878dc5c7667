using System;

namespace WelmeVio.Threading
{
    /// <summary>
    /// A worker thread that runs the handlers posted to it one after another, away from the
    /// thread that posts them (a UI thread, for one).
    /// </summary>
    public class EventWorkerThread : BaseWorkerThread, IDisposable
    {
        public EventWorkerThread(string threadName) : base(threadName)
        {
        }

        /// <summary>
        /// Queues the handler; it runs on this thread once those queued before it have run.
        /// </summary>
        public void Post(Action handler)
        {
            Request(handler);
        }

        protected override void ProcessRequest(object request)
        {
            Action handler = request as Action;
            if (handler == null)
            {
                return;
            }
            try
            {
                handler();
            }
            catch (Exception e)
            {
                WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Minor, Name, string.Empty, "Event handler failed", e);
            }
        }

        /// <summary>
        /// Ends the thread; handlers still queued are not run.
        /// </summary>
        public void Dispose()
        {
            Kill();
        }
    }
}
