/*
 * Bit-flag status values for one job run; single states are separate bits, while Running and
 * NotRunning are masks, so a status is tested against them with a bitwise AND.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupJobs
{
    [LocalizedSetting]
    [SettingContext("Status values that a particular job run can have - not seen except in log messages")]
    public enum BackupJobRuntimeStatus
    {
        [Description("New")] New = 0,
        [Description("Queued")] Queued = (1 << 0),
        [Description("Pending")] Pending = (1 << 1),
        [Description("Started")] Started = (1 << 2),
        /// <summary>
        /// CancelRequested is bit 6 (64), which also lies inside the Running mask.
        /// </summary>
        [Description("Cancellation Requested")] [System.Obsolete] CancelRequested = (1 << 6),
        [Description("Died")] Died = (1 << 7),
        [Description("Cancelled")] Cancelled = (1 << 8),
        [Description("Completed")] Completed = (1 << 9),

        // Combinations
        [Description("Running")] Running = (Pending | Started | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6)),
        /// <summary>
        /// Died, Cancelled and Completed give 128+256+512 = 896; Running above is 2+4+8+16+32+64 =
        /// 126, so the two masks share no bits and New (0) matches neither.
        /// </summary>
        [Description("Not running")] NotRunning = (Died | Cancelled | Completed)
    }

}
