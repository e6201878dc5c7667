namespace WelmeVio.FileCatalogue {
    /// <summary>
    /// This is a flag helping identify the type of validation error found in a catalog.
    /// There are three error types you can have:
    ///   1) Duplicate Catalog Serial
    ///   2) Corrupted Catalog File
    ///   3) Duplicate Catalog Item (content)
    /// </summary>
    public enum FileCatalogueErrorType {
        /// <summary>
        /// No catalog validation error.
        /// </summary>
        None,
        /// <summary>
        /// The catalog has a duplicate serial number. This indicates that the catalog content has changed but not
        /// the catalog serial. This typically happens when moving a catalog and metadata file apart, and moving
        /// another set of those two files into the first folder. Or if a file manager was used to copy just the
        /// catalog file autonyms and then move it all to another server without updating the catalog serial.
        /// </summary>
        DuplicateSerial,
        /// <summary>
        /// This happens when the catalog load failed. 
        /// </summary>
        Corrupted,
        /// <summary>
        /// This is a common problem when trying to extend the life of a retention limited destination.
        /// If you move one or two catalogs manually to another server the next time backups run the new
        /// catalogs will have the same content as the moved catalogs. Then when moving catalogs manually
        /// again we at least know the catalogs are redundant and we can delete any single copy without
        /// any loss on restorability. (Remember to keep the catalogs and data folders together.)
        /// 
        /// This error does not happen before the retention limits are reached, because that's why
        /// FileCatalogue has mechanisms to remove obsolete backup sets, and how they get confirmed
        /// as being obsolete.
        /// </summary>
        DuplicateItem
    }
}
