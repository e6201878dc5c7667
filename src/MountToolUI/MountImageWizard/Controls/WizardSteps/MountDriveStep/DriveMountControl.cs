using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MountToolLib;
using MountToolLib.Mountables;
using WelmeVio.IO;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    /// <summary>
    /// One drive of a snapshot: ticked, it is mounted on the letter chosen beside it. The letter it
    /// takes is reserved with the wizard's controller, so no other drive of the list offers it.
    /// </summary>
    public class DriveMountControl : UserControl
    {
        private readonly MountImageWizardController controller;
        private readonly IMountableDrive mountableDrive;
        private readonly CheckBox driveCheckBox = new CheckBox { AutoSize = true };
        private readonly ComboBox driveLetterComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        private DriveLetter driveLetter;
        private bool filling;

        public DriveMountControl(MountImageWizardController controller, IMountableDrive mountableDrive)
        {
            this.controller = controller;
            this.mountableDrive = mountableDrive;
            this.Height = 28;
            this.Width = 640;
            this.driveCheckBox.Text = System.IO.Path.GetFileName(mountableDrive.SourcePath);
            this.driveCheckBox.Location = new System.Drawing.Point(6, 5);
            this.driveLetterComboBox.Location = new System.Drawing.Point(560, 3);
            this.driveLetterComboBox.Enabled = false;
            this.Controls.Add(this.driveCheckBox);
            this.Controls.Add(this.driveLetterComboBox);

            this.FillLetters(this.controller.GetAvailableDriveLetters());
            this.driveCheckBox.CheckedChanged += driveCheckBox_CheckedChanged;
            this.driveLetterComboBox.SelectedIndexChanged += driveLetterComboBox_SelectedIndexChanged;
            this.controller.DriveLettersAvailableChanged += controller_DriveLettersAvailableChanged;
        }

        public bool Checked
        {
            get { return this.driveCheckBox.Checked; }
        }

        public IMountableDrive MountableDrive
        {
            get { return this.mountableDrive; }
        }

        /// <summary>
        /// Stops following the controller's free letters (the list is dropping this control).
        /// </summary>
        public void Detach()
        {
            this.controller.DriveLettersAvailableChanged -= controller_DriveLettersAvailableChanged;
        }

        private void FillLetters(List<DriveLetter> available)
        {
            this.filling = true;
            this.driveLetterComboBox.Items.Clear();
            if (this.driveLetter != null)
                this.driveLetterComboBox.Items.Add(this.driveLetter);
            foreach (DriveLetter letter in available)
            {
                if (letter != this.driveLetter)
                    this.driveLetterComboBox.Items.Add(letter);
            }
            this.driveLetterComboBox.SelectedItem = this.driveLetter;
            this.filling = false;
        }

        /// <summary>
        /// Ticking takes the first free letter (a letter taken before stays, ticked or not).
        /// </summary>
        private void driveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.driveLetterComboBox.Enabled = this.driveCheckBox.Checked;
            if (this.driveCheckBox.Checked && this.driveLetter == null && this.driveLetterComboBox.Items.Count > 0)
                this.driveLetterComboBox.SelectedIndex = 0;
        }

        private void driveLetterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DriveLetter chosen = this.driveLetterComboBox.SelectedItem as DriveLetter;
            if (this.filling || chosen == null || chosen == this.driveLetter)
                return;
            DriveLetter released = this.driveLetter;
            this.driveLetter = chosen;
            ((MountableDrive)this.mountableDrive).MountedDriveLetter = chosen;
            this.controller.ReserveDriveLetter(chosen, released);
        }

        private void controller_DriveLettersAvailableChanged(object sender, DriveLettersAvailableChangedEventArgs e)
        {
            this.FillLetters(e.DriveLettersAvailable);
        }
    }
}
