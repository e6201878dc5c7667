/*
 * A settings page where the user checks which volumes to back up. LoadMe rebuilds the list from
 * the controller's available volumes and marks each row as selected, destination or forced. Check
 * changes pass through volumesListView_ItemCheck, which can veto them, and then
 * listView1_ItemChecked, which updates the controller, the total size and the required-volumes
 * label. Controller events rebuild or update the rows. Handlers are detached around some updates
 * so a change does not re-enter itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.IO;
using WelmeVio.Text;
using WelmeVio.Windows.Forms.Components;
using System.Linq;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms;
using WelmeVio.Traverser;

namespace WelmeVio.BA.IO.VolumePicker
{
    public sealed class VolumePicker : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting(new string[] { "requiredVolumesDescriptionLabel", "Text" })]
        private static string lsRequiredVolumesDescriptionLabelText = "These drives are required by your selected applications:";

        [TargetedLocalizedSetting(new string[] { "label1", "Text" })]
        private static string lsLabel1Text = "(Click to select all volumes and applications for backup)";

        [TargetedLocalizedSetting(new string[] { "selectAllButton", "Text" })]
        private static string lsSelectAllButtonText = "Select all";

        [TargetedLocalizedSetting(new string[] { "volumeColumnHeader", "Text" })]
        private static string lsVolumeColumnHeaderText = "Volume";

        [TargetedLocalizedSetting(new string[] { "sizeColumnHeader", "Text" })]
        private static string lsSizeColumnHeaderText = "Size";

        [TargetedLocalizedSetting(new string[] { "usedColumnHeader", "Text" })]
        private static string lsUsedColumnHeaderText = "Used";

        [TargetedLocalizedSetting(new string[] { "freeColumnHeader", "Text" })]
        private static string lsFreeColumnHeaderText = "Free";

        [TargetedLocalizedSetting(new string[] { "totalSizeLabel", "Text" })]
        private static string lsTotalSizeLabelText = "Total:";

        /// <summary>
        /// Used space above this many bytes greys a row and triggers the confirmation dialog when
        /// the row is checked.
        /// </summary>
        private static ulong MAX_VOLUME_SIZE = 1996000000000UL;

        private WelmeVio.Windows.Forms.Components.CortexButton selectAllButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label label1;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label requiredVolumesDescriptionLabel;
        private StringListLabel requiredVolumesLabel;

        private VolumePickerController controller;

        private Label totalSizeValueLabel;
        private Label totalSizeLabel;
        private ColumnHeader usedColumnHeader;
        private ListView volumesListView;
        private ColumnHeader volumeColumnHeader;
        private ColumnHeader sizeColumnHeader;
        private ColumnHeader freeColumnHeader;
        private WelmeVio.IO.Controls.VolumeDetailsControl volumeDetailsControl2;
        private SplitContainer splitContainer1;
        private Panel volumeSelectionPanel;

        /// <summary>
        /// Stays true until the control's Load event, so check changes made while the page is first
        /// filled in do not set HasChanged.
        /// </summary>
        private bool hasChangedLocked = true;

        /// <summary>
        /// Once the user accepts the too-large warning it is not shown again for any volume on this
        /// page instance.
        /// </summary>
        private bool volumeTooLargeWarningOkd = false;

        private System.ComponentModel.IContainer components;

        public VolumePicker()
            :this(new VolumePickerController(new VolumePickerDisplayProperties()))
        {

        }

        public VolumePicker(VolumePickerController controller)
        {
            this.controller = controller;
            // These subscriptions are made before InitializeComponent, so the handlers must not
            // run before the list view exists.
            controller.VolumeSelectionsChanged += new EventHandler(controller_VolumeSelectionsChanged);
            controller.BackupDestinatonChanged += new EventHandler(controller_BackupDestinatonChanged);
            controller.DirectoryPickerSelectionsChanged += new EventHandler(controller_DirectoryPickerSelectionsChanged);
            
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(VolumePicker));
        }

        private void SetTotalSize()
        {
            totalSizeValueLabel.Text = SimpleByteSizeFormatter.FormatSize(controller.GetSelectedVolumeSize());
        }

        /// <summary>
        /// Compares each row's force flag with the controller's answer and calls SetForceSelected
        /// only on a mismatch. This avoids re-setting Checked, and so avoids firing check events,
        /// for unchanged rows.
        /// </summary>
        private void UpdateForceSelected()
        {
            foreach (ListViewItem item in volumesListView.Items)
            {
                VolumeDetailsListViewItem volumeItem = item as VolumeDetailsListViewItem;
                if (volumeItem != null)
                {
                    string whoRequires;
                    bool shouldBeSelected = controller.IsDriveForcedSelected(volumeItem.Details.mountPoint,
                        volumeItem.Details.volume, out whoRequires);

                    if (volumeItem.IsForceSelected != shouldBeSelected)
                    {
                        volumeItem.SetForceSelected(shouldBeSelected, whoRequires);
                    }
                }
            }
        }

        public override void SaveMe()
        {
            base.SaveMe();
        }

        /// <summary>
        /// Builds every row from the controller's state, replaces the whole list, then refreshes
        /// forced rows, the required-volumes label and the total. It is also the handler for the
        /// controller's VolumeSelectionsChanged event, so it must cope with being called again
        /// after the first load.
        /// </summary>
        public override void LoadMe()
        {
            List<VolumeDetails> volumes = controller.VolumesAvailable;

            List<VolumeDetailsListViewItem> volumeItems = new List<VolumeDetailsListViewItem>(volumes.Count);

            foreach (VolumeDetails details in volumes)
            {
                VolumeDetailsListViewItem item = new VolumeDetailsListViewItem(details);
                // LoadMe creates rows with the default unlimited size and then applies the page
                // limit, which recolours the row.
                item.MaxVolumeSize = MAX_VOLUME_SIZE;

                item.IsDestination = controller.IsVolumeTheBackupDestination(details);
                volumeItems.Add(item);

                item.Checked = controller.IsVolumeSelected(details);
            }

            // Suppresses redrawing while the list is cleared and refilled.
            volumesListView.BeginUpdate();

            volumesListView.Items.Clear();
            volumesListView.Items.AddRange(volumeItems.ToArray());

            if (volumesListView.Items.Count > 0)
            {
                // Selecting the first row raises SelectedIndexChanged, which shows that volume in
                // the details control.
                volumesListView.Items[0].Selected = true;
            }

            // Runs after the rows are in the list so that SetForceSelected's Checked changes go
            // through the list's ItemCheck handler, which keeps forced rows checked.
            UpdateForceSelected();
            UpdateRequiredVolumes();
            SetTotalSize();

            volumesListView.EndUpdate();

            base.LoadMe();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.volumesListView = new System.Windows.Forms.ListView();
            this.volumeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.usedColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.freeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.volumeDetailsControl2 = new WelmeVio.IO.Controls.VolumeDetailsControl();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.volumeSelectionPanel = new System.Windows.Forms.Panel();
            this.totalSizeValueLabel = new System.Windows.Forms.Label();
            this.totalSizeLabel = new System.Windows.Forms.Label();
            this.selectAllButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.requiredVolumesDescriptionLabel = new System.Windows.Forms.Label();
            this.requiredVolumesLabel = new WelmeVio.Windows.Forms.Components.StringListLabel(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.volumeSelectionPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // volumesListView
            // 
            this.volumesListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.volumesListView.BackColor = System.Drawing.SystemColors.Window;
            this.volumesListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.volumesListView.CheckBoxes = true;
            this.volumesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.volumeColumnHeader,
            this.sizeColumnHeader,
            this.usedColumnHeader,
            this.freeColumnHeader});
            this.volumesListView.FullRowSelect = true;
            this.volumesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.volumesListView.Location = new System.Drawing.Point(0, 0);
            this.volumesListView.MultiSelect = false;
            this.volumesListView.Name = "volumesListView";
            this.volumesListView.Size = new System.Drawing.Size(562, 172);
            this.volumesListView.TabIndex = 0;
            this.volumesListView.UseCompatibleStateImageBehavior = false;
            this.volumesListView.View = System.Windows.Forms.View.Details;
            this.volumesListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView1_ItemChecked);
            this.volumesListView.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.volumesListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.volumesListView_ItemCheck);
            // 
            // volumeColumnHeader
            // 
            this.volumeColumnHeader.Text = "Volume";
            this.volumeColumnHeader.Width = 173;
            // 
            // sizeColumnHeader
            // 
            this.sizeColumnHeader.Text = "Size";
            this.sizeColumnHeader.Width = 94;
            // 
            // usedColumnHeader
            // 
            this.usedColumnHeader.Text = "Used";
            this.usedColumnHeader.Width = 90;
            // 
            // freeColumnHeader
            // 
            this.freeColumnHeader.Text = "Free";
            this.freeColumnHeader.Width = 204;
            // 
            // volumeDetailsControl2
            // 
            this.volumeDetailsControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.volumeDetailsControl2.Location = new System.Drawing.Point(0, 0);
            this.volumeDetailsControl2.MaximumSize = new System.Drawing.Size(0, 275);
            this.volumeDetailsControl2.Name = "volumeDetailsControl2";
            this.volumeDetailsControl2.Size = new System.Drawing.Size(565, 159);
            this.volumeDetailsControl2.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Location = new System.Drawing.Point(15, 40);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.volumeSelectionPanel);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.volumeDetailsControl2);
            this.splitContainer1.Size = new System.Drawing.Size(565, 360);
            this.splitContainer1.SplitterDistance = 197;
            this.splitContainer1.TabIndex = 2;
            // 
            // volumeSelectionPanel
            // 
            this.volumeSelectionPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.volumeSelectionPanel.Controls.Add(this.totalSizeValueLabel);
            this.volumeSelectionPanel.Controls.Add(this.totalSizeLabel);
            this.volumeSelectionPanel.Controls.Add(this.volumesListView);
            this.volumeSelectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.volumeSelectionPanel.Location = new System.Drawing.Point(0, 0);
            this.volumeSelectionPanel.Name = "volumeSelectionPanel";
            this.volumeSelectionPanel.Size = new System.Drawing.Size(565, 197);
            this.volumeSelectionPanel.TabIndex = 3;
            // 
            // totalSizeValueLabel
            // 
            this.totalSizeValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.totalSizeValueLabel.AutoSize = true;
            this.totalSizeValueLabel.Location = new System.Drawing.Point(45, 177);
            this.totalSizeValueLabel.Name = "totalSizeValueLabel";
            this.totalSizeValueLabel.Size = new System.Drawing.Size(0, 13);
            this.totalSizeValueLabel.TabIndex = 3;
            // 
            // totalSizeLabel
            // 
            this.totalSizeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.totalSizeLabel.AutoSize = true;
            this.totalSizeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.totalSizeLabel.Location = new System.Drawing.Point(5, 177);
            this.totalSizeLabel.Name = "totalSizeLabel";
            this.totalSizeLabel.Size = new System.Drawing.Size(35, 13);
            this.totalSizeLabel.TabIndex = 3;
            this.totalSizeLabel.Text = "Total:";
            // 
            // selectAllButton
            // 
            this.selectAllButton.AutoSize = true;
            this.selectAllButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.selectAllButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.selectAllButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.selectAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectAllButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.selectAllButton.Location = new System.Drawing.Point(0, 3);
            this.selectAllButton.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(71, 25);
            this.selectAllButton.TabIndex = 3;
            this.selectAllButton.Text = "Select all";
            this.selectAllButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.selectAllButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.selectAllButton);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(15, 5);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(565, 30);
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(77, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(269, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "(Click to select all volumes and applications for backup)";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesDescriptionLabel);
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesLabel);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(15, 400);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(565, 25);
            this.flowLayoutPanel2.TabIndex = 5;
            // 
            // requiredVolumesDescriptionLabel
            // 
            this.requiredVolumesDescriptionLabel.AutoSize = true;
            this.requiredVolumesDescriptionLabel.Location = new System.Drawing.Point(3, 0);
            this.requiredVolumesDescriptionLabel.Name = "requiredVolumesDescriptionLabel";
            this.requiredVolumesDescriptionLabel.Size = new System.Drawing.Size(276, 13);
            this.requiredVolumesDescriptionLabel.TabIndex = 0;
            this.requiredVolumesDescriptionLabel.Text = "These drives are required by your selected applications:";
            this.requiredVolumesDescriptionLabel.Visible = false;
            // 
            // requiredVolumesLabel
            // 
            this.requiredVolumesLabel.AutoSize = true;
            this.requiredVolumesLabel.Delimiter = ", ";
            this.requiredVolumesLabel.ForeColor = System.Drawing.Color.Brown;
            this.requiredVolumesLabel.Location = new System.Drawing.Point(285, 0);
            this.requiredVolumesLabel.Name = "requiredVolumesLabel";
            this.requiredVolumesLabel.Size = new System.Drawing.Size(0, 13);
            this.requiredVolumesLabel.TabIndex = 1;
            this.requiredVolumesLabel.Visible = false;
            // 
            // VolumePicker
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.splitContainer1);
            this.Name = "VolumePicker";
            this.Padding = new System.Windows.Forms.Padding(15, 10, 15, 0);
            this.Size = new System.Drawing.Size(597, 461);
            this.Load += new System.EventHandler(this.VolumePicker_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.volumeSelectionPanel.ResumeLayout(false);
            this.volumeSelectionPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        void controller_SystemSelectionsChanged(object sender, EventArgs e)
        {
            UpdateForceSelected();
            UpdateRequiredVolumes();
        }

        #endregion

        /// <summary>
        /// Runs after a check change has been accepted by volumesListView_ItemCheck and copies it
        /// into the controller. The cast fails for any other row type, and the handler then throws.
        /// </summary>
        private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            VolumeDetailsListViewItem item = e.Item as VolumeDetailsListViewItem;

            if (item == null)
            {
                throw new ApplicationException("Volume picker list contains an item that isn't a VolumeDetailsListViewItem");
            }

            // Asks only when checking, only until the user has accepted once, and only for rows
            // whose used space exceeds MAX_VOLUME_SIZE.
            if (e.Item.Checked && !volumeTooLargeWarningOkd && item.Details.usedSpace > MAX_VOLUME_SIZE)
            {
                using (VolumeTooLargeConfirmationForm confirmationForm = new VolumeTooLargeConfirmationForm())
                {
                    if (confirmationForm.ShowDialog() == DialogResult.OK)
                    {
                        volumeTooLargeWarningOkd = true;
                    }
                    else
                    {
                        // The handler is detached while the check is undone so that unchecking
                        // does not re-enter this method and remove a selection that was never
                        // added.
                        volumesListView.ItemChecked -= listView1_ItemChecked;
                        e.Item.Checked = false;
                        volumesListView.ItemChecked += listView1_ItemChecked;

                        return;
                    }
                }
            }

            // Detaching the controller's event here means that if Add or Remove raises
            // VolumeSelectionsChanged, LoadMe will not rebuild the list in the middle of handling
            // this check.
            controller.VolumeSelectionsChanged -= controller_VolumeSelectionsChanged;

            if (e.Item.Checked)
            {
                controller.AddVolumeSelection(item.Details);
            }
            else
            {
                controller.RemoveSelection(item.Details);
            }

            controller.VolumeSelectionsChanged += controller_VolumeSelectionsChanged;

            SetTotalSize();

            // Only changes made after Load are reported through HasChanged.
            if (!hasChangedLocked)
            {
                HasChanged = true;
            }

            UpdateRequiredVolumes();
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With MultiSelect off, the list has at most one selected row; during a change of
            // selection the count can briefly be zero, and the details stay as they were.
            if (volumesListView.SelectedItems.Count == 0)
            {
                return;
            }

            VolumeDetailsListViewItem item = volumesListView.SelectedItems[0] as VolumeDetailsListViewItem;

            if (item != null)
            {
                volumeDetailsControl2.Details = item.Details;
            }
        }

        private void VolumePicker_Load(object sender, EventArgs e)
        {
            hasChangedLocked = false;
        }

        void controller_VolumeSelectionsChanged(object sender, EventArgs e)
        {
            LoadMe();
        }

        void controller_DirectoryPickerSelectionsChanged(object sender, EventArgs e)
        {
            UpdateRequiredVolumes();
        }

        /// <summary>
        /// The controller fills both lists. Only the forced list is used: the description and the
        /// value label are shown only when it has entries, and its entries are joined by the
        /// label's ", " delimiter.
        /// </summary>
        private void UpdateRequiredVolumes()
        {
            List<string> forcedSelectedVolumes;
            List<string> allVolumesIncludedChildrenOf;

            controller.GetRequiredVolumesForSelections(out allVolumesIncludedChildrenOf, out forcedSelectedVolumes);

            requiredVolumesLabel.Visible = requiredVolumesDescriptionLabel.Visible = forcedSelectedVolumes.Count > 0;
            requiredVolumesLabel.SetText(forcedSelectedVolumes);
        }

        private void controller_BackupDestinatonChanged(object sender, EventArgs e)
        {
            // Unchecking a row that is now the destination raises the list's check events, so
            // listView1_ItemChecked also removes it from the controller's selections.
            foreach (VolumeDetailsListViewItem item in volumesListView.Items)
            {
                item.IsDestination = controller.IsVolumeTheBackupDestination(item.Details);

                if (item.IsDestination)
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Runs before a check change takes effect and can replace the new value. Destination rows
        /// and rows that are not server file systems are forced to unchecked. The forced-selection
        /// test runs second, so a row that is both forced and destination stays checked.
        /// </summary>
        private void volumesListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            VolumeDetailsListViewItem item = volumesListView.Items[e.Index] as VolumeDetailsListViewItem;

            if (item != null)
            {
                if (item.IsDestination || !item.IsServerFileSystem)
                {
                    e.NewValue = CheckState.Unchecked;
                }

                if (item.IsForceSelected)
                {
                    e.NewValue = CheckState.Checked;
                }
            }
        }

        /// <summary>
        /// Checking each row still goes through the ItemCheck handler, so destination and other
        /// vetoed rows stay unchecked, and the oversize warning may appear.
        /// </summary>
        private void selectAllButton_Click(object sender, EventArgs e)
        {
            volumesListView.BeginUpdate();

            foreach (ListViewItem item in volumesListView.Items)
            {
                item.Checked = true;
            }

            controller.SelectAllDirectoryPickerNodes();

            volumesListView.EndUpdate();

            controller.ApplicationsTabFoundByUser = true;
        }

        private class PathContainer : WelmeVio.Traverser.BackupSelections.IPathContainer
        {
            private List<WelmeVio.Traverser.Path> paths;

            public PathContainer(List<WelmeVio.Traverser.Path> paths)
            {
                this.paths = paths;
            }

            /// <summary>
            /// Returns true when any stored path contains the argument, and false for an empty
            /// list.
            /// </summary>
            public bool Includes(WelmeVio.Traverser.Path path)
            {
                foreach (WelmeVio.Traverser.Path containedPath in paths)
                {
                    if (containedPath.Contains(path))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
