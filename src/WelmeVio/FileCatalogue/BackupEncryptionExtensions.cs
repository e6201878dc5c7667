/*
 * Lets callers ask any catalogue backup destination whether encryption is on, without knowing its
 * concrete type.
 */
namespace WelmeVio.FileCatalogue
{
    public static class BackupEncryptionExtensions
    {
        public static bool IsEncryptionEnabled(this IBackupDestinationForFileCatalogues destination)
        {
            var encryptableVolume = destination as ISupportsEncryption;
            // False whenever the destination does not implement ISupportsEncryption.
            return encryptableVolume != null && encryptableVolume.IsEncryptionEnabled;
        }
    }

}
