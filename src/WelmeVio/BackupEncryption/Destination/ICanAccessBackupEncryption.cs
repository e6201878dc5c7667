namespace WelmeVio.BackupEncryption.Destination
{
    /// <summary>
    /// A destination whose encrypted backups lie in a directory of their own ("AES" mode): the
    /// directory the encrypted files are written to and the virtual directory (mount point) the
    /// decrypted view is reached through.
    /// </summary>
    public interface ICanAccessBackupEncryption
    {
        string EncryptionBackupDirectory { get; }

        string EncryptionVirtualDirectory { get; }

        void UpdateEncryptionBackupDirectory(string path);
    }
}
