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

        CancellationToken StorageFailureToken { get; }
    }
}
