/*
 * Encrypted destination that writes to a local directory path.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class LocalDirectory : EncryptedBackupDestination
    {
        public string DestinationPath { get; set; }
    }
}
