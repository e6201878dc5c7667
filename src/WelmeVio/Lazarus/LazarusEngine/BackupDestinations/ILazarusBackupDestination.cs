using WelmeVio.BackupEncryption.Destination;

namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
    /// <summary>
    /// A destination the Lazarus engine images to: it has a path and opens its encrypted backup
    /// folder while mounted.
    /// </summary>
    public interface ILazarusBackupDestination : ICanAccessBackupEncryptionWithPath
    {
    }
}
