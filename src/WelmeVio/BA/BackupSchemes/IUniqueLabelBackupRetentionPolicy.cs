/*
 * A retention policy that sets how many years of backups to keep.
 */
namespace WelmeVio.BA.BackupSchemes
{
    public interface IUniqueLabelBackupRetentionPolicy
    {
        uint YearsOfBackupsToKeep { get; set; }
    }
}
