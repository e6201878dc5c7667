/*
 * Adds an encryption password and an on/off switch to a destination. Clearing secrets sets the
 * password to null, so it is not sent back to clients.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class EncryptedBackupDestination : BackupDestination
    {
        public string EncryptionPassword { get; set; }
        public bool IsEncryptionEnabled { get; set; }

        public override void Obfuscate()
        {
            EncryptionPassword = null;
        }
    }
}
