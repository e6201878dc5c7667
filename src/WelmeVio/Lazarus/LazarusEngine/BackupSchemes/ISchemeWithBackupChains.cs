/*
 * Settable limits on the number of backup chains and each chain's length, exposed to the cache as
 * BackupScheme.
 */
namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    public interface ISchemeWithBackupChains
    {
        int MaxNumberOfChains { get; set; }
        int MaxChainLength { get; set; }
    }
}
