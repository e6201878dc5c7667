/*
 * Lists the restore destination types offered and returns the control that edits a chosen type.
 */
using WelmeVio.Restore.RestoreDestination;

namespace WelmeVio.Restore
{
    public interface IProvideRestoreDestinationControls
    {
        RestoreDestinationType[] GetRestoreDestinationTypes();
        IRestoreDestinationControl GetRestoreDestinationControl(RestoreDestination.RestoreDestinationType restoreDestinationType);
    }
}
