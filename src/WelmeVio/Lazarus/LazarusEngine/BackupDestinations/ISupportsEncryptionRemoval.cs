namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
    /// <summary>
    /// A destination whose encryption settings an upgrade of its stored settings removes; tells
    /// whether that happened.
    /// </summary>
    public interface ISupportsEncryptionRemoval
    {
        bool EncryptionSettingsRemoved { get; }
    }
}
