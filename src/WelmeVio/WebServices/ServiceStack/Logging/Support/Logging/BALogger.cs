/*
 * Adapts ServiceStack's ILog to the program's EventLog. Debug and info messages go to LogEvent
 * with an EventLevel, while warnings, errors and fatal messages go to LogError with an ErrorLevel.
 * Every entry uses the logger's type name as its category and BALOGGER as its source tag. Fatal
 * has no level of its own and is logged as Error with a FATAL: prefix.
 */
using System;
using WelmeVio.Logging;

namespace ServiceStack.Logging.Support.Logging
{
	public class BALogger : ILog
	{
		/// <summary>
		/// Holds the full type name when built from a Type, for example System.String, or the name
		/// exactly as given.
		/// </summary>
		protected string Type { get; set; }

		public BALogger(string type)
		{
			Type = type;
		}

		public BALogger(Type type)
		{
			Type = type.ToString();
		}

		/// <summary>
		/// Only the exception's Message is appended, without stack trace or inner exceptions;
		/// message Save failed with exception Timeout gives Save failed, Exception: Timeout.
		/// </summary>
		protected static string FormatMessageWithException = @"{0}, Exception: {1}";
		static void Log(EventLevel level, string category, object message, Exception exception)
		{
			// A null message becomes an empty string rather than throwing.
			var messageString = message == null ? string.Empty : message.ToString();
			if (exception != null)
				messageString = string.Format(FormatMessageWithException, messageString, exception.Message);

			EventLog.LogEvent(level, category, "BALOGGER", messageString);
		}

		/// <summary>
		/// The message is used as a composite format string, so braces that do not match args make
		/// string.Format throw FormatException.
		/// </summary>
		static void LogFormat(EventLevel level, string category, object message, params object[] args)
		{
			var messageString = message == null ? string.Empty : message.ToString();
			EventLog.LogEvent(level, category, "BALOGGER", string.Format(messageString, args));
		}

        static void Log(EventLevel level, string category, object message)
		{
			var messageString = message == null ? string.Empty : message.ToString();
			EventLog.LogEvent(level, category, "BALOGGER", messageString);
		}

        /// <summary>
        /// The ErrorLevel overloads mirror the EventLevel ones but write through EventLog.LogError.
        /// </summary>
        static void Log(ErrorLevel level, string category, object message, Exception exception)
		{
			var messageString = message == null ? string.Empty : message.ToString();
			if (exception != null)
				messageString = string.Format(FormatMessageWithException, messageString, exception.Message);

			EventLog.LogError(level, category, "BALOGGER", messageString);
		}

		static void LogFormat(ErrorLevel level, string category, object message, params object[] args)
		{
			var messageString = message == null ? string.Empty : message.ToString();
			EventLog.LogError(level, category, "BALOGGER", string.Format(messageString, args));
		}

        static void Log(ErrorLevel level, string category, object message)
		{
			var messageString = message == null ? string.Empty : message.ToString();
			EventLog.LogError(level, category, "BALOGGER", messageString);
		}

        public void Debug(object message, Exception exception)
        {
            Log(EventLevel.Debug, Type, message, exception);
        }

        public bool IsDebugEnabled
        {
            // Always reports false, though Debug calls are still forwarded to EventLog.
            get { return false; }
        }

        public void Debug(object message)
        {
            Log(EventLevel.Debug, Type, message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            LogFormat(EventLevel.Debug, Type, format, args);
        }

        public void Error(object message, Exception exception)
        {
            Log(ErrorLevel.Error, Type, message, exception);
        }

        public void Error(object message)
        {
            Log(ErrorLevel.Error, Type, message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            LogFormat(ErrorLevel.Error, Type, format, args);
        }

        private const string FATAL = "FATAL: ";

        public void Fatal(object message, Exception exception)
        {
            // Concatenation turns a null message into just the prefix.
            Log(ErrorLevel.Error, Type, FATAL + message, exception);
        }

        public void Fatal(object message)
        {
            Log(ErrorLevel.Error, Type, FATAL + message);
        }

        public void FatalFormat(string format, params object[] args)
        {
            LogFormat(ErrorLevel.Error, Type, FATAL + format, args);
        }

        public void Info(object message, Exception exception)
        {
            Log(EventLevel.Info, Type, message, exception);
        }

        public void Info(object message)
        {
            Log(EventLevel.Info, Type, message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            LogFormat(EventLevel.Info, Type, format, args);
        }

        public void Warn(object message, Exception exception)
        {
            Log(ErrorLevel.Warning, Type, message, exception);
        }

        public void Warn(object message)
        {
            Log(ErrorLevel.Warning, Type, message);
        }

        public void WarnFormat(string format, params object[] args)
        {
            LogFormat(ErrorLevel.Warning, Type, format, args);
        }
    }
}
