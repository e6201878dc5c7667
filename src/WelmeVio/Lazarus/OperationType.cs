/*
 * Lists the kinds of operation, with separate values for a backup or restore that has finished.
 */
namespace WelmeVio.Lazarus
{
    public enum OperationType
    {
        None = 0,
        Backup = 1,
        BackupFinished = 2,
        Restore = 3,
        RestoreFinished = 4
    }
}
