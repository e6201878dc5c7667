/*
 * Bundles what a restore needs to reach its backup: the catalogue whose destination is used, a
 * window owner for prompts, the restorer, an error collection, and two handler fields that a
 * finder raises when the location check fails or when destination settings may be edited.
 * BackupDestinaionSettingsUpdateEventArgs carries the destination and the owner to such a handler,
 * which reports back through Updated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Restore;
using Path = WelmeVio.Traverser.Path;
using WelmeVio.Settings;

namespace WelmeVio.BA.Restore
{
    public class BackupAccessInfo
    {
        public FileCatalogue.FileCatalogue Catalogue { get; set; }
        public BackupDestination Destination
        {
            get
            {
                // Derived on every read from the catalogue, so replacing the catalogue's
                // destination changes this value; a destination of any other type throws.
                var destination = this.Catalogue.BackupDestination as BackupDestination;
                if (destination == null)
                    throw new InvalidOperationException("unexpected catalogue dest");
                return destination;
            }
        }
        public IWin32Window UIParent { get; set; }
        /// <summary>
        /// Null when the owner is not a WinForms Control.
        /// </summary>
        public Control UIParentControl { get { return this.UIParent as Control; } }
        public Restorer Restorer { get; set; }
        public ICollection<Exception> Errors { get; set; }

        public EventHandler<BackupLocationCheckEventArgs> BackupLocationCheckFailed;

        public EventHandler<BackupDestinaionSettingsUpdateEventArgs> BackupDestinationSettingsUpdate;

        public BackupAccessInfo()
        {
            // Starts as an empty list so callers can read or append without a null check.
            this.Errors = new List<Exception>();
        }
    }
 
    public class BackupDestinaionSettingsUpdateEventArgs : EventArgs
    {
        private readonly IConnectionTesterInfo _connectionTesterInfo;

        public BackupDestinaionSettingsUpdateEventArgs(IConnectionTesterInfo connectionTesterInfo, BackupDestination destination, IWin32Window owner)
        {
            this._connectionTesterInfo = connectionTesterInfo;
            this.BackupDestination = destination;
            this.Owner = owner;
        }

        public IConnectionTesterInfo ConnectionTesterInfo
        {
            get
            {
                return _connectionTesterInfo;
            }
        }

        public BackupDestination BackupDestination { get; set; }

        public bool Updated { get; set; }

        public IWin32Window Owner { get; set; }
    }
}
