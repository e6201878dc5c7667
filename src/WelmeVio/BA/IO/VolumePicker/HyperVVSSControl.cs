/*
 * Implements a Windows Forms setting panel for turning the Hyper-V VSS writer on or off for a
 * backup selection, and lists Hyper-V components that need volumes the user has not selected.
 * Writer metadata lives in static fields shared by every instance. The constructor fills them if
 * the VSS metadata cache is already complete; otherwise it waits for MetadataCacheCompleted, then
 * fills them, shows the checkbox, hides the searching indicator and raises MetaDataRetrieved.
 * Setup must run before LoadMe, SaveMe or the select-all button, because it stores the
 * VssSelections and, through Update, the selected volumes. The select-all button gathers the
 * missing drive letters and hands them to DriveSelected listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Traverser.BackupSelections;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Globalization;
using System.Linq;

namespace WelmeVio.BA.IO.VolumePicker
{
    public class HyperVVSSControl : SettingContainer
    {
        private PictureBox searchingPictureBox;
        private Label searchingLabel;
        private VssSelections selections;
        /// <summary>
        /// Backs SelectAllButtonVisible and is also read by SetCheckBoxVisible, so the button stays
        /// hidden whenever this is false, even after the checkbox appears.
        /// </summary>
        private bool selectAllButtonVisible = true;
        [DefaultValue(true)]
        public bool SelectAllButtonVisible
        {
            get
            {
               return selectAllButtonVisible;
            }
            // Uses the same margin rule as SetCheckBoxVisible: the checkbox gets a right margin of
            // 150 when the button is hidden and 3 when it shows.
            set
            {
                selectAllButtonVisible = value;
                selectHyperVFilesButton.Visible = value;
                if (value == false)
                {
                    checkBox1.Margin = new Padding(3, 6, 150, 3);
                }
                else
                {
                    checkBox1.Margin = new Padding(3, 6, 3, 3);
                }
            }
        }
        private static object lockBool = false;
        private VerticalAutoResizeProvider verticalAutoResizeProvider1;
        private CortexButton selectHyperVFilesButton;
        /// <summary>
        /// Three states shared by all instances: null means the metadata cache has not been read
        /// yet and the searching indicator shows, true means a Hyper-V writer exists, and false
        /// means none was found.
        /// </summary>
        private static bool? hasWriterMetadata = null;
        /// <summary>
        /// Stays null until a writer's metadata is read; Setup treats null as an empty list.
        /// </summary>
        private static List<WriterMetadata> hyperVMetadata = null;
        private CheckBox checkBox1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Static event raised with a null sender after the cache-completion handler has filled the
        /// shared metadata fields.
        /// </summary>
        public static event EventHandler MetaDataRetrieved;

        private static void OnMetaDataRetrieved()
        {
            if (MetaDataRetrieved != null)
            {
                MetaDataRetrieved(null, new EventArgs());
            }
        }

        private Label label1;
        private Label hyperVFileListLabel;
        private ListView hyperVFileList;
        private ColumnHeader HyperVNameColumn;
        private Label hyperVFileListWarningLabel;
        private CortexButton hyperVFileListDetailsButton;

        public static bool? HasWriterMetadata
        {
            get
            {
                return hasWriterMetadata;
            }
        }
        [TargetedLocalizedSetting(new string[] { "checkBox1", "Text" })]
        protected static string lsCheckBox1Text = "Activate Hyper-V VSS Writer";
        [TargetedLocalizedSetting(new string[] { "label1", "Text" })]
        protected static string lsLabel1Text = "activating the writer will allow you to correctly back up Hyper-V servers, but will take extra time.";
        [TargetedLocalizedSetting(new string[] { "hyperVFileListLabel", "Text" })]
        protected static string lsHyperVFileListLabelText = @"The following Hyper-V machines are powered on and registered for backup with VSS";
        [TargetedLocalizedSetting(new string[] { "HyperVNameColumn", "Text" })]
        protected static string lsHyperVNameColumnText = "Hyper-V server";
        [TargetedLocalizedSetting(new string[] { "HyperVRequiresVolumeColumnHeader", "Text" })]
        protected static string lsHyperVRequiresVolumeColumnHeaderText = "Requires volume";
        [TargetedLocalizedSetting(new string[] { "hyperVFileListWarningLabel", "Text" })]
        protected static string lsHyperVFileListWarningLabelText = "This Hyper-V machine has files on volumes that aren't selected for backup.  Select a machine and click 'Details' for more information.";
        [TargetedLocalizedSetting(new string[] { "searchingLabel", "Text" })]
        private static string lsSearchingLabelText = "Searching for Hyper-V guests... Please wait...";
        [TargetedLocalizedSetting(new string[] { "selectHyperVFilesButton", "Text" })]
        private static string lsSelectHyperVFilesButtonText = "Select all Hyper-V files";
        /// <summary>
        /// Setting this runs checkBox1_CheckedChanged when the value changes, and that handler
        /// forces the box back to false while metadata is still null.
        /// </summary>
        public bool WriterActivated
        {
            get
            {
                return checkBox1.Checked;
            }
            set
            {
                checkBox1.Checked = value;
            }
        }

        /// <summary>
        /// The completion handler is subscribed before the completeness check, so metadata is
        /// picked up either here at once or later when the event fires.
        /// </summary>
        public HyperVVSSControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(HyperVVSSControl));

            this.hyperVFileList.ListViewItemSorter = new HyperVListViewItemComparer();

            VssApplicationSupport.MetadataCacheCompleted +=
                new EventHandler(VssApplicationSupport_MetadataCacheCompleted);
            if (VssApplicationSupport.IsMetadataCacheComplete)
            {
                FetchHyperVData();
            }

            // While metadata is null, only the searching indicator is shown; once any value has
            // been read, the checkbox and its label are shown instead.
            SetCheckBoxVisible(hasWriterMetadata != null);
            SetSearchingVisible(hasWriterMetadata == null);
            
        }

        /// <summary>
        /// Builds one row per top-level component of every Hyper-V writer. For example, writers
        /// with 3 and 1 top-level components give 4 rows. The rows replace the list contents inside
        /// one BeginUpdate/EndUpdate, and Update then applies the volume state and sorts.
        /// </summary>
        public void Setup(IPathContainer selectedVolumes, VssSelections selections)
        {
            this.selections = selections;
            ArrayList lvis = new ArrayList();

            foreach (WriterMetadata metadata in hyperVMetadata ?? new List<WriterMetadata>())
            {
                foreach (WriterMetadata.Component compo in metadata.TopLevelComponents)
                {
                    HyperVListViewItem lvi = new HyperVListViewItem(compo, selectedVolumes);
                    lvis.Add( new HyperVListViewItem(compo, selectedVolumes) );
                }
            }

            this.hyperVFileList.BeginUpdate();
            this.hyperVFileList.Items.Clear();
            this.hyperVFileList.Items.AddRange((ListViewItem[])lvis.ToArray(typeof(ListViewItem)));
            this.Update(selectedVolumes);
            this.hyperVFileList.EndUpdate();

        }

        /// <summary>
        /// Refreshes every row against the stored selectedVolumes and returns false if any row
        /// lacks a volume. It does not stop at the first miss, so every row is refreshed. An empty
        /// list returns true.
        /// </summary>
        private bool AllVolumesSelected()
        {   
            bool allSelected = true;
            foreach (HyperVListViewItem item in hyperVFileList.Items)
            {
                item.Update(selectedVolumes);
                if (!item.AllVolumesSelected)
                {
                    allSelected = false;
                }
            }
            return allSelected;
        }

        /// <summary>
        /// The field is stored first because AllVolumesSelected reads it rather than the parameter.
        /// The select-all button is enabled only while some row lacks a volume.
        /// </summary>
        public void Update(IPathContainer selectedVolumes)
        {
            this.selectedVolumes = selectedVolumes;
            foreach (HyperVListViewItem item in hyperVFileList.Items)
            {    
                item.Update(selectedVolumes);
            }

            selectHyperVFilesButton.Enabled = !AllVolumesSelected();

            // The warning appears only while the writer is checked and at least one row lacks a
            // volume.
            hyperVFileListWarningLabel.Visible = checkBox1.Checked && GetWarningLabelVisible();

            // Sorting uses the HyperVListViewItemComparer set in the constructor.
            hyperVFileList.Sort();
        }

        /// <summary>
        /// Runs only when a writer was found, and it reads selections, so Setup must have run
        /// first. Changing Checked here fires checkBox1_CheckedChanged, which sets HasChanged
        /// before base.LoadMe runs.
        /// </summary>
        public override void LoadMe()
        {
            if (HasWriterMetadata == true)
            {
                checkBox1.Checked = selections.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV);
                base.LoadMe();
            }
        }

        /// <summary>
        /// The writer selection is written only when a writer exists, but base.SaveMe always runs.
        /// </summary>
        public override void SaveMe()
        {
            if (HasWriterMetadata == true)
            {
                if (checkBox1.Checked == true)
                {
                    selections.AddWriter(VssApplicationSupport.WriterGuids.HyperV);
                }
                else
                {
                    selections.RemoveWriter(VssApplicationSupport.WriterGuids.HyperV);
                }
            }
            base.SaveMe();
        }

        /// <summary>
        /// Does nothing until the cache is complete. The metadata list is filled only when a writer
        /// exists; otherwise it keeps its earlier value, which is null on first use.
        /// </summary>
        private void FetchHyperVData()
        {
            if (!VssApplicationSupport.IsMetadataCacheComplete)
            {
                return;
            }
            hasWriterMetadata = VssApplicationSupport.HasHyperVWriter;
            if (hasWriterMetadata == true)
            {
                hyperVMetadata = new List<WriterMetadata>(VssApplicationSupport.GetHyperVWriters());
            }
        }

        /// <summary>
        /// Unlike AllVolumesSelected, this does not refresh the rows; it relies on the state from
        /// the last Update. An empty list gives false.
        /// </summary>
        private bool GetWarningLabelVisible()
        {
            foreach (HyperVListViewItem item in hyperVFileList.Items)
            {
                if (!item.AllVolumesSelected)
                {
                    return true;
                }
            }
            return false;
        }
        
        

        public event EventHandler<HyperVDriveSelectedEventArgs> DriveSelected;

        private void OnDrivesSelected(params string[] drives)
        {
            if (DriveSelected != null)
            {
                DriveSelected(this, new HyperVDriveSelectedEventArgs(drives));
            }
        }

        private FlowLayoutPanel flowLayoutPanel1;
        private Panel hyperVDetailsPanel;


        /// <summary>
        /// Layout is suspended so the flow panel repositions its children once for both visibility
        /// changes.
        /// </summary>
        private void SetSearchingVisible(bool visible)
        {
            flowLayoutPanel1.SuspendLayout();
            searchingLabel.Visible = searchingPictureBox.Visible = visible;
            flowLayoutPanel1.ResumeLayout();
        }

        /// <summary>
        /// The button is shown only when both this call and SelectAllButtonVisible allow it. The
        /// checkbox's right margin becomes 150 when the button is hidden and 3 when it shows.
        /// </summary>
        private void SetCheckBoxVisible(bool visible)
        {
            flowLayoutPanel1.SuspendLayout();
            checkBox1.Visible = visible;
            selectHyperVFilesButton.Visible = visible && selectAllButtonVisible;
            if (selectHyperVFilesButton.Visible == false)
            {
                checkBox1.Margin = new Padding(3, 6, 150, 3);
            }
            else
            {
                checkBox1.Margin = new Padding(3, 6, 3, 3);
            }
            label1.Visible = visible;
            checkBox1.BringToFront();
            flowLayoutPanel1.ResumeLayout();
        }

        /// <summary>
        /// Unsubscribes first so this instance handles the event only once. It then updates the
        /// shared state and raises the static event so other listeners learn the metadata is ready.
        /// </summary>
        private void VssApplicationSupport_MetadataCacheCompleted(object sender, EventArgs e)
        {
            VssApplicationSupport.MetadataCacheCompleted -=
                new EventHandler(VssApplicationSupport_MetadataCacheCompleted);

            hasWriterMetadata = VssApplicationSupport.HasHyperVWriter;
            // Here only a found writer shows the checkbox; false keeps it hidden.
            SetCheckBoxVisible(hasWriterMetadata == true);
            SetSearchingVisible(false);

            // Unlike FetchHyperVData, this fills the list even when no writer was reported.
            hyperVMetadata = new List<WriterMetadata>(VssApplicationSupport.GetHyperVWriters());

            OnMetaDataRetrieved();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ShowSelectedDetails();
        }

        /// <summary>
        /// The list has MultiSelect off, so at most one row is selected. Its dialog is shown from
        /// both the Details button and a double-click.
        /// </summary>
        private void ShowSelectedDetails()
        {
            if (hyperVFileList.SelectedItems.Count > 0)
            {
                (hyperVFileList.SelectedItems[0] as HyperVListViewItem).ShowDialog();
            }
        }

        /// <summary>
        /// The flow panel grows and shrinks with its visible children, and the control's height
        /// follows it.
        /// </summary>
        private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            this.Height = flowLayoutPanel1.Height;
        }

        /// <summary>
        /// While metadata is null, the box is forced back to false. That second CheckedChanged sees
        /// false and settles without looping. Otherwise the list, its label and the details panel
        /// follow the checkbox, and the change is marked.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (hasWriterMetadata == null)
            {
                checkBox1.Checked = false;
            }
            else
            {
                hyperVFileList.Visible = hyperVDetailsPanel.Visible = hyperVFileListLabel.Visible =
                    checkBox1.Checked;
                hyperVFileListWarningLabel.Visible = GetWarningLabelVisible() && checkBox1.Checked;
                this.HasChanged = true;
            }
        }

        private void hyperVFileList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowSelectedDetails();
        }

        /// <summary>
        /// Details is enabled only while a row is selected.
        /// </summary>
        private void hyperVFileList_SelectedIndexChanged(object sender, EventArgs e)
        {
            hyperVFileListDetailsButton.Enabled = hyperVFileList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The warning label resizes vertically through verticalAutoResizeProvider1, and the panel
        /// holding it and the Details button tracks that height.
        /// </summary>
        private void hyperVFileListWarningLabel_SizeChanged(object sender, EventArgs e)
        {
            hyperVDetailsPanel.Height = hyperVFileListWarningLabel.Height;
        }

        private ColumnHeader HyperVRequiresVolumeColumnHeader;
        /// <summary>
        /// Set only by Update, and read by AllVolumesSelected and the select-all click.
        /// </summary>
        private WelmeVio.Traverser.BackupSelections.IPathContainer selectedVolumes;

        [TargetedLocalizedSetting(new string[] { "hyperVFileListDetailsButton", "Text" })]
        protected static string lsHyperVFileListDetailsButtonText = "&Details";
        /// <summary>
        /// Checks the writer box, which also reveals the list. It then collects each required
        /// letter once from the rows lacking volumes. For example, rows needing {C, D} and {D, E}
        /// give C, D, E, which are passed to DriveSelected listeners.
        /// </summary>
        private void selectHyperVFilesButton_Click(object sender, EventArgs e)
        {
            selectHyperVFilesButton.Enabled = false;
            checkBox1.Checked = true;
            ArrayList lettersToSelect = new ArrayList();
            foreach (HyperVListViewItem item in hyperVFileList.Items)
            {
                if (!item.AllVolumesSelected)
                {
                    foreach (string letter in item.VolumesRequired)
                    {
                        if (!lettersToSelect.Contains(letter))
                        {
                            lettersToSelect.Add(letter);
                        }
                    }
                }
            }
            OnDrivesSelected((string[])lettersToSelect.ToArray(typeof(string)));
            // Re-enabled only if some row still lacks a volume after the listeners have run,
            // judged against the stored selectedVolumes.
            selectHyperVFilesButton.Enabled = !AllVolumesSelected();

        }

        /// <summary>
        /// Disposes the designer component container when disposing, then defers to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.hyperVFileListLabel = new System.Windows.Forms.Label();
            this.hyperVFileList = new System.Windows.Forms.ListView();
            this.HyperVNameColumn = new System.Windows.Forms.ColumnHeader();
            this.HyperVRequiresVolumeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.hyperVFileListWarningLabel = new System.Windows.Forms.Label();
            this.hyperVFileListDetailsButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.searchingPictureBox = new System.Windows.Forms.PictureBox();
            this.searchingLabel = new System.Windows.Forms.Label();
            this.selectHyperVFilesButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.hyperVDetailsPanel = new System.Windows.Forms.Panel();
            this.verticalAutoResizeProvider1 = new WelmeVio.Windows.Forms.Components.VerticalAutoResizeProvider();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchingPictureBox)).BeginInit();
            this.hyperVDetailsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(258, 6);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(162, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Activate Hyper-V VSS Writer";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.checkBox1, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.checkBox1, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.checkBox1, 0);
            this.checkBox1.Visible = false;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label1, true);
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(3, 54);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(468, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "activating the writer will allow you to correctly back up Hyper-V servers, but wi" +
    "ll take extra time.";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.label1, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.label1, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.label1, 0);
            this.label1.Visible = false;
            // 
            // hyperVFileListLabel
            // 
            this.hyperVFileListLabel.AutoSize = true;
            this.hyperVFileListLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hyperVFileListLabel.ForeColor = System.Drawing.Color.Black;
            this.hyperVFileListLabel.Location = new System.Drawing.Point(3, 73);
            this.hyperVFileListLabel.Name = "hyperVFileListLabel";
            this.hyperVFileListLabel.Size = new System.Drawing.Size(409, 13);
            this.hyperVFileListLabel.TabIndex = 2;
            this.hyperVFileListLabel.Text = "The following Hyper-V machines are powered on and registered for backup with VSS";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.hyperVFileListLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.hyperVFileListLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.hyperVFileListLabel, 0);
            this.hyperVFileListLabel.Visible = false;
            // 
            // hyperVFileList
            // 
            this.hyperVFileList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hyperVFileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.HyperVNameColumn,
            this.HyperVRequiresVolumeColumnHeader});
            this.hyperVFileList.FullRowSelect = true;
            this.hyperVFileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.hyperVFileList.Location = new System.Drawing.Point(3, 89);
            this.hyperVFileList.MinimumSize = new System.Drawing.Size(0, 60);
            this.hyperVFileList.MultiSelect = false;
            this.hyperVFileList.Name = "hyperVFileList";
            this.hyperVFileList.ShowGroups = false;
            this.hyperVFileList.Size = new System.Drawing.Size(530, 60);
            this.hyperVFileList.TabIndex = 3;
            this.hyperVFileList.UseCompatibleStateImageBehavior = false;
            this.hyperVFileList.View = System.Windows.Forms.View.Details;
            this.hyperVFileList.Visible = false;
            this.hyperVFileList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.hyperVFileList_MouseDoubleClick);
            this.hyperVFileList.SelectedIndexChanged += new System.EventHandler(this.hyperVFileList_SelectedIndexChanged);
            // 
            // HyperVNameColumn
            // 
            this.HyperVNameColumn.Text = "Hyper-V server";
            this.HyperVNameColumn.Width = 300;
            // 
            // HyperVRequiresVolumeColumnHeader
            // 
            this.HyperVRequiresVolumeColumnHeader.Text = "Requires volume";
            // 
            // hyperVFileListWarningLabel
            // 
            this.hyperVFileListWarningLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hyperVFileListWarningLabel.ForeColor = System.Drawing.Color.Brown;
            this.hyperVFileListWarningLabel.Location = new System.Drawing.Point(3, 3);
            this.hyperVFileListWarningLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this.hyperVFileListWarningLabel.MaximumSize = new System.Drawing.Size(445, 0);
            this.hyperVFileListWarningLabel.Name = "hyperVFileListWarningLabel";
            this.hyperVFileListWarningLabel.Size = new System.Drawing.Size(442, 37);
            this.hyperVFileListWarningLabel.TabIndex = 4;
            this.hyperVFileListWarningLabel.Text = "This Hyper-V machine has files on volumes that aren\'t selected for backup.  Select" +
    " a machine and click \'Details\' for more information.";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.hyperVFileListWarningLabel, true);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.hyperVFileListWarningLabel, 10);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.hyperVFileListWarningLabel, 0);
            this.hyperVFileListWarningLabel.Visible = false;
            this.hyperVFileListWarningLabel.SizeChanged += new System.EventHandler(this.hyperVFileListWarningLabel_SizeChanged);
            // 
            // hyperVFileListDetailsButton
            // 
            this.hyperVFileListDetailsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.hyperVFileListDetailsButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.hyperVFileListDetailsButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.hyperVFileListDetailsButton.Enabled = false;
            this.hyperVFileListDetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.hyperVFileListDetailsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hyperVFileListDetailsButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.hyperVFileListDetailsButton.Location = new System.Drawing.Point(451, 4);
            this.hyperVFileListDetailsButton.Margin = new System.Windows.Forms.Padding(23, 3, 3, 3);
            this.hyperVFileListDetailsButton.Name = "hyperVFileListDetailsButton";
            this.hyperVFileListDetailsButton.Size = new System.Drawing.Size(75, 23);
            this.hyperVFileListDetailsButton.TabIndex = 5;
            this.hyperVFileListDetailsButton.Text = "&Details";
            this.hyperVFileListDetailsButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.hyperVFileListDetailsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.hyperVFileListDetailsButton.UseVisualStyleBackColor = true;
            this.hyperVFileListDetailsButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.searchingPictureBox);
            this.flowLayoutPanel1.Controls.Add(this.searchingLabel);
            this.flowLayoutPanel1.Controls.Add(this.checkBox1);
            this.flowLayoutPanel1.Controls.Add(this.selectHyperVFilesButton);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.hyperVFileListLabel);
            this.flowLayoutPanel1.Controls.Add(this.hyperVFileList);
            this.flowLayoutPanel1.Controls.Add(this.hyperVDetailsPanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(7, 2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(536, 204);
            this.flowLayoutPanel1.TabIndex = 6;
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // searchingPictureBox
            // 
            this.searchingPictureBox.Image = global::WelmeVio.BA.Properties.Resources.loading;
            this.searchingPictureBox.InitialImage = null;
            this.searchingPictureBox.Location = new System.Drawing.Point(3, 0);
            this.searchingPictureBox.Margin = new System.Windows.Forms.Padding(3, 0, 0, 3);
            this.searchingPictureBox.Name = "searchingPictureBox";
            this.searchingPictureBox.Size = new System.Drawing.Size(20, 20);
            this.searchingPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.searchingPictureBox.TabIndex = 8;
            this.searchingPictureBox.TabStop = false;
            // 
            // searchingLabel
            // 
            this.searchingLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.searchingLabel.AutoSize = true;
            this.searchingLabel.Location = new System.Drawing.Point(23, 6);
            this.searchingLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.searchingLabel.Name = "searchingLabel";
            this.searchingLabel.Size = new System.Drawing.Size(229, 13);
            this.searchingLabel.TabIndex = 9;
            this.searchingLabel.Text = "Searching for Hyper-V guests... Please wait...";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.searchingLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.searchingLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.searchingLabel, 0);
            // 
            // selectHyperVFilesButton
            // 
            this.selectHyperVFilesButton.AutoSize = true;
            this.selectHyperVFilesButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.selectHyperVFilesButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.selectHyperVFilesButton.Enabled = false;
            this.selectHyperVFilesButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.selectHyperVFilesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectHyperVFilesButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.selectHyperVFilesButton.Location = new System.Drawing.Point(3, 28);
            this.selectHyperVFilesButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.selectHyperVFilesButton.Name = "selectHyperVFilesButton";
            this.selectHyperVFilesButton.Size = new System.Drawing.Size(139, 23);
            this.selectHyperVFilesButton.TabIndex = 7;
            this.selectHyperVFilesButton.Text = "Select all Hyper-V files";
            this.selectHyperVFilesButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.selectHyperVFilesButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.selectHyperVFilesButton.UseVisualStyleBackColor = true;
            this.selectHyperVFilesButton.Visible = false;
            this.selectHyperVFilesButton.Click += new System.EventHandler(this.selectHyperVFilesButton_Click);
            // 
            // hyperVDetailsPanel
            // 
            this.hyperVDetailsPanel.Controls.Add(this.hyperVFileListWarningLabel);
            this.hyperVDetailsPanel.Controls.Add(this.hyperVFileListDetailsButton);
            this.hyperVDetailsPanel.Location = new System.Drawing.Point(3, 152);
            this.hyperVDetailsPanel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this.hyperVDetailsPanel.Name = "hyperVDetailsPanel";
            this.hyperVDetailsPanel.Size = new System.Drawing.Size(530, 46);
            this.hyperVDetailsPanel.TabIndex = 6;
            this.hyperVDetailsPanel.Visible = false;
            // 
            // HyperVVSSControl
            // 
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "HyperVVSSControl";
            this.Size = new System.Drawing.Size(543, 209);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchingPictureBox)).EndInit();
            this.hyperVDetailsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
