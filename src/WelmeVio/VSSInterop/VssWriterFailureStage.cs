/*
 * Backup stage at which a writer failed; Unknown is zero, the default when unset.
 */
namespace WelmeVio.VSSInterop
{
    public enum VssWriterFailureStage
    {
        Unknown,
        PrepareForBackup,
        DoSnapshotSet,
        BackupStarting,
        BackupComplete
    }
}
