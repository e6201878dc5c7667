using System;

using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Logging;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Logging for components that report backup conditions: an error can be logged by its
    /// condition, which gives the error number (the condition's code) and title (its description).
    /// </summary>
    [Serializable]
    public abstract class ConditionLoggingBase : LoggingBase
    {
        protected void LogError(ErrorLevel level, BackupConditionEnum condition)
        {
            LogError(level, ((int)condition).ToString(), LocalizedEnums.ToString(condition));
        }

        protected void LogError(ErrorLevel level, BackupConditionEnum condition, Exception e)
        {
            LogError(level, ((int)condition).ToString(), LocalizedEnums.ToString(condition), e);
        }
    }
}
