/*
 * Carries the state of a backup location check: the destination, any earlier error text and the
 * check type, all given at construction. Response and BackupDestination have public setters, so
 * code receiving the event can change them.
 */
using System;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.FileCatalogue;

namespace GRT.GRTProgress
{
    class BackupLocationCheckEventArgs : EventArgs
    {
        public BackupLocationCheckEventArgs(IBackupDestinationForFileCatalogues backupDestination, string preexistingError, CheckType backupLocationCheckType, ResponseType response)
        {
            this.BackupDestination = backupDestination;
            this.PreexistingError = preexistingError;
            this.Response = response;
            this.BackupLocationCheckType = backupLocationCheckType;
        }

        /// <summary>
        /// Set only through the constructor, holding whatever text the caller passed.
        /// </summary>
        public string PreexistingError
        {
            get;
            private set;
        }

        public ResponseType Response
        {
            get;
            set;
        }

        public IBackupDestinationForFileCatalogues BackupDestination
        {
            get;
            set;
        }

        public CheckType BackupLocationCheckType
        {
            get;
            private set;
        }
    }
}
