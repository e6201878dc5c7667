using WelmeVio.BA.BackupDestinations;
using WelmeVio.FileCatalogue;
using WelmeVio.IO;

namespace PrineRex.UI.ContentPanels.Job.PrepareMedia
{
    public static class PrepareMediaTools
    {
        /// <summary>
        /// The drive the destination's medium is in, from its path ("F:\Backups" gives F); None
        /// for a destination without a drive letter.
        /// </summary>
        public static DriveLetter GetDriveLetter(BackupDestination destination)
        {
            IBackupDestinationWithDestinationPath withPath = destination as IBackupDestinationWithDestinationPath;
            string path = withPath == null ? null : withPath.DestinationPath;
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':' || !char.IsLetter(path[0]))
            {
                return DriveLetter.None;
            }
            return new DriveLetter(path[0]);
        }
    }
}
