using WelmeVio.Globalization;

namespace WelmeVio.BA.Restore.Progress
{
    /// <summary>
    /// The status for the restore progress
    /// </summary>
    [LocalizedSetting]
    public enum RestoreProgressStatus
    {
        /// <summary>
        /// The restore process has been initialised but it hasn't started to exchange data yet.
        /// </summary>
        [Description (" ")]
        Starting = 0,
        /// <summary>
        /// The restore process is running.
        /// </summary>
        [Description ("Restoring")]
        Restoring = 1,
        /// <summary>
        /// The restore process successfully finished.
        /// </summary>
        [Description ("Completed")]
        Completed = 2,
        /// <summary>
        /// The restore process failed.
        /// </summary>
        [Description ("Failed")]
        Failed = 3,
        /// <summary>
        /// The restore process has been cancelled.
        /// </summary>
        [Description ("Cancelled")]
        Cancelled = 4,
    }
}
