namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// A destination or engine whose backups can be encrypted with a password.
    /// </summary>
    public interface ISupportsEncryption
    {
        /// <summary>
        /// The password, or an empty string where none is set.
        /// </summary>
        string EncryptionPasswordOrEmpty { get; }

        string EncryptionPassword { get; }

        void SetEncryptionPassword(string password);

        bool IsEncryptionEnabled { get; }

        bool IsEncryptionPasswordEmpty { get; }

        /// <summary>
        /// True where a password is stored but cannot be decrypted here.
        /// </summary>
        bool IsEncryptionPasswordUnableToBeRead { get; }
    }
}
