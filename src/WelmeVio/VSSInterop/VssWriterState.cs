/*
 * Writer states numbered from zero in declaration order, each carrying an English description
 * string. WAITING_FOR values name the step a writer is waiting on, and FAILED_AT values the step
 * where it failed, from identify through backup shutdown.
 */
using WelmeVio.Globalization;

namespace WelmeVio.VSSInterop
{
    [LocalizedSetting]
    public enum VssWriterState
    {
        /// <summary>
        /// UNKNOWN is zero, so an unset state carries this description.
        /// </summary>
        [DescriptionAttribute("Unknown")]
        UNKNOWN,

        [DescriptionAttribute("Stable")]
        STABLE,

        [DescriptionAttribute("Waiting for freeze")]
        WAITING_FOR_FREEZE,

        [DescriptionAttribute("Waiting for thaw")]
        WAITING_FOR_THAW,

        [DescriptionAttribute("Waiting for post snapshot")]
        WAITING_FOR_POST_SNAPSHOT,

        [DescriptionAttribute("Wating for backup complete")]
        WAITING_FOR_BACKUP_COMPLETE,

        [DescriptionAttribute("Failed at identify")]
        FAILED_AT_IDENTIFY,

        [DescriptionAttribute("Failed at prepare backup")]
        FAILED_AT_PREPARE_BACKUP,

        [DescriptionAttribute("Failed at prepare snapshot")]
        FAILED_AT_PREPARE_SNAPSHOT,

        [DescriptionAttribute("Failed at freeze")]
        FAILED_AT_FREEZE,

        [DescriptionAttribute("Failed at thaw")]
        FAILED_AT_THAW,

        [DescriptionAttribute("Failed at post snapshot")]
        FAILED_AT_POST_SNAPSHOT,

        [DescriptionAttribute("Failed at backup complete")]
        FAILED_AT_BACKUP_COMPLETE,

        [DescriptionAttribute("Failed at pre restore")]
        FAILED_AT_PRE_RESTORE,

        [DescriptionAttribute("Failed at post restore")]
        FAILED_AT_POST_RESTORE,

        [DescriptionAttribute("Failed at backup shutdown")]
        FAILED_AT_BACKUPSHUTDOWN,

        /// <summary>
        /// COUNT, at 16, is one past the last state, FAILED_AT_BACKUPSHUTDOWN at 15, and it carries
        /// the same description as UNKNOWN.
        /// </summary>
        [DescriptionAttribute("Unknown")]
        COUNT
    }
}
