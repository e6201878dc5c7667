/*
 * Defines three backup phases with explicit integer values 0, 1 and 2.
 */
namespace WelmeVio.CloudDirectories
{
    internal enum BackupPhase : int
    {
        RetrySkippedFilesInBatch = 0,
        ReportSkippedFiles = 1,
        BackupProtectedRootFoldersContents = 2
    }
}
