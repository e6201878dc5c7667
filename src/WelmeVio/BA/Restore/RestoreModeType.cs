namespace WelmeVio.BA.Restore
{
    /// <summary>
    /// Defines the way in which the restore screens find selected items and versions
    /// </summary>
    public enum RestoreModeType
    {
        /// <summary>
        /// Items and corresponding version browsing.
        /// </summary>
        Browse = 0,
        /// <summary>
        /// Backup data search
        /// </summary>
        Search = 1,
        /// <summary>
        /// Versions search.
        /// </summary>
        VersionsSearch = 2,
    }
}
