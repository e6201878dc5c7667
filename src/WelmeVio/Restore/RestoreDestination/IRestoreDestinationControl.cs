/*
 * Control that returns the chosen restore destination and raises DestinationChanged with
 * RestoreDestinationChangedEventArgs.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Restore.RestoreDestination
{
    public interface IRestoreDestinationControl
    {
        IRestoreDestination GetRestoreDestination();
        event EventHandler<RestoreDestinationChangedEventArgs> DestinationChanged;
    }
}
