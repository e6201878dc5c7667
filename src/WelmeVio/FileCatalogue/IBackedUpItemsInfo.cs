using WelmeVio.Traverser;
using System.Linq;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// There is a situation where two Catalogs contain vss information for a System State Backup.
    /// A way was found of being able to detect that fact which prevented such redundant info from being displayed.
    /// With the project of supporting multiple authentication, we also ran into the same situation with App ID backups.
    /// It's interesting how these backup sets don't work properly, destroy the retention cycle they say they honor,
    /// but they are the only way to get the traffic overhead associated with full shadow copy backups.
    /// In future it would be nice to solve this for the following reasons:
    /// 1) It will make the summary data more accurate allowing us one day to allow the user to add/remove items to a backup set (pruning)
    /// 2) We could prevent new catalogs from being created if the contained items don't include any new items.
    ///    Retention is not meant to limit the amount of disk space we consume, it's about letting nature take its course to purge
    ///    backup archives. The idea is that if you keep enough backup history that the operating system works, then it should work.
    /// 3) In order to avoid rechecking existing catalogs repeatedly, we could keep a database of the ones verified.
    ///    Using this summary class would allow us to avoide keeping more information in the database then neccessary, employing
    ///    the disk like we already do.
    /// On the other hand we may eventually incorporate the differential option that is going around anyway, however the native
    /// backup program would have to support it and we don't. Imaging solutions would also be able to avoid the duplicates.
    /// </summary>
    public interface IBackedUpItemsInfo
    {
        /// <summary>
        /// True when the backup covers the given path.
        /// </summary>
        bool IncludesPath(Path path);
    }
}
