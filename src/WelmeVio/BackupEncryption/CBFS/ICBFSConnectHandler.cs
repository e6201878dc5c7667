using System.Threading;

namespace WelmeVio.BackupEncryption.CBFS
{
    /// <summary>
    /// An encrypted backup folder opened through the CBFS Connect driver: the folder it shows the
    /// clear data in, and a token that is cancelled when the storage under it fails.
    /// </summary>
    public interface ICBFSConnectHandler
    {
        string VirtualDirectory { get; }

        /// <summary>
        /// The folder the encrypted data itself is stored in.
        /// </summary>
        string EncryptedDirectory { get; }

        /// <summary>
        /// Whether the file is stored encrypted in this folder.
        /// </summary>
        bool IsEncryptionSupported(string path);

        CancellationToken StorageFailureToken { get; }
    }
}
