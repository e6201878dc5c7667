namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    /// <summary>
    /// The Lazarus settings of a scheme: its backup chains, reverse incrementals and the backups
    /// kept at least.
    /// </summary>
    public interface ILazarusSchemeSettings : ISchemeWithBackupChains, ISchemeWithReverseIncremental, ISchemeWithBackupChainsOfAdjustableHistory
    {
    }
}
