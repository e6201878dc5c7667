using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// A log that takes entries and, where it keeps them, hands them back.
    /// </summary>
    public interface IEventLogger
    {
        bool IsEnabled { get; }

        void AddEvent(string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context);

        ILogEntry[] GetCurrentEntries(int num);
        string[] GetLogFiles();
        bool DeleteAll();
        void Rotate();
        DateTime GetLastUpdatedTime();

        /// <summary>Returns when verbose logging ends.</summary>
        DateTime EnableVerboseLogging();
        void DisableVerboseLogging();
        DateTime GetVerboseLoggingExpiry();
    }
}
