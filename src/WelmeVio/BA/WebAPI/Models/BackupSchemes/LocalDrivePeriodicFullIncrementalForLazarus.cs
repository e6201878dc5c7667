/*
 * Extends the fixed basic scheme with limits on chain count and chain length, a
 * reverse-incremental switch and a minimum number of backups to keep.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
public class LocalDrivePeriodicFullIncrementalForLazarus : FixedBasic
{
    public int MaxNumberOfChains { get; set; }
    public int MaxChainLength { get; set; }
    public bool ReverseIncremental { get; set; }
    public int BackupsToKeepAtLeast { get; set; }
}
}
