using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// One entry of a log.
    /// </summary>
    public interface ILogEntry
    {
        int ID { get; }
        DateTime DateTime { get; }
        string Level { get; }
        string GetLineSummary();
    }
}
