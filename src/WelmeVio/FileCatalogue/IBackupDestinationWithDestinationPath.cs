using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue {
    public interface IBackupDestinationWithDestinationPath : IBackupDestinationForFileCatalogues {
        /// <summary>
        /// True when the destination is mounted in a temporary folder.
        /// </summary>
        bool IsMountInTempFolder { get; }

        // Stores paths so we know where to find the catalogue and backup sets.
        string DestinationPath { get; set; }

        // Text displayed as the destination, without any username/password information.
        string DisplayPath { get; }
    }
}
