/*
 * Event data for SnapshotSelectionChanged, holding the snapshot the user chose.
 */
using System;
using MountToolLib;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    public class SnapshotSelectionChangedArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor and never changed afterwards; a null snapshot is stored as
        /// given.
        /// </summary>
        private IBackupInformation selectedSnapshot;
        
        #region Constructors
        
        public SnapshotSelectionChangedArgs(IBackupInformation snapshot)
        {
            this.selectedSnapshot = snapshot;
        }

        #endregion

        #region Properties

        public IBackupInformation SelectedSnapshot
        {
            get
            {
                return this.selectedSnapshot;
            }
        }

        #endregion
    }
}
