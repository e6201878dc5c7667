using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using MountToolLib;
using MountToolUI.Helpers;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    /// <summary>
    /// The selector of an image backup's mount: the drives are the host's own, so the host
    /// snapshot is the selected one; it names the machine and when it was backed up.
    /// </summary>
    public class HostOnlySelectSnapshotControl : UserControl, ISelectSnapshotControl
    {
        [LocalizedSetting]
        private static string lsMountDrivesFor = "Mount drive for:";

        static HostOnlySelectSnapshotControl()
        {
            LocalizedSettings.Load(typeof(HostOnlySelectSnapshotControl));
        }

        private readonly Label hostNameLabel = new Label { AutoSize = true, Location = new System.Drawing.Point(6, 6) };
        private IBackupInformation hostSnapshot;

        public HostOnlySelectSnapshotControl()
        {
            this.Height = 26;
            this.Controls.Add(this.hostNameLabel);
        }

        public event EventHandler<SnapshotSelectionChangedArgs> SnapshotSelectionChanged;

        public IBackupInformation SelectedSnapshot
        {
            get { return this.hostSnapshot; }
        }

        public IBackupInformation HostSnapshot
        {
            get { return this.hostSnapshot; }
            set
            {
                this.hostSnapshot = value;
                this.hostNameLabel.Text = lsMountDrivesFor + " " + value.OriginalMachineName + "(" + StringFormatHelper.GetDateTimeString(value.DateTime) + ")";
                if (this.SnapshotSelectionChanged != null)
                    this.SnapshotSelectionChanged(this, new SnapshotSelectionChangedArgs(value));
            }
        }
    }
}
