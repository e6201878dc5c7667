/*
 * Event handlers for the mount-volumes step. They pass the chosen snapshot to the controller and
 * the drive list, keep the export-folder box and its validation in line with the chosen operation,
 * and store a browsed folder in the controller once it passes validation.
 */
using System;
using System.Windows.Forms;
using MountToolLib;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Validation;
using WelmeVio.Windows.Forms.Wizard;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    public partial class Step2MountDrives
    {
        /// <summary>
        /// Occurs when the snapshot selected in the snapshot selection control changes
        /// </summary>
        private void selectSnapshotControl_SnapshotSelectionChanged(object sender, SnapshotSelectionChangedArgs e)
        {
            // Both the controller and the drive list must see the same snapshot, so the checked
            // drives match what will be mounted.
            this.controller.SelectedSnapshot = e.SelectedSnapshot;
            this.driveMountList.Snapshot = e.SelectedSnapshot;
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void CheckOperationStuff()
        {
            // Index 1 is the export option. It makes the folder box visible and required, and
            // other indices hide it and drop both requirements.
            bool mergeEnabled = this.operationComboBox.SelectedIndex == 1;
            this.folderBrowserTextBox1.Visible = mergeEnabled;
            this.folderBrowserTextBox1.ValidatorComponent.Validators.RequireContent = mergeEnabled;
            this.folderBrowserTextBox1.ValidatorComponent.Validators.RequireValidPath = mergeEnabled;

            // The controller is still null when the constructor runs this through
            // SetUpOperationComboBox.
            if (this.controller != null)
            {
                // The combo index is cast straight to the enum. This works because the items were
                // added in Enum.GetValues order, and it matches only if the enum values run 0, 1,
                // 2 and so on.
                this.controller.RestoreDestinationType = (RestoreDestinationType)this.operationComboBox.SelectedIndex;
            }
        }

        private void operationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckOperationStuff();
        }

        private void folderBrowserTextBox1_BrowseCompleted(object sender, EventArgs e)
        {
            var snapshotValidator = new ValidateShell(this.folderBrowserTextBox1, this);
            // An invalid path leaves the controller's earlier destination unchanged.
            if (!snapshotValidator.Validate())
            {
                return;
            }

            if (this.controller != null)
            {
                this.controller.RestoreDestinationPath = WelmeVio.Traverser.Path.FromString(this.folderBrowserTextBox1.Text);
            }
        }
    }
}
