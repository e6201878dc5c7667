/*
 * Combines a restore object with providers of destination and options controls, adding a settable
 * RenameIndex and a read-only FileCatalogue.
 */
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using System.Windows.Forms;

namespace WelmeVio.BA.Restore.RestoreObjects
{
    public interface ISingleBackupRestoreObject : IRestoreObject, IProvideRestoreDestinationControls, IProvideRestoreOptionsControl
    {
        int RenameIndex { get; set; }

        FileCatalogue.FileCatalogue Catalogue { get; }
    }
}
