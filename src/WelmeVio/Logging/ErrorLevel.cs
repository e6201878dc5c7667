using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// Severity of a logged error, most severe first. Flags, so an <see cref="ErrorLevelView"/>
    /// can select several levels.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ErrorLevel
    {
        Critical = 1,
        High = 2,
        Major = 4,
        Error = 8,
        Medium = 16,
        Warning = 32,
        Minor = 64,
        Low = 128,
        NonCritical = 256,
        TransientError = 512,
        DebugVerbose = 1024,
        Severe = 2048
    }

    /// <summary>
    /// Which error levels a logger shows.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ErrorLevelView
    {
        None = 0,
        Critical = ErrorLevel.Critical,
        High = ErrorLevel.High,
        Major = ErrorLevel.Major,
        Error = ErrorLevel.Error,
        Medium = ErrorLevel.Medium,
        Warning = ErrorLevel.Warning,
        Minor = ErrorLevel.Minor,
        Low = ErrorLevel.Low,
        NonCritical = ErrorLevel.NonCritical,
        TransientError = ErrorLevel.TransientError,
        DebugVerbose = ErrorLevel.DebugVerbose,
        All = Critical | High | Major | Error | Medium | Warning | Minor | Low | NonCritical | TransientError | DebugVerbose
    }
}
