/*
 * Writes messages to the product's event log under a fixed CryptoSafeGuard category. Plain
 * messages go at info level, and errors can carry an optional exception.
 */
namespace WelmeVio.Ransomware.Facades.Logging
{
    using System;
    using WelmeVio.Logging;

    public class LoggingFacade : ILoggingFacade
    {
        private const string Category = "CryptoSafeGuard";

        public void Log(string message)
        {
            EventLog.LogEvent(EventLevel.Info, Category, message);
        }

        public void LogError(string message, Exception exception = null)
        {
            // Errors are written at critical level with an empty third argument.
            EventLog.LogError(ErrorLevel.Critical, Category, string.Empty, message, exception);
        }
    }
}
