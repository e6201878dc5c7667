/*
 * Settable reverse-incremental flag, exposed to the cache as BackupSchemeWithReverseIncremental.
 */
namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    public interface ISchemeWithReverseIncremental
    {
        bool ReverseIncremental { get; set; }
    }
}
