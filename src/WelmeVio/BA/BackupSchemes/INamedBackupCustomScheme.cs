namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// An interface used to read and edit named backups.
    /// </summary>
    public interface INamedBackupCustomScheme
    {
        /// <summary>
        /// One name for each backup period: weekly, monthly, quarterly and yearly.
        /// </summary>
        string WeeklyBackupName { get; set; }

        string MonthlyBackupName { get; set; }

        string QuarterlyBackupName { get; set; }

        string YearlyBackupName { get; set; }
    }
}
