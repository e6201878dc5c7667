/*
 * A bare control that always reports the original location as the restore destination and has no
 * visual content of its own.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Restore.RestoreDestination.Controls
{
    public class OriginalRestoreDestinationControl : Control, IRestoreDestinationControl
    {
        #region IRestoreDestinationControl Members
        
        public IRestoreDestination GetRestoreDestination()
        {
            // Each call builds a new destination object.
            return new OriginalRestoreDestination();
        }
        
        public event EventHandler<RestoreDestinationChangedEventArgs> DestinationChanged;

        #endregion
    }
}
