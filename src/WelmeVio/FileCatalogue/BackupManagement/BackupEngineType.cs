namespace WelmeVio.FileCatalogue.BackupManagement {
    /// <summary>
    /// Represents the backup engine that was used to create this backup set
    /// </summary>
    public enum BackupEngineType {
        /// <summary>
        /// Valid catalog, but the content is not one we understandd.
        /// </summary>
        Unknown,
        /// <summary>
        /// Microsoft Windows Native Backup
        /// </summary>
        NTBackup,
        /// <summary>
        /// Microsoft Volume Shadow Copy technology though vsstrigger.vbs
        /// </summary>
        Imaging,
        /// <summary>
        /// File Copy through PrineRex
        /// </summary>
        FileCopy,
        /// <summary>
        /// The legacy format for Zip compression engine.
        /// </summary>
        Zip,
        /// <summary>
        /// The cross platform rsync engine
        /// </summary>
        Rsync,
        Mailbox,
        SQL,
        /// <summary>
        /// Lazarus and Cloud are pinned to 9 and 10, after the implicit 0 to 8 of the members
        /// above.
        /// </summary>
        Lazarus = 9,
        Cloud = 10
    }
}
