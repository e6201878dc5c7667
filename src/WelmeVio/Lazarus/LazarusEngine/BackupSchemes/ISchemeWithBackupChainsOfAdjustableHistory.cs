/*
 * Settable minimum number of backups to keep, exposed to the cache as
 * BackupSchemeOfAdjustableHistory.
 */
namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    public interface ISchemeWithBackupChainsOfAdjustableHistory
    {
        int BackupsToKeepAtLeast { get; set; }
    }
}
