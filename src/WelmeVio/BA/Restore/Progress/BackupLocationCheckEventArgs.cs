/*
 * Carries a backup destination check through a restore progress event. The error found beforehand
 * is fixed at construction, while Response and BackupDestination have public setters and can be
 * changed after construction.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Restore.Sources;
using System;

namespace WelmeVio.BA.Restore.Progress
{
    public class BackupLocationCheckEventArgs : EventArgs
    {
        public BackupLocationCheckEventArgs(BackupDestination backupDestination, string preexistingError, ResponseType response)
        {
            BackupDestination = backupDestination;
            PreexistingError = preexistingError;
            Response = response;
        }
        /// <summary>
        /// The setter is private, so only the constructor assigns this value.
        /// </summary>
        public string PreexistingError { get; private set; }
        public ResponseType Response { get; set; }
        public BackupDestination BackupDestination { get; set; }
    }
}
