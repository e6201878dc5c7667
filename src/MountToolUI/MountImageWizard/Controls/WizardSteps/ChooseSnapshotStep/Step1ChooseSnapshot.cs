using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep
{
    /// <summary>
    /// The wizard's first step: where the backups are (a drive holding image backups, or a
    /// folder), the snapshots the wizard's controller finds there, and the one to mount from,
    /// which becomes the controller's host snapshot.
    /// </summary>
    public class Step1ChooseSnapshot : WizardStep
    {
        [LocalizedSetting]
        private static string lsStepName = "Choose snapshot";

        [LocalizedSetting]
        private static string lsDescription = "Choose the backup snapshot to mount from";

        [LocalizedSetting]
        private static string lsDrive = "Backups on drive:";

        [LocalizedSetting]
        private static string lsFolder = "Backups in folder:";

        [LocalizedSetting]
        private static string lsSearch = "Search";

        [LocalizedSetting]
        private static string lsShowAll = "Show all";

        [LocalizedSetting]
        private static string lsSkipped = "{0} older snapshot(s) not shown";

        static Step1ChooseSnapshot()
        {
            LocalizedSettings.Load(typeof(Step1ChooseSnapshot));
        }

        private readonly ComboBox driveComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly FolderBrowserTextBox folderBrowserTextBox = new FolderBrowserTextBox { Width = 400 };
        private readonly Button searchButton = new Button { AutoSize = true };
        private readonly Button showAllButton = new Button { AutoSize = true, Visible = false };
        private readonly Label skippedLabel = new Label { AutoSize = true };
        private readonly SnapshotObjectList snapshotObjectList = new SnapshotObjectList { Dock = DockStyle.Fill, MultiSelect = false, HideSelection = false };
        private MountImageWizardController controller;

        public Step1ChooseSnapshot()
        {
            this.StepName = lsStepName;
            this.Heading = lsStepName;
            this.Description = lsDescription;
            this.searchButton.Text = lsSearch;
            this.showAllButton.Text = lsShowAll;

            FlowLayoutPanel locationPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
            locationPanel.Controls.Add(new Label { Text = lsDrive, AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            locationPanel.Controls.Add(this.driveComboBox);
            locationPanel.Controls.Add(new Label { Text = lsFolder, AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            locationPanel.Controls.Add(this.folderBrowserTextBox);
            locationPanel.Controls.Add(this.searchButton);
            locationPanel.Controls.Add(this.showAllButton);
            locationPanel.Controls.Add(this.skippedLabel);
            this.Controls.Add(this.snapshotObjectList);
            this.Controls.Add(locationPanel);
            this.snapshotObjectList.BringToFront();

            this.driveComboBox.SelectedIndexChanged += driveComboBox_SelectedIndexChanged;
            this.folderBrowserTextBox.BrowseCompleted += delegate { this.SearchFolder(); };
            this.searchButton.Click += delegate { this.SearchFolder(); };
            this.showAllButton.Click += delegate { this.controller.SearchAllBackups(); };
            this.snapshotObjectList.SelectedIndexChanged += snapshotObjectList_SelectedIndexChanged;
            this.snapshotObjectList.ItemDoubleClicked += delegate { if (this.WizardControl != null) this.WizardControl.GoNext(); };
        }

        public MountImageWizardController Controller
        {
            get { return this.controller; }
            set
            {
                this.controller = value;
                this.snapshotObjectList.MountType = value.mountType;
                this.controller.AvailableSnapshotsChanged += controller_AvailableSnapshotsChanged;
                this.driveComboBox.Items.Clear();
                this.driveComboBox.Items.AddRange(value.GetDrivesWithSnapshots(false).ToArray());
            }
        }

        /// <summary>
        /// Searches the folder typed or browsed to.
        /// </summary>
        private void SearchFolder()
        {
            if (this.folderBrowserTextBox.Text.Trim().Length > 0)
                this.controller.SetPathToVHD(this.folderBrowserTextBox.Text.Trim());
        }

        /// <summary>
        /// Goes on only with a snapshot chosen.
        /// </summary>
        public override bool QueryMoveNext()
        {
            return this.controller.HostSnapshot != null && base.QueryMoveNext();
        }

        private void driveComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DriveLetter driveLetter = this.driveComboBox.SelectedItem as DriveLetter;
            if (driveLetter != null)
                this.controller.SetDriveLetter(driveLetter);
        }

        private void controller_AvailableSnapshotsChanged(object sender, AvailableSnapshotsChangedEventArgs e)
        {
            this.controller.HostSnapshot = null;
            this.snapshotObjectList.SnapshotObjects = e.AvailableSnapshots;
            this.skippedLabel.Text = e.NumBackupsSkipped > 0 ? string.Format(lsSkipped, e.NumBackupsSkipped) : string.Empty;
            this.showAllButton.Visible = e.NumBackupsSkipped > 0 && this.controller.SnapshotLocationType == SnapshotLocationType.localDrive;
        }

        private void snapshotObjectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            SnapshotObjectListItem item = this.snapshotObjectList.SelectedItems.Count == 1 ? this.snapshotObjectList.SelectedItems[0] as SnapshotObjectListItem : null;
            this.controller.HostSnapshot = item == null ? null : item.SnapshotObject;
        }
    }
}
