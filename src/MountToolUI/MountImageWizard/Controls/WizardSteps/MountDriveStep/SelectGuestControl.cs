/*
 * A user control that lets the user pick either a host backup snapshot or one of the guest
 * snapshots it contains. Setting HostSnapshot fills the guest combo from the host's
 * AvailableGuests, writes the host label, and switches to the host option, so each new host starts
 * with the host itself selected. The two radio handlers and the combo handler keep
 * selectedSnapshot in step with the visible choice and raise SnapshotSelectionChanged with it.
 * SelectedSnapshot stays null until HostSnapshot is first set.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Helpers;
using MountToolLib;
using WelmeVio.Functional;
using MountToolUI.Helpers;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    public partial class SelectGuestControl : UserControl, ISelectSnapshotControl
    {
        /// <summary>
        /// SetUp overwrites this label text each time HostSnapshot is set.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("hostNameLabel", "Text")]
        private static string lsHostNameLabelText = "Host-PC 18/08/09 - 12:09pm";

        [TargetedLocalizedSetting("guestSelectRadioButton", "Text")]
        private static string lsGuestSelectRadioButtonText = "Guest Hyper-V machine:";

        [TargetedLocalizedSetting("hostSelectRadioButton","Text")]
        private static string lsHostSelectRadioButtonText = "Mount drive for:";

        /// <summary>
        /// The snapshot last passed to HostSnapshot; the host option always maps back to it.
        /// </summary>
        private IBackupInformation hostSnapshot;
        /// <summary>
        /// The snapshot behind the current choice, and the value each SnapshotSelectionChanged
        /// event carries.
        /// </summary>
        private IBackupInformation selectedSnapshot;

        public SelectGuestControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the controls it localizes must already
            // exist.
            LocalizedSettings.LocalizeControl(this, typeof(SelectGuestControl));
        }

        #region ISelectSnapshotControl Members

        public IBackupInformation SelectedSnapshot
        {
            get
            {
                return this.selectedSnapshot;
            }
        }

        public IBackupInformation HostSnapshot
        {
            get
            {
                return this.hostSnapshot;
            }
            set
            {
                this.hostSnapshot = value;

                // SetUp reads hostSnapshot.OriginalMachineName, so a null value throws here.
                this.SetUp(value);
                ComboBoxFormatter.ResizeComboBox(this.guestSelectComboBox);
                // Setting Checked to a value it already holds raises no CheckedChanged event, so
                // an already checked host option gets its handler called directly. Either way
                // selectedSnapshot becomes the new host and the event fires.
                if (this.hostSelectRadioButton.Checked)
                {
                    this.hostSelectRadioButton_CheckedChanged(this.hostSelectRadioButton, EventArgs.Empty);
                }
                else
                {
                    this.hostSelectRadioButton.Checked = true;
                }
            }
        }

        private void SetUp(IBackupInformation hostSnapshot)
        {
            // Clearing first stops guests of an earlier host from staying in the list.
            this.guestSelectComboBox.Items.Clear();

            // For example, machine "SRV1" gives "SRV1(" followed by the formatted date and ")",
            // with no space before the bracket.
            this.hostNameLabel.Text = hostSnapshot.OriginalMachineName + "(" + StringFormatHelper.GetDateTimeString(hostSnapshot.DateTime) + ")";

            foreach (var guest in hostSnapshot.AvailableGuests)
            {
                this.guestSelectComboBox.Items.Add(guest);
            }
        }

        #endregion

        #region ISelectSnapshotControl Members


        public event EventHandler<SnapshotSelectionChangedArgs> SnapshotSelectionChanged;
        private void OnSnapshotSelectionChanged(IBackupInformation snapshot)
        {
            // With no subscribers the selection changes silently.
            if(SnapshotSelectionChanged != null)
            {
                SnapshotSelectionChanged(this, new SnapshotSelectionChangedArgs(snapshot));
            }
        }
        #endregion

        private void hostSelectRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // The host label is greyed out whenever the guest option is chosen.
            this.hostNameLabel.Enabled = this.hostSelectRadioButton.Checked;
            if (this.hostSelectRadioButton.Checked)
            {
                this.selectedSnapshot = this.hostSnapshot;
                OnSnapshotSelectionChanged(this.hostSnapshot);
            }
        }

        private void guestSelectRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // The guest combo can be used only while the guest option is checked.
            this.guestSelectComboBox.Enabled = this.guestSelectRadioButton.Checked;
            if (this.guestSelectRadioButton.Checked)
            {
                // The as-cast turns an empty selection, or an item that is not an
                // IBackupInformation, into null before wrapping. If no guest is picked yet,
                // selectedSnapshot keeps the host snapshot.
                foreach(var guest in new Maybe<IBackupInformation>(this.guestSelectComboBox.SelectedItem as IBackupInformation))
                {
                    this.selectedSnapshot = guest;
                    OnSnapshotSelectionChanged(guest);
                }
            }
        }

        private void guestSelectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A guest picked in the combo becomes the selection and is published at once.
            foreach(var snapshot in new Maybe<IBackupInformation>(this.guestSelectComboBox.SelectedItem as IBackupInformation))
            {
                this.selectedSnapshot = snapshot;
                OnSnapshotSelectionChanged(snapshot);
            }
        }
    }
}
