using WelmeVio.Globalization;

namespace WelmeVio.BA.Restore
{
    /// <summary>
    /// Backup verification statuses
    /// </summary>
    [LocalizedSetting]
    public enum BackupVerificationStatus
    {
        /// <summary>
        /// This verification is not available (e.g. for Cortex Image within online backup)
        /// </summary>
        [Description ("Not applicable")]
        Unavailable = 0,
        /// <summary>
        /// Backup verification disabled
        /// </summary>
        [Description ("Disabled")]
        Inactive = 1,
        /// <summary>
        /// Backup verification is in the queue to be performed
        /// </summary>
        [Description ("Pending")]
        Pending = 2,
        /// <summary>
        /// Verification process is extracting files from the backup
        /// </summary>
        [Description ("Extracting files from backup")]
        Extracting = 3,
        /// <summary>
        /// Backup verification is running
        /// </summary>
        [Description ("Running")]
        Running = 4,
        /// <summary>
        /// Backup verification has been cancelled due to timeout
        /// </summary>
        [Description ("Cancelled")]
        Cancelled = 5,
        /// <summary>
        /// Backup verification has been skipped due to lack of files to verify
        /// </summary>
        [Description ("Skipped")]
        Skipped = 6,
        /// <summary>
        /// Backup verification has been completed but some files are corrupted
        /// </summary>
        [Description ("Completed with error")]
        CompletedUnsuccessfully = 7,
        /// <summary>
        /// Backup verification has been completed successfully
        /// </summary>
        [Description ("Completed successfully")]
        CompletedSuccessfully = 8,
        /// <summary>
        /// The status for verification process is not known
        /// </summary>
        [Description ("Unknown")]
        Unknown = 9,
    }
}
