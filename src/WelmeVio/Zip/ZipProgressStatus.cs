/*
 * Progress states, each with a display description: not running, running, cancelled, failed or
 * completed.
 */
using WelmeVio.Globalization;

namespace WelmeVio.Zip
{
    [LocalizedSetting]
    public enum ZipProgressStatus
    {
        [Description("Not running")]
        notStarted = 0,
        [Description("Running")]
        running = 1,
        [Description("Cancelled")]
        cancelled = 2,
        [Description("Failed")]
        failed = 3,
        [Description("Completed")]
        completed = 4
    }

}
