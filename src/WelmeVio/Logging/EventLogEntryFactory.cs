/*
 * Builds StandardLogEntry objects and shortens stack traces that repeat. Each of the three shared
 * factories keeps its own cache, which maps a stack-trace hash to a token such as {ST#1}, and a
 * counter that numbers new tokens. The first time a trace is seen, the description keeps the full
 * trace and has the token appended. Later exceptions with the same trace have that trace text
 * swapped for the token. Reset clears one factory's cache and counter, so its numbering starts
 * again.
 */
using System;
using System.Collections.Concurrent;
using WelmeVio.Diagnostics;

namespace WelmeVio.Logging
{
    /// <summary>
    /// EventLogEntryFactory
    /// </summary>
    public class EventLogEntryFactory
    {

        #region Constructor and Initialization

        /// <summary>
        /// Each factory gets its own empty cache here, so tokens are numbered per factory: the
        /// standard and the verbose factory can both issue {ST#1}.
        /// </summary>
        static EventLogEntryFactory()
        {
            _standardLogEntryFactory = new EventLogEntryFactory();
            _alternateLogEntryFactory = new EventLogEntryFactory();
            _verboseLogEntryFactory = new EventLogEntryFactory();
        }

        private EventLogEntryFactory()
        {
            _stackTraceCache = new ConcurrentDictionary<int, string>();
            _stackTraceCacheCount = 0;
        }

        #endregion

        #region Public Factory and Factory Objects

        public static EventLogEntryFactory StandardLogEntryFactory	{ get { return _standardLogEntryFactory; } }
        public static EventLogEntryFactory AlternateLogEntryFactory	{ get { return _alternateLogEntryFactory; } }
        public static EventLogEntryFactory VerboseLogEntryFactory	{ get { return _verboseLogEntryFactory; } }

        public StandardLogEntry NewLogEntry(int id, string level, string category, string title, string description, string errorNumber, 
			Exception exception, string[] attachments, string context)
        {
            string exceptionDescription = GetExceptionDescription(exception);

            return new StandardLogEntry(id, level, category, title, description, errorNumber, exception, attachments, context, exceptionDescription);
        }

        public StandardLogEntry NewLogEntry(string level, string category, string title, string description, string errorNumber, 
			Exception exception, string[] attachments, string context)
        {
            // Entries made without an explicit id get id 1.
            return NewLogEntry(1, level, category, title, description, errorNumber, exception, attachments, context);
        }

        /// <summary>
        /// After Reset, a trace seen before is written out in full again and gets a new token,
        /// starting again at {ST#1}.
        /// </summary>
        public void Reset()
        {
            _stackTraceCache.Clear();
            _stackTraceCacheCount = 0;
        }

        #endregion

        #region Private Methods

        private string GetExceptionDescription(Exception exception)
        {
            // No exception means the entry carries no exception description at all.
            if (exception == null) return null;

            var exceptionDescription = exception.ToStringEx();

            string fullStackTrace = exception.GetFullStackTrace();

            var key = string.IsNullOrEmpty(fullStackTrace) ? 0 : fullStackTrace.GetHashCode();
            // The flag starts true only when there is no trace, and then no cache lookup happens.
            // With no token to append, the description is returned unchanged.
            bool isNewStackTrace = string.IsNullOrEmpty(fullStackTrace);
            string exceptionRef = "";

            // If we are ignoring the stack trace don't even bother to fetch it
            if (!isNewStackTrace)
            {
                exceptionRef = _stackTraceCache.GetOrAdd(key, (hashCode) =>
                {
                    // This only runs when the hash is not cached yet. Setting the flag tells the
                    // code below that the trace is being shown in full for the first time, so its
                    // new token must be appended.
                    long id = System.Threading.Interlocked.Increment(ref _stackTraceCacheCount);
                    isNewStackTrace = true;
                    return string.Format("{{ST#{0}}}", id);
                });
            }

            if (isNewStackTrace)
            {
                if (!string.IsNullOrEmpty(exceptionRef)) // Only happens when we are short circuiting stack traces, we need to add it
                    exceptionDescription = exceptionDescription + " " + exceptionRef;
            }
            else
            {
                // The trace is already cached. For example, a second exception whose trace was
                // first tagged {ST#3} has that trace text in its description replaced by {ST#3}.
                exceptionDescription = exceptionDescription.Replace(fullStackTrace, exceptionRef);
            }

            return exceptionDescription;
        }

        #endregion

        #region Private Fields

        private static EventLogEntryFactory _standardLogEntryFactory;
        private static EventLogEntryFactory _alternateLogEntryFactory;
        private static EventLogEntryFactory _verboseLogEntryFactory;

        private ConcurrentDictionary<int, string> _stackTraceCache;
        private long _stackTraceCacheCount;

        #endregion


    }

}
