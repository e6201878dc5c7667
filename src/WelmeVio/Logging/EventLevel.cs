using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// Kind of a logged event that is not an error. Flags, so an <see cref="EventLevelView"/> can
    /// select several kinds.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EventLevel
    {
        Info = 1,
        Infrastructure = 2,
        Debug = 4,
        DebugVerbose = 8,
        Warning = 16
    }

    /// <summary>
    /// Which event levels a logger shows.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EventLevelView
    {
        None = 0,
        Info = EventLevel.Info,
        Infrastructure = EventLevel.Infrastructure,
        Debug = EventLevel.Debug,
        DebugVerbose = EventLevel.DebugVerbose,
        Warning = EventLevel.Warning,
        All = Info | Infrastructure | Debug | DebugVerbose | Warning
    }
}
