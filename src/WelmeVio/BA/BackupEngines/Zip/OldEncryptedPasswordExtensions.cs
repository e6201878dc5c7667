using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.BackupEngines.Zip
{
    /// <summary>
    /// The password an earlier version's zip engine kept for a job, handed on to its destination.
    /// </summary>
    public static class OldEncryptedPasswordExtensions
    {
        /// <summary>
        /// A destination that keeps the backup's encryption password itself, and has none yet,
        /// takes the one a zip engine of an earlier version kept (under the engine's RSA key
        /// container), where this machine can read it.
        /// </summary>
        public static void SetOldEncryptedPasswordIfRequired(this BackupDestination destination, BackupEngine engine)
        {
            var zipEngine = engine as ZipEngine;
            var encrypted = destination as WelmeVio.BackupEncryption.Destination.ISupportsBackupEncryption;
            if (zipEngine == null || encrypted == null || string.IsNullOrEmpty(zipEngine.OldEncryptedPassword) || !string.IsNullOrEmpty(encrypted.EncryptionPassword))
                return;
            using (var container = WelmeVio.Security.Cryptography.RSACryptoServiceHelper.CreateServiceProvider(zipEngine.OldRsaPasswordContainerName))
            {
                if (WelmeVio.Security.Cryptography.RSACryptoServiceHelper.IsTextUnableToBeDecrypted(container, zipEngine.OldEncryptedPassword))
                    return;
                encrypted.EncryptionPassword = WelmeVio.Security.Cryptography.RSACryptoServiceHelper.Decrypt(container, zipEngine.OldEncryptedPassword);
                encrypted.IsEncryptionEnabled = true;
            }
        }
    }
}
