/*
 * Contract for turning a backup file specification into the file name to use.
 */
namespace WelmeVio.DB
{
    public interface IBackupFilenameRemapper
    {
        string RemapBackupFilename(BackupFileSpecification spec);
    }
}
