/*
 * Names the modes a backup stream can be opened in, including a dry run.
 */
namespace WelmeVio.Replicator.BackupStreams
{
    public enum BackupStreamMode
    {
        read,
        writeAndReplace,
        writeToExisting,
        writeToExistingOrCreate,
        DryRun
    }
}
