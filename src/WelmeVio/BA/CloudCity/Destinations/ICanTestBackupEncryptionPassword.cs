using WelmeVio;

namespace WelmeVio.BackupEncryption.Destination
{
    /// <summary>
    /// A destination that can tell whether a password opens the encrypted backups of a job.
    /// </summary>
    public interface ICanTestBackupEncryptionPassword
    {
        bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey);
    }

    /// <summary>
    /// Marks a destination whose file catalogues are stored without the backup's encryption.
    /// </summary>
    public interface ICatalogueEncryptionDisabled
    {
    }
}
