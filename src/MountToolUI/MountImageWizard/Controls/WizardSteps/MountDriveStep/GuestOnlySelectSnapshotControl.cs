using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using MountToolLib;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    /// <summary>
    /// The selector of a Hyper-V image's mount: the drives are a guest's, so one of the host
    /// snapshot's guests is chosen (the first at the start).
    /// </summary>
    public class GuestOnlySelectSnapshotControl : UserControl, ISelectSnapshotControl
    {
        [LocalizedSetting]
        private static string lsGuest = "Guest Hyper-V machine:";

        static GuestOnlySelectSnapshotControl()
        {
            LocalizedSettings.Load(typeof(GuestOnlySelectSnapshotControl));
        }

        private readonly Label guestLabel = new Label { AutoSize = true, Location = new System.Drawing.Point(6, 6) };
        private readonly ComboBox guestSelectComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(160, 3), Width = 300 };
        private IBackupInformation hostSnapshot;
        private IBackupInformation selectedSnapshot;

        public GuestOnlySelectSnapshotControl()
        {
            this.Height = 28;
            this.guestLabel.Text = lsGuest;
            this.guestSelectComboBox.DisplayMember = "OriginalMachineName";
            this.Controls.Add(this.guestLabel);
            this.Controls.Add(this.guestSelectComboBox);
            this.guestSelectComboBox.SelectedIndexChanged += guestSelectComboBox_SelectedIndexChanged;
        }

        public event EventHandler<SnapshotSelectionChangedArgs> SnapshotSelectionChanged;

        public IBackupInformation SelectedSnapshot
        {
            get { return this.selectedSnapshot; }
        }

        public IBackupInformation HostSnapshot
        {
            get { return this.hostSnapshot; }
            set
            {
                this.hostSnapshot = value;
                this.selectedSnapshot = null;
                this.guestSelectComboBox.Items.Clear();
                this.guestSelectComboBox.Items.AddRange(value.AvailableGuests);
                if (this.guestSelectComboBox.Items.Count > 0)
                    this.guestSelectComboBox.SelectedIndex = 0;
            }
        }

        private void guestSelectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.selectedSnapshot = this.guestSelectComboBox.SelectedItem as IBackupInformation;
            if (this.SnapshotSelectionChanged != null)
                this.SnapshotSelectionChanged(this, new SnapshotSelectionChangedArgs(this.selectedSnapshot));
        }
    }
}
