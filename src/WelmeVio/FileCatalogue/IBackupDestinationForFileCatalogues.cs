namespace WelmeVio.FileCatalogue {
    /// <summary>
    /// Destinations can be wrapped; WithInnerDestination gives the combined result rather than
    /// changing this one.
    /// </summary>
    public interface IBackupDestinationForFileCatalogues {
        // This is used as a discriminator in all backwards compatible serialization, like XML.
        bool AmISmall {
            get;
        }

        void GoSmall();
        void GoBig();

        // This is so we can read out full paths where the drive letter is not supported directly, like in webdav with mounting directories.
        void DoReplaceVariables();

        // InnerDestination exists so settings can be combined.
        // For example, you can keep the username and password in UNC paths, webdav paths, and now in mounted paths whose correpsonding network-paths can be read/understood.
        IBackupDestinationForFileCatalogues InnerDestination { get; }
        /// <summary>
        /// Returns a destination wrapping the given inner destination.
        /// </summary>
        IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination);
    }
}
