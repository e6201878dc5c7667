/*
 * A mountable drive that also carries a catalogue full path and a backup file accessor.
 */
using WelmeVio.Traverser;
using MountToolLib;

namespace WelmeVio.Restore.MountInBackup
{
    public interface IMountableDriveInBackup : IMountableDrive
    {
        Path CatalogueFullPath { get; set; }
        AccessFileInBackup Accessor { get; set; }
    }
}
