/*
 * Destination contract that exposes a read-only remote path typed as ICygwinPath.
 */
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue {
    public interface IBackupDestinationWithRemotePath : IBackupDestinationForFileCatalogues {
        ICygwinPath RemotePath { get; }
    }
}
