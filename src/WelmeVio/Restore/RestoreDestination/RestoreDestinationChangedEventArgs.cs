using System;

namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Event arguments for changes made to a Restore Destination control
    /// </summary>
    public class RestoreDestinationChangedEventArgs : EventArgs
    {
        IRestoreDestination restoreDestination;

        /// <summary>
        /// Constructor
        /// </summary>
        public RestoreDestinationChangedEventArgs(IRestoreDestination restoreDestination)
        {
            this.restoreDestination = restoreDestination;
        }

        /// <summary>
        /// Restore destination
        /// </summary>
        public IRestoreDestination RestoreDestination
        {
            get { return restoreDestination; }
            // The property is writable, and every handler gets the same args object, so one
            // handler can replace the destination that later handlers see.
            set { restoreDestination = value; }
        }
    }
}
