using System;
using System.ComponentModel;
using MountToolLib;
using WelmeVio.Windows.Forms.Components;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    /// <summary>
    /// The drives of the chosen snapshot, one DriveMountControl each, to tick and give a letter.
    /// Setting the snapshot (or the controller) fills the list again and frees the letters the
    /// list had reserved.
    /// </summary>
    public class DriveMountList : FlowSettingContainer
    {
        private MountImageWizardController controller;
        private IBackupInformation snapshot;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MountImageWizardController Controller
        {
            get { return this.controller; }
            set
            {
                this.controller = value;
                this.Fill();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IBackupInformation Snapshot
        {
            get { return this.snapshot; }
            set
            {
                this.snapshot = value;
                this.Fill();
            }
        }

        private void Fill()
        {
            foreach (DriveMountControl control in this.Controls)
                control.Detach();
            this.Clear();
            if (this.controller == null || this.snapshot == null)
                return;

            this.controller.ResetReservedDriveLetters();
            foreach (IMountableDrive drive in this.snapshot.AvailableDrives)
                this.Add(new DriveMountControl(this.controller, drive));
        }
    }
}
