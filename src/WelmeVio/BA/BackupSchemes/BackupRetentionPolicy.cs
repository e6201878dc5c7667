/*
 * A basic retention policy holds a kind, PolicyBackups or PolicyDays, along with both a
 * backup-count limit and a day limit. The defaults class gives 30 backups and 90 days.
 */
namespace WelmeVio.BA.BackupSchemes
{
    public enum BackupRetentionPolicyKind
    {
        PolicyBackups,
        PolicyDays
    }

    public static class BasicBackupRetentionPolicyDefaults
    {
        public const uint MaximumNumberOfBackupsToKeep = 30u;
        public const uint MaximumNumberOfDaysToKeepBackup = 90u;
    }

    public interface IBasicBackupRetentionPolicy
    {
        BackupRetentionPolicyKind RetentionPolicyKind { get; set; }

        uint MaximumNumberOfBackupsToKeep { get; set; }

        uint MaximumNumberOfDaysToKeep { get; set; }
    }
}
