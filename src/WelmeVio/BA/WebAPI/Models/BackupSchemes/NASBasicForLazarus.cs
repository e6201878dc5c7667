namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
// NAS basic with support for Lazarus; e.g. incremental etc.
public class NASBasicForLazarus : FixedBasic
{
    /// <summary>
    /// Chain retention settings, used on top of the basic daily scheme.
    /// </summary>
    public int MaxNumberOfChains { get; set; }
    public int MaxChainLength { get; set; }
    public bool ReverseIncremental { get; set; }
    public int BackupsToKeepAtLeast { get; set; }
}
}
