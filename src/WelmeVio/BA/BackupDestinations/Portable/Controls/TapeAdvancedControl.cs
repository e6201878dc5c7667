/*
 * Provides a settings panel that edits the advanced tape options of a SingleTapeDrive: four check
 * boxes and two track bars that set RSM command timeouts in minutes. The designer leaves the panel
 * disabled, and LoadMe enables it while copying the setting's values into the controls. SaveMe
 * writes the control values back into the same setting, and both LoadMe and SaveMe finish by
 * calling the base class. Each wired change handler sets HasChanged, and the inventory and
 * free-media check boxes also switch their timeout rows on or off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    [SettingContext("Advanced settings for the tape destination", "JS_desttape.jpg")]
    public sealed class TapeAdvancedControl : ExpandableSettingControl, ISaveLoadableEndPoint
    {
        [IgnoreTargetedLocalizedSetting("HelpLink")]
        private static string lsHelpLink = "/content/html/basics/modifyjobs/destination/tape/basics_modify_nt_dest_tape_2advopt.html";

        /// <summary>
        /// The "4" and "8" defaults match the designer values of trkFreeMedia and trkInventory;
        /// once a slider moves, its ValueChanged handler replaces the label text with the live
        /// number.
        /// </summary>
        [TargetedLocalizedSetting("lblFreeMediaTimeout", "Text")]
        private static String lsLblFreeMediaTimeoutText = "4";

        [TargetedLocalizedSetting("lblInventoryTimeout", "Text")]
        private static String lsLblInventoryTimeoutText = "8";

        [TargetedLocalizedSetting("lblFreeMedia", "Text")]
        private static String lsLblFreeMediaText = "RSM Free Media command timeout (minutes):";

        [TargetedLocalizedSetting("lblInventory", "Text")]
        private static String lsLblInventoryText = "RSM Inventory command timeout (minutes):";

        [TargetedLocalizedSetting("lblInventoryWarning", "Text")]
        private static String lsLblInventoryWarningText = "Media checking will not function.";                
                
        [TargetedLocalizedSetting("chkStartRSM", "Text")]
        private static String lsChkStartRSMText = "Start the RSM service before each backup";
        
        [TargetedLocalizedSetting("chkFreeMedia", "Text")]
        private static String lsChkFreeMediaText = "Move tape to free media pool before each backup";

        [TargetedLocalizedSetting("chkInventory", "Text")]
        private static String lsChkInventoryText = "Perform tape inventory before each backup";

        [TargetedLocalizedSetting("chkRetension", "Text")]
        private static String lsChkRetensionText = "Retension the tape after the backup - where supported by your tape drive";

        [TargetedLocalizedSetting("TitleText")]
        private static String lsTitleText = "Advanced tape backup options (defaults recommended)";

        private TableLayoutPanel tableLayoutPanel1;
        private Label lblInventoryWarning;
        private Label lblFreeMediaTimeout;
        private Label lblInventoryTimeout;
        private Label lblFreeMedia;
        private Label lblInventory;
        private TrackBar trkFreeMedia;
        private TrackBar trkInventory;
        private CheckBox chkStartRSM;
        private CheckBox chkFreeMedia;
        private CheckBox chkInventory;
        private CheckBox chkRetension;
        private IContainer components;

        public TapeAdvancedControl(SingleTapeDrive setting)
        {
            InitializeComponent();
            // Localization runs after InitializeComponent because the attributes above name
            // controls such as lblInventory, which only exist once the designer code has created
            // them.
            LocalizedSettings.LocalizeControl(this, typeof(TapeAdvancedControl));

            this.setting = setting;
        }

        public override void LoadMe()
        {
            this.Enabled = true;
            // These assignments raise the CheckedChanged handlers whenever the stored value
            // differs from the current state, which sets HasChanged and updates the enabled state
            // of the timeout rows.
            chkRetension.Checked = setting.Retension;
            chkStartRSM.Checked = setting.StartRSMBeforeBackup;
            chkFreeMedia.Checked = setting.MoveToFreeMedia;
            chkInventory.Checked = setting.PerformInventory;
            // TrackBar.Value throws when given a number outside Minimum..Maximum, here 1 to the
            // default maximum of 10, so a stored 0 or 15 is logged and the slider keeps its
            // previous value, which is 8 on first load.
            try
            {
                trkInventory.Value = setting.PerformInventoryTimeout;
            }
            catch (Exception e)
            {
                EventLog.UnsavedLog(e.ToString());
            }
            // The same range rule applies here; an out-of-range stored value leaves the slider at
            // its previous value, 4 on first load.
            try
            {
                trkFreeMedia.Value = setting.MoveToFreeMediaTimeout;
            }
            catch (Exception e)
            {
                EventLog.UnsavedLog(e.ToString());
            }

            base.LoadMe();
        }

        public override void SaveMe()
        {
            setting.Retension = chkRetension.Checked;
            setting.StartRSMBeforeBackup = chkStartRSM.Checked;
            setting.MoveToFreeMedia = chkFreeMedia.Checked;
            setting.PerformInventory = chkInventory.Checked;
            // Both timeouts are written even when their check box is cleared and the slider is
            // disabled, so the last slider position is kept in the setting.
            setting.PerformInventoryTimeout = trkInventory.Value;
            setting.MoveToFreeMediaTimeout = trkFreeMedia.Value;

            base.SaveMe();
        }

        /// <summary>
        /// Supplied by the constructor; LoadMe reads from it and SaveMe writes into it.
        /// </summary>
        SingleTapeDrive setting;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblFreeMediaTimeout = new Label();
            this.lblInventoryTimeout = new Label();
            this.lblFreeMedia = new Label();
            this.lblInventory = new Label();
            this.trkFreeMedia = new TrackBar();
            this.trkInventory = new TrackBar();
            this.chkStartRSM = new CheckBox();
            this.chkFreeMedia = new CheckBox();
            this.chkInventory = new CheckBox();
            this.chkRetension = new CheckBox();
            this.lblInventoryWarning = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)(this.trkFreeMedia)).BeginInit();
            ((ISupportInitialize)(this.trkInventory)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new Size(601, 31);
            // 
            // lblFreeMediaTimeout
            // 
            this.lblFreeMediaTimeout.Anchor = AnchorStyles.Left;
            this.lblFreeMediaTimeout.AutoSize = true;
            this.lblFreeMediaTimeout.BorderStyle = BorderStyle.Fixed3D;
            this.lblFreeMediaTimeout.Font = new Font("Tahoma", 8.25F);
            this.lblFreeMediaTimeout.Location = new Point(538, 77);
            this.lblFreeMediaTimeout.Name = "lblFreeMediaTimeout";
            this.lblFreeMediaTimeout.Size = new Size(15, 15);
            this.lblFreeMediaTimeout.TabIndex = 9;
            this.lblFreeMediaTimeout.Text = "4";
            // 
            // lblInventoryTimeout
            // 
            this.lblInventoryTimeout.Anchor = AnchorStyles.Left;
            this.lblInventoryTimeout.AutoSize = true;
            this.lblInventoryTimeout.BorderStyle = BorderStyle.Fixed3D;
            this.lblInventoryTimeout.Font = new Font("Tahoma", 8.25F);
            this.lblInventoryTimeout.Location = new Point(538, 26);
            this.lblInventoryTimeout.Name = "lblInventoryTimeout";
            this.lblInventoryTimeout.Size = new Size(15, 15);
            this.lblInventoryTimeout.TabIndex = 5;
            this.lblInventoryTimeout.Text = "8";
            // 
            // lblFreeMedia
            // 
            this.lblFreeMedia.Anchor = AnchorStyles.Left;
            this.lblFreeMedia.AutoSize = true;
            this.lblFreeMedia.Font = new Font("Tahoma", 8.25F);
            this.lblFreeMedia.Location = new Point(18, 78);
            this.lblFreeMedia.Margin = new Padding(18, 0, 3, 0);
            this.lblFreeMedia.Name = "lblFreeMedia";
            this.lblFreeMedia.Size = new Size(223, 13);
            this.lblFreeMedia.TabIndex = 7;
            this.lblFreeMedia.Text = "RSM Free Media command timeout (minutes):";
            // 
            // lblInventory
            // 
            this.lblInventory.Anchor = AnchorStyles.Left;
            this.lblInventory.AutoSize = true;
            this.lblInventory.Font = new Font("Tahoma", 8.25F);
            this.lblInventory.Location = new Point(18, 27);
            this.lblInventory.Margin = new Padding(18, 0, 3, 0);
            this.lblInventory.Name = "lblInventory";
            this.lblInventory.Size = new Size(218, 13);
            this.lblInventory.TabIndex = 3;
            this.lblInventory.Text = "RSM Inventory command timeout (minutes):";
            // 
            // trkFreeMedia
            // 
            this.trkFreeMedia.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.trkFreeMedia.AutoSize = false;
            this.trkFreeMedia.Location = new Point(244, 74);
            this.trkFreeMedia.Margin = new Padding(0);
            this.trkFreeMedia.Minimum = 1;
            this.trkFreeMedia.Name = "trkFreeMedia";
            this.trkFreeMedia.Size = new Size(291, 21);
            this.trkFreeMedia.TabIndex = 8;
            this.trkFreeMedia.TickStyle = TickStyle.None;
            this.trkFreeMedia.Value = 4;
            this.trkFreeMedia.ValueChanged += new EventHandler(this.trkFreeMedia_ValueChanged);
            // 
            // trkInventory
            // 
            this.trkInventory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.trkInventory.AutoSize = false;
            this.trkInventory.Location = new Point(244, 23);
            this.trkInventory.Margin = new Padding(0);
            this.trkInventory.Minimum = 1;
            this.trkInventory.Name = "trkInventory";
            this.trkInventory.Size = new Size(291, 21);
            this.trkInventory.TabIndex = 4;
            this.trkInventory.TickStyle = TickStyle.None;
            this.trkInventory.Value = 8;
            this.trkInventory.ValueChanged += new EventHandler(this.trkInventory_ValueChanged);
            // 
            // chkStartRSM
            // 
            this.chkStartRSM.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkStartRSM, 3);
            this.chkStartRSM.Location = new Point(3, 105);
            this.chkStartRSM.Margin = new Padding(3, 10, 3, 3);
            this.chkStartRSM.Name = "chkStartRSM";
            this.chkStartRSM.Size = new Size(228, 17);
            this.chkStartRSM.TabIndex = 10;
            this.chkStartRSM.Text = "Start the RSM service before each backup";
            this.chkStartRSM.UseVisualStyleBackColor = true;
            this.chkStartRSM.CheckedChanged += new EventHandler(this.chkStartRSM_CheckedChanged);
            // 
            // chkFreeMedia
            // 
            this.chkFreeMedia.AutoSize = true;
            this.chkFreeMedia.Checked = true;
            this.chkFreeMedia.CheckState = CheckState.Checked;
            this.tableLayoutPanel1.SetColumnSpan(this.chkFreeMedia, 3);
            this.chkFreeMedia.Location = new Point(3, 54);
            this.chkFreeMedia.Margin = new Padding(3, 10, 3, 3);
            this.chkFreeMedia.Name = "chkFreeMedia";
            this.chkFreeMedia.Size = new Size(265, 17);
            this.chkFreeMedia.TabIndex = 6;
            this.chkFreeMedia.Text = "Move tape to free media pool before each backup";
            this.chkFreeMedia.UseVisualStyleBackColor = true;
            this.chkFreeMedia.CheckedChanged += new EventHandler(this.chkFreeMedia_CheckedChanged);
            // 
            // chkInventory
            // 
            this.chkInventory.AutoSize = true;
            this.chkInventory.Checked = true;
            this.chkInventory.CheckState = CheckState.Checked;
            this.chkInventory.Location = new Point(3, 3);
            this.chkInventory.Name = "chkInventory";
            this.chkInventory.Size = new Size(236, 17);
            this.chkInventory.TabIndex = 2;
            this.chkInventory.Text = "Perform tape inventory before each backup";
            this.chkInventory.UseVisualStyleBackColor = true;
            this.chkInventory.CheckedChanged += new EventHandler(this.chkInventory_CheckedChanged);
            // 
            // chkRetension
            // 
            this.chkRetension.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkRetension, 3);
            this.chkRetension.Location = new Point(3, 135);
            this.chkRetension.Margin = new Padding(3, 10, 3, 3);
            this.chkRetension.Name = "chkRetension";
            this.chkRetension.Size = new Size(385, 17);
            this.chkRetension.TabIndex = 11;
            this.chkRetension.Text = "Retension the tape after the backup - where supported by your tape drive";
            this.chkRetension.UseVisualStyleBackColor = true;
            this.chkRetension.CheckedChanged += new EventHandler(this.chkRetension_CheckedChanged);
            // 
            // lblInventoryWarning
            // 
            this.lblInventoryWarning.AutoSize = true;
            this.lblInventoryWarning.Font = new Font("Tahoma", 8.25F);
            this.lblInventoryWarning.ForeColor = Color.Brown;
            this.lblInventoryWarning.Location = new Point(247, 4);
            this.lblInventoryWarning.Margin = new Padding(3, 4, 3, 0);
            this.lblInventoryWarning.Name = "lblInventoryWarning";
            this.lblInventoryWarning.Size = new Size(161, 13);
            this.lblInventoryWarning.TabIndex = 12;
            this.lblInventoryWarning.Text = "Media checking will not function.";
            this.lblInventoryWarning.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.chkFreeMedia, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.chkStartRSM, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.chkRetension, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblInventoryWarning, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkInventory, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblInventoryTimeout, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblInventory, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.trkInventory, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.trkFreeMedia, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblFreeMediaTimeout, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblFreeMedia, 0, 3);
            this.tableLayoutPanel1.Location = new Point(20, 40);
            this.tableLayoutPanel1.MaximumSize = new Size(560, 200);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(556, 160);
            this.tableLayoutPanel1.TabIndex = 13;
            // 
            // TapeAdvancedControl
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.HelpLink = "/content/html/basics/modifyjobs/destination/tape/basics_modify_nt_dest_tape_2advopt.html";
            this.HelpVisible = true;
            this.Name = "TapeAdvancedControl";
            this.PositionPriority = PositionPriority.Low;
            this.Size = new Size(601, 205);
            this.TitleText = "Advanced tape backup options (defaults recommended)";
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            ((ISupportInitialize)(this.trkFreeMedia)).EndInit();
            ((ISupportInitialize)(this.trkInventory)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Keeps the boxed label beside the slider in step with it; for example, moving the slider
        /// to 3 shows "3".
        /// </summary>
        private void trkInventory_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            lblInventoryTimeout.Text = trkInventory.Value.ToString();
        }

        private void trkFreeMedia_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            lblFreeMediaTimeout.Text = trkFreeMedia.Value.ToString();
        }

        /// <summary>
        /// Clearing the box disables the whole inventory timeout row and shows the warning label in
        /// the top row; checking it reverses both.
        /// </summary>
        private void chkInventory_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            lblInventory.Enabled = chkInventory.Checked;
            trkInventory.Enabled = chkInventory.Checked;
            lblInventoryTimeout.Enabled = chkInventory.Checked;
            lblInventoryWarning.Visible = !chkInventory.Checked;
        }

        /// <summary>
        /// Works like the inventory handler but has no warning label to show.
        /// </summary>
        private void chkFreeMedia_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;

            if (chkFreeMedia.Checked)
            {
                lblFreeMedia.Enabled = true;
                trkFreeMedia.Enabled = true;
                lblFreeMediaTimeout.Enabled = true;
            }
            else
            {
                lblFreeMedia.Enabled = false;
                trkFreeMedia.Enabled = false;
                lblFreeMediaTimeout.Enabled = false;
            }
        }

        private void chkCheckMedia_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// These check boxes control no other widgets, so their handlers only mark the panel as
        /// changed.
        /// </summary>
        private void chkStartRSM_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void chkRetension_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }
    }
}
