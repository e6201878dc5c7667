using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.FileCatalogue;

namespace WelmeVio.BackupEncryption.Destination
{
    /// <summary>
    /// A destination with a path whose encrypted backup folder is opened through a CBFS handler
    /// while it is mounted.
    /// </summary>
    public interface ICanAccessBackupEncryptionWithPath : ICanAccessBackupEncryption, IBackupDestinationWithDestinationPath
    {
        ICBFSConnectHandler CbfsHandler { get; set; }
    }
}
