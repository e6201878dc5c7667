/*
 * Shows which volumes the current VSS writer selections need, split into those already selected
 * and those still missing, and offers buttons to add the missing ones or to select everything.
 * Once a VolumePickerController is assigned, the control asks it for both lists through
 * GetRequiredVolumesForSelections. It asks again whenever the controller reports a volume or
 * directory-picker selection change. The missing list is kept in a field so the button handlers
 * can pass it back through AddVolumeSelection. Controller must be set before any update or button
 * click, since every one of those paths dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// A SettingsContainer that displays the volumes required for the current VSS Writer selections.
    /// </summary>
    public class VolumePickerVssWriterCrossControl : WelmeVio.Windows.Forms.Components.SettingContainer
    {
        private TableLayoutPanel tableLayoutPanel1;
        private Label descriptionLabel;
        /// <summary>
        /// Lists the needed volumes that are already selected, in green, joined with ", " as set in
        /// InitializeComponent.
        /// </summary>
        private WelmeVio.Windows.Forms.Components.StringListLabel requiredVolumesSelectedLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton requiredVolumesSelectButton;
        private WelmeVio.Windows.Forms.Components.CortexButton selectAllButton;
        private Label requiredVolumesHeadingLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label selectAllHeadingLabel;
        private Label selectAllDescriptionLabel;
        private FlowLayoutPanel flowLayoutPanel2;
        /// <summary>
        /// Lists the needed volumes that are not yet selected, in brown, with the same ", "
        /// delimiter.
        /// </summary>
        private WelmeVio.Windows.Forms.Components.StringListLabel requiredVolumesNotSelectedLabel;
        private Label requiredVolumesNotSelectedDescriptionLabel;

        /// <summary>
        /// Each TargetedLocalizedSetting pairs a default text with the control and property it is
        /// meant for, and LocalizeControl in the constructor applies these. The defaults repeat the
        /// texts assigned in InitializeComponent, so the two should change together.
        /// </summary>
        [TargetedLocalizedSetting("requiredVolumesNotSelectedDescriptionLabel", "Text")]
        private static string lsRequiredVolumesNotSelectedDescriptionLabelText = "not selected:";

        [TargetedLocalizedSetting("requiredVolumesHeadingLabel", "Text")]
        private static string lsRequiredVolumesHeadingLabelText = "Required volumes:";

        [TargetedLocalizedSetting("selectAllDescriptionLabel", "Text")]
        private static string lsSelectAllDescriptionLabelText = "(Select all applications and required volumes)";

        [TargetedLocalizedSetting("selectAllHeadingLabel", "Text")]
        private static string lsSelectAllHeadingLabelText = "Select all:";

        [TargetedLocalizedSetting("requiredVolumesSelectButton", "Text")]
        private static string lsRequiredVolumesSelectButtonText = "Select required volumes";

        [TargetedLocalizedSetting("selectAllButton", "Text")]
        private static string lsSelectAllButtonText = "Select all";

        /// <summary>
        /// The embedded \n characters break the auto-sized description label into three lines.
        /// </summary>
        [TargetedLocalizedSetting("descriptionLabel", "Text")]
        private static string lsDescriptionLabelText = "Selected applications will be notified before each backup, making them easier to restore.  \nThe volumes containing each application must still be included on the 'Volumes' tab or by clicking 'Select required volumes'.  \nLeave an application unselected if you're not backing up its required volumes, or if you don't want its backup status updated.";

        /// <summary>
        /// A list of volumes that have not been selected but contain required VSS writers.  Will be updated to reflect the VSS writer list
        /// If required via the UpdateRequiredVolumes() call.
        /// </summary>
        private List<string> requiredVolumesNotSelected = new List<string>();

        /// <summary>
        /// Create a VolumePickerVssWriterCrossControl.
        /// </summary>
        public VolumePickerVssWriterCrossControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the controls it targets must already exist,
            // and its texts must replace the designer's.
            LocalizedSettings.LocalizeControl(this, typeof(VolumePickerVssWriterCrossControl));
        }

        /// <summary>
        /// Stays null until the Controller property is set; UpdateRequiredVolumes and both button
        /// handlers dereference it.
        /// </summary>
        VolumePickerController controller = null;

        /// <summary>
        /// Gets/sets the current VolumePickerController.
        /// </summary>
        public VolumePickerController Controller
        {
            get { return controller; }
            set 
            {
                // A null value is ignored, which leaves any earlier controller and its
                // subscriptions in place.
                if (value != null)
                {
                    controller = value;
                    // The field is assigned first because UpdateRequiredVolumes reads it. This
                    // fills the labels at once rather than waiting for the first change event.
                    UpdateRequiredVolumes();

                    // Each non-null assignment adds both handlers again to the controller it was
                    // given.
                    controller.VolumeSelectionsChanged += new EventHandler(controller_VolumeSelectionsChanged);
                    controller.DirectoryPickerSelectionsChanged += new EventHandler(controller_DirectoryPickerSelectionsChanged);
                }
            }
        }

        /// <summary>
        /// A directory node had its selection status changed, so we update our texts.
        /// </summary>
        private void controller_DirectoryPickerSelectionsChanged(object sender, EventArgs e)
        {
            UpdateRequiredVolumes();
        }

        /// <summary>
        /// One or more volumes had their selection status changed, so we update our texts.
        /// </summary>
        private void controller_VolumeSelectionsChanged(object sender, EventArgs e)
        {
            UpdateRequiredVolumes();
        }

        /// <summary>
        /// We select all volumes that are required by an active VSS writer, but not yet selected.
        /// </summary>
        private void SelectAllRequiredVolumes()
        {
            // Reads the list stored by the most recent UpdateRequiredVolumes; if that list is
            // empty, nothing is added.
            foreach (string volume in requiredVolumesNotSelected)
            {
                controller.AddVolumeSelection(volume);
            }
        }

        /// <summary>
        /// Updates the state of our texts to match our current VSS selections.
        /// </summary>
        private void UpdateRequiredVolumes()
        {
            StringBuilder required = new StringBuilder();

            // Get a list of required and extra volumes, and store the missing ones.
            List<string> requiredVolumes;
            List<string> extraVolumes;

            // The controller fills both lists: the first with needed volumes already selected, the
            // second with needed volumes not yet selected. For example, if the writers need
            // volumes A and B and only A is selected, requiredVolumes holds A and extraVolumes
            // holds B.
            controller.GetRequiredVolumesForSelections(out requiredVolumes, out extraVolumes);

            // The list instance itself is stored, so SelectAllRequiredVolumes later walks exactly
            // what the controller returned here.
            requiredVolumesNotSelected = extraVolumes;

            requiredVolumesSelectedLabel.SetText(requiredVolumes);
            // With no missing volumes, the "not selected:" caption is hidden and the select button
            // is disabled, so that button cannot be clicked with nothing to add. The
            // missing-volumes label is then given an empty list.
            requiredVolumesNotSelectedDescriptionLabel.Visible = (extraVolumes.Count > 0);
            requiredVolumesSelectButton.Enabled = (extraVolumes.Count > 0);
            requiredVolumesNotSelectedLabel.SetText(extraVolumes);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VolumePickerVssWriterCrossControl));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.selectAllButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.requiredVolumesSelectButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.selectAllHeadingLabel = new System.Windows.Forms.Label();
            this.selectAllDescriptionLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.requiredVolumesHeadingLabel = new System.Windows.Forms.Label();
            this.requiredVolumesSelectedLabel = new WelmeVio.Windows.Forms.Components.StringListLabel(this.components);
            this.requiredVolumesNotSelectedDescriptionLabel = new System.Windows.Forms.Label();
            this.requiredVolumesNotSelectedLabel = new WelmeVio.Windows.Forms.Components.StringListLabel(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.descriptionLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.selectAllButton, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.requiredVolumesSelectButton, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(645, 156);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.descriptionLabel.Location = new System.Drawing.Point(3, 0);
            this.descriptionLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(606, 39);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "Selected applications will be notified before each backup, making them easier to " +
    "restore.  \nThe volumes containing each application must still be included on th" +
    "e \'Volumes\' tab or by clicking \'Select required volumes\'.  \nLeave an application" +
    " unselected if you\'re not backing up its required volumes, or if you don\'t want " +
    "its backup status updated.";
            this.descriptionLabel.Click += new System.EventHandler(this.label1_Click);
            // 
            // selectAllButton
            // 
            this.selectAllButton.AutoSize = true;
            this.selectAllButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.selectAllButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.selectAllButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.selectAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectAllButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.selectAllButton.Location = new System.Drawing.Point(15, 122);
            this.selectAllButton.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(71, 25);
            this.selectAllButton.TabIndex = 2;
            this.selectAllButton.Text = "Select all";
            this.selectAllButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.selectAllButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // requiredVolumesSelectButton
            // 
            this.requiredVolumesSelectButton.AutoSize = true;
            this.requiredVolumesSelectButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.requiredVolumesSelectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.requiredVolumesSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.requiredVolumesSelectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.requiredVolumesSelectButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.requiredVolumesSelectButton.Location = new System.Drawing.Point(15, 68);
            this.requiredVolumesSelectButton.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.requiredVolumesSelectButton.Name = "requiredVolumesSelectButton";
            this.requiredVolumesSelectButton.Size = new System.Drawing.Size(147, 25);
            this.requiredVolumesSelectButton.TabIndex = 2;
            this.requiredVolumesSelectButton.Text = "Select required volumes";
            this.requiredVolumesSelectButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.requiredVolumesSelectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.requiredVolumesSelectButton.UseVisualStyleBackColor = true;
            this.requiredVolumesSelectButton.Click += new System.EventHandler(this.requiredVolumesSelectButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.flowLayoutPanel1.Controls.Add(this.selectAllHeadingLabel);
            this.flowLayoutPanel1.Controls.Add(this.selectAllDescriptionLabel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 104);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(645, 15);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // selectAllHeadingLabel
            // 
            this.selectAllHeadingLabel.AutoSize = true;
            this.selectAllHeadingLabel.ForeColor = System.Drawing.Color.Navy;
            this.selectAllHeadingLabel.Location = new System.Drawing.Point(3, 0);
            this.selectAllHeadingLabel.Name = "selectAllHeadingLabel";
            this.selectAllHeadingLabel.Size = new System.Drawing.Size(53, 13);
            this.selectAllHeadingLabel.TabIndex = 1;
            this.selectAllHeadingLabel.Text = "Select all:";
            // 
            // selectAllDescriptionLabel
            // 
            this.selectAllDescriptionLabel.AutoSize = true;
            this.selectAllDescriptionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.selectAllDescriptionLabel.Location = new System.Drawing.Point(62, 0);
            this.selectAllDescriptionLabel.Name = "selectAllDescriptionLabel";
            this.selectAllDescriptionLabel.Size = new System.Drawing.Size(222, 13);
            this.selectAllDescriptionLabel.TabIndex = 2;
            this.selectAllDescriptionLabel.Text = "(Select all applications and required volumes)";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesHeadingLabel);
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesSelectedLabel);
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesNotSelectedDescriptionLabel);
            this.flowLayoutPanel2.Controls.Add(this.requiredVolumesNotSelectedLabel);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 45);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(645, 20);
            this.flowLayoutPanel2.TabIndex = 4;
            // 
            // requiredVolumesHeadingLabel
            // 
            this.requiredVolumesHeadingLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.requiredVolumesHeadingLabel.AutoSize = true;
            this.requiredVolumesHeadingLabel.ForeColor = System.Drawing.Color.Navy;
            this.requiredVolumesHeadingLabel.Location = new System.Drawing.Point(3, 0);
            this.requiredVolumesHeadingLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.requiredVolumesHeadingLabel.Name = "requiredVolumesHeadingLabel";
            this.requiredVolumesHeadingLabel.Size = new System.Drawing.Size(96, 13);
            this.requiredVolumesHeadingLabel.TabIndex = 1;
            this.requiredVolumesHeadingLabel.Text = "Required volumes:";
            // 
            // requiredVolumesSelectedLabel
            // 
            this.requiredVolumesSelectedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.requiredVolumesSelectedLabel.AutoSize = true;
            this.requiredVolumesSelectedLabel.Delimiter = ", ";
            this.requiredVolumesSelectedLabel.ForeColor = System.Drawing.Color.ForestGreen;
            this.requiredVolumesSelectedLabel.Location = new System.Drawing.Point(105, 0);
            this.requiredVolumesSelectedLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.requiredVolumesSelectedLabel.Name = "requiredVolumesSelectedLabel";
            this.requiredVolumesSelectedLabel.Size = new System.Drawing.Size(0, 13);
            this.requiredVolumesSelectedLabel.TabIndex = 1;
            // 
            // requiredVolumesNotSelectedDescriptionLabel
            // 
            this.requiredVolumesNotSelectedDescriptionLabel.AutoSize = true;
            this.requiredVolumesNotSelectedDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.requiredVolumesNotSelectedDescriptionLabel.Location = new System.Drawing.Point(111, 0);
            this.requiredVolumesNotSelectedDescriptionLabel.Name = "requiredVolumesNotSelectedDescriptionLabel";
            this.requiredVolumesNotSelectedDescriptionLabel.Size = new System.Drawing.Size(70, 13);
            this.requiredVolumesNotSelectedDescriptionLabel.TabIndex = 2;
            this.requiredVolumesNotSelectedDescriptionLabel.Text = "not selected:";
            this.requiredVolumesNotSelectedDescriptionLabel.Visible = false;
            // 
            // requiredVolumesNotSelectedLabel
            // 
            this.requiredVolumesNotSelectedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.requiredVolumesNotSelectedLabel.AutoSize = true;
            this.requiredVolumesNotSelectedLabel.Delimiter = ", ";
            this.requiredVolumesNotSelectedLabel.ForeColor = System.Drawing.Color.Brown;
            this.requiredVolumesNotSelectedLabel.Location = new System.Drawing.Point(187, 0);
            this.requiredVolumesNotSelectedLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.requiredVolumesNotSelectedLabel.Name = "requiredVolumesNotSelectedLabel";
            this.requiredVolumesNotSelectedLabel.Size = new System.Drawing.Size(0, 13);
            this.requiredVolumesNotSelectedLabel.TabIndex = 1;
            // 
            // VolumePickerVssWriterCrossControl
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "VolumePickerVssWriterCrossControl";
            this.Size = new System.Drawing.Size(645, 156);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void requiredVolumesSelectButton_Click(object sender, EventArgs e)
        {
            // Adds every volume in the stored missing list; the button is only enabled while that
            // list is non-empty.
            SelectAllRequiredVolumes();
        }

        private void selectAllButton_Click(object sender, EventArgs e)
        {
            // Nodes are selected before volumes are added, but SelectAllRequiredVolumes uses
            // requiredVolumesNotSelected as last stored. It therefore covers volumes needed by the
            // newly selected nodes only if the controller's change event has already refreshed
            // that list.
            controller.SelectAllDirectoryPickerNodes();
            SelectAllRequiredVolumes();
        }
    }
}
