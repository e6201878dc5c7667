using System.Windows.Forms;

using MountToolLib;
using MountToolLib.Mountables;
using MountToolLib.Providers.VHD;

using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Security;
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Threading;


namespace MountToolUI.MountInBackup
{
    /// <summary>
    /// Mount-tool interface for mountable drives that are
    /// within a volume in a backup system.
    /// </summary>
    public interface IMountableDriveInBackup : IMountableDrive, IMountable
    {
        /// <summary>
        /// Full path to the backup catalog file.
        /// </summary>
        Path CatalogueFullPath
        {
            get;
            set;
        }

        /// <summary>
        /// An "active restore" object capable of accessing files
        /// with no entry in the backup's file catalog. This provides
        /// backup details and dynamically extracts virtual disks.
        /// </summary>
        AccessFileInBackup Accessor
        {
            get;
            set;
        }
    }
}
