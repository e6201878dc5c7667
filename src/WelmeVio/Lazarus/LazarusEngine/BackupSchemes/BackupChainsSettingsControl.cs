/*
 * Edits one scheme's backup retention limits through a WinForms panel. The constructor builds and
 * localizes the controls, then keeps three interface views of the same scheme object. LoadMe
 * copies the stored chain length and minimum count into the radio buttons and spin boxes. SaveMe
 * writes them back and then reloads the controls from the scheme. Radio and spin box changes route
 * through PolicyChanged, which raises HasChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    /// <summary>
    /// Retention panel for one destination. Each load and save forces reverse-incremental mode with
    /// a single chain, so the limits here are counts of backups in that one chain.
    /// </summary>
    public class BackupChainsSettingsControl : AutosizingSettingContainer, ISaveLoadableEndPoint
    {
        /// <summary>
        /// A chain length at or above this value means "keep as many as the disk can hold". It also
        /// caps both spin boxes.
        /// </summary>
        const int  maxBackupsRuleValue = 10000;

        /// <summary>
        /// The three fields refer to the same scheme object, each typed as a different interface so
        /// the panel can reach that interface's settings.
        /// </summary>
        private ISchemeWithBackupChains _scheme;
        private ISchemeWithReverseIncremental _schemeWithReverseIncremental;
        private ISchemeWithBackupChainsOfAdjustableHistory _schemeWithAdjustableHistory;

        /// <summary>
        /// Each targeted string is applied to the named control's Text by LocalizeControl in the
        /// constructor, replacing the designer text.
        /// </summary>
        [TargetedLocalizedSetting("lblTitle", "Text")]
        private static string lsLblTitleText = "Backup retention policy (for each destination)";
        [TargetedLocalizedSetting("lblSubTitle", "Text")]
        private static string lsLblSubTitleText = "Configure how many historical restore points to keep";
        [TargetedLocalizedSetting("lblMaxBackupsToKeep", "Text")]
        private static string lsLblMaxBackupsToKeepText = "Maximum backups to keep:";
        [TargetedLocalizedSetting("rbKeepAsMany", "Text")]
        private static string lsRbKeepAsManyText = "Keep as many as the disk can hold";
        [TargetedLocalizedSetting("rbLimitTo", "Text")]
        private static string lsRbLimitToText = "Limit to";
        [TargetedLocalizedSetting("lblBackups", "Text")]
        private static string lsLblBackupsText = "backups";
        [TargetedLocalizedSetting("lblMinBackupsToKeep", "Text")]
        private static string lsLblMinBackupsToKeepText = "Minimum backups to keep";
        /// <summary>
        /// This string has no target control, so the constructor assigns it to the help icon's
        /// hover tooltip and its click handler shows it.
        /// </summary>
        [LocalizedSetting]
        private static string lsMinBackupsTooltip = "When the disk becomes full during a backup, the oldest backups will be deleted automatically.\r\nIf minimum backups is reached, the job may fail instead of deleting more.";

        private TableLayoutPanel tableLayout;
        private Label lblTitle;
        private Label lblSubTitle;
        private Label lblMaxBackupsToKeep;
        private RadioButton rbKeepAsMany;
        private FlowLayoutPanel flowLayoutPanel1;
        private RadioButton rbLimitTo;
        private NumericUpDown numMaxBackupsToKeep;
        private Label lblBackups;
        private Label lblMinBackupsToKeep;
        private NumericUpDown numMinBackupsToKeep;
        private PictureBox pbMinBackupsTooltipIcon;
        private ToolTip toolTip1;
        /// <summary>
        /// This container owns the tooltip, so disposing it in Dispose also releases the tooltip.
        /// </summary>
        private IContainer components;

        public BackupChainsSettingsControl(ISchemeWithBackupChains scheme)
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it writes into controls that
            // InitializeComponent creates.
            LocalizedSettings.LocalizeControl(this, typeof(BackupChainsSettingsControl));

            // Hovering shows this text, and clicking the icon shows it again through
            // pbMinBackupsTooltipIcon_Click.
            toolTip1.SetToolTip(pbMinBackupsTooltipIcon, lsMinBackupsTooltip);
            pbMinBackupsTooltipIcon.Image = MenuImages.GetImage(MenuImagesType16.Help);
            // Both spin boxes have a minimum of 2.
            numMaxBackupsToKeep.Maximum = (decimal)maxBackupsRuleValue;
            numMinBackupsToKeep.Maximum = (decimal)maxBackupsRuleValue;

            _scheme = scheme;
            // These casts give null when the scheme lacks the interface. LoadMe and SaveMe use the
            // results without a check.
            _schemeWithReverseIncremental = scheme as ISchemeWithReverseIncremental;
            _schemeWithAdjustableHistory = scheme as ISchemeWithBackupChainsOfAdjustableHistory;
        }

        public ExpandableSettingControl ToExpandableControl()
        {
            // The expandable wrapper shows the title text itself, so the inner label is hidden to
            // avoid showing it twice.
            lblTitle.Visible = false;
            return ExpandableSettingControl.Create(this, lblTitle.Text, true);
        }

        public override void LoadMe()
        {
            // The base load runs first, before the forced values and control updates below.
            base.LoadMe();

            // Applied at load time as well as save time, so the scheme always holds these values
            // while the panel is shown.
            _schemeWithReverseIncremental.ReverseIncremental = true;
            _scheme.MaxNumberOfChains = 1;

            // Keeps the stored value inside the control's range, since a value below the minimum
            // would throw. A stored 0 loads as 2.
            numMinBackupsToKeep.Value = Math.Max(numMinBackupsToKeep.Minimum, (decimal) _schemeWithAdjustableHistory.BackupsToKeepAtLeast);

            // Setting a radio button here fires rbLimitTo_CheckedChanged, which enables or
            // disables the maximum spin box to match.
            UpdateMaxBackupsControls();
        }

        private void UpdateMaxBackupsControls()
        {
            // Values of 10000 or more select the unlimited option. The spin box keeps its old
            // value, which stays hidden while disabled.
            if (_scheme.MaxChainLength >= maxBackupsRuleValue)
            {
                rbKeepAsMany.Checked = true;
            }
            else
            {
                // Below 10000 the stored length must be at least 2, the spin box minimum, because
                // NumericUpDown rejects a value below its minimum. For example, 30 shows as "Limit
                // to 30 backups".
                numMaxBackupsToKeep.Value = (decimal)_scheme.MaxChainLength;
                rbLimitTo.Checked = true;
            }
        }

        public override void SaveMe()
        {
            // The forced values are written again on save, so they hold even if the scheme changed
            // them after LoadMe.
            _schemeWithReverseIncremental.ReverseIncremental = true;
            _scheme.MaxNumberOfChains = 1;

            // Unlimited is stored as 10000, so loading it again maps back to the same radio
            // button.
            if (rbKeepAsMany.Checked)
                _scheme.MaxChainLength = maxBackupsRuleValue;
            else
                _scheme.MaxChainLength = Convert.ToInt32(numMaxBackupsToKeep.Value);


            // The spin boxes have no decimal places, so the conversion gives a whole number, such
            // as 5 for 5.
            _schemeWithAdjustableHistory.BackupsToKeepAtLeast = Convert.ToInt32(numMinBackupsToKeep.Value);

            // Reloads the controls from the stored values so that the panel shows exactly what was
            // saved.
            UpdateMaxBackupsControls();
            // Setting the value fires PolicyChanged when it differs from the current value.
            numMinBackupsToKeep.Value = _schemeWithAdjustableHistory.BackupsToKeepAtLeast;

            // The base save runs last, after the scheme values and the controls have been
            // refreshed.
            base.SaveMe();
        }

        /// <summary>
        /// Hooked to both spin boxes, so changing their values on load or save also marks the panel
        /// as changed.
        /// </summary>
        private void PolicyChanged(object sender, EventArgs e)
        {
            // HasChanged is inherited state that the base container reads.
            HasChanged = true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is null only if InitializeComponent never ran.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.rbLimitTo = new System.Windows.Forms.RadioButton();
            this.pbMinBackupsTooltipIcon = new System.Windows.Forms.PictureBox();
            this.lblMaxBackupsToKeep = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblMinBackupsToKeep = new System.Windows.Forms.Label();
            this.numMinBackupsToKeep = new System.Windows.Forms.NumericUpDown();
            this.lblSubTitle = new System.Windows.Forms.Label();
            this.rbKeepAsMany = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.numMaxBackupsToKeep = new System.Windows.Forms.NumericUpDown();
            this.lblBackups = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinBackupsTooltipIcon)).BeginInit();
            this.numMinBackupsToKeep.BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.numMaxBackupsToKeep.BeginInit();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.AutoSize = true;
            this.tableLayout.ColumnCount = 4;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
            this.tableLayout.Controls.Add(this.rbLimitTo, 0, 4);
            this.tableLayout.Controls.Add(this.pbMinBackupsTooltipIcon, 3, 6);
            this.tableLayout.Controls.Add(this.lblMaxBackupsToKeep, 0, 2);
            this.tableLayout.Controls.Add(this.lblTitle, 0, 0);
            this.tableLayout.Controls.Add(this.lblMinBackupsToKeep, 0, 6);
            this.tableLayout.Controls.Add(this.numMinBackupsToKeep, 2, 6);
            this.tableLayout.Controls.Add(this.lblSubTitle, 0, 1);
            this.tableLayout.Controls.Add(this.rbKeepAsMany, 0, 3);
            this.tableLayout.Controls.Add(this.flowLayoutPanel1, 1, 4);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 9;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.Size = new System.Drawing.Size(413, 122);
            this.tableLayout.TabIndex = 0;
            // 
            // rbLimitTo
            // 
            this.rbLimitTo.AutoSize = true;
            this.rbLimitTo.Location = new System.Drawing.Point(30, 71);
            this.rbLimitTo.Margin = new System.Windows.Forms.Padding(30, 0, 3, 0);
            this.rbLimitTo.Name = "rbLimitTo";
            this.rbLimitTo.Size = new System.Drawing.Size(59, 17);
            this.rbLimitTo.TabIndex = 4;
            this.rbLimitTo.TabStop = true;
            this.rbLimitTo.Text = "Limit to";
            this.rbLimitTo.UseVisualStyleBackColor = true;
            this.rbLimitTo.CheckedChanged += new System.EventHandler(this.rbLimitTo_CheckedChanged);
            // 
            // pbMinBackupsTooltipIcon
            // 
            this.pbMinBackupsTooltipIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pbMinBackupsTooltipIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbMinBackupsTooltipIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbMinBackupsTooltipIcon.Location = new System.Drawing.Point(240, 99);
            this.pbMinBackupsTooltipIcon.Name = "pbMinBackupsTooltipIcon";
            this.pbMinBackupsTooltipIcon.Size = new System.Drawing.Size(16, 16);
            this.pbMinBackupsTooltipIcon.TabIndex = 298;
            this.pbMinBackupsTooltipIcon.TabStop = false;
            this.pbMinBackupsTooltipIcon.Click += new System.EventHandler(this.pbMinBackupsTooltipIcon_Click);
            // 
            // lblMaxBackupsToKeep
            // 
            this.lblMaxBackupsToKeep.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.lblMaxBackupsToKeep, 4);
            this.lblMaxBackupsToKeep.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblMaxBackupsToKeep.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMaxBackupsToKeep.Location = new System.Drawing.Point(15, 35);
            this.lblMaxBackupsToKeep.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.lblMaxBackupsToKeep.Name = "lblMaxBackupsToKeep";
            this.lblMaxBackupsToKeep.Size = new System.Drawing.Size(136, 13);
            this.lblMaxBackupsToKeep.TabIndex = 2;
            this.lblMaxBackupsToKeep.Text = "Maximum backups to keep:";
            this.lblMaxBackupsToKeep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.lblTitle, 4);
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblTitle.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(225, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Backup retention policy (for each destination)";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMinBackupsToKeep
            // 
            this.lblMinBackupsToKeep.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.lblMinBackupsToKeep, 2);
            this.lblMinBackupsToKeep.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblMinBackupsToKeep.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMinBackupsToKeep.Location = new System.Drawing.Point(15, 95);
            this.lblMinBackupsToKeep.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.lblMinBackupsToKeep.Name = "lblMinBackupsToKeep";
            this.lblMinBackupsToKeep.Size = new System.Drawing.Size(128, 27);
            this.lblMinBackupsToKeep.TabIndex = 6;
            this.lblMinBackupsToKeep.Text = "Minimum backups to keep";
            this.lblMinBackupsToKeep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numMinBackupsToKeep
            // 
            this.numMinBackupsToKeep.Location = new System.Drawing.Point(149, 98);
            this.numMinBackupsToKeep.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.numMinBackupsToKeep.Maximum = new decimal(new int[] {
            ((int)(maxBackupsRuleValue)),
            0,
            0,
            0});
            this.numMinBackupsToKeep.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numMinBackupsToKeep.Name = "numMinBackupsToKeep";
            this.numMinBackupsToKeep.Size = new System.Drawing.Size(85, 21);
            this.numMinBackupsToKeep.TabIndex = 7;
            this.numMinBackupsToKeep.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numMinBackupsToKeep.ValueChanged += PolicyChanged;
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.lblSubTitle, 4);
            this.lblSubTitle.Location = new System.Drawing.Point(0, 16);
            this.lblSubTitle.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.lblSubTitle.Name = "lblSubTitle";
            this.lblSubTitle.Size = new System.Drawing.Size(260, 13);
            this.lblSubTitle.TabIndex = 1;
            this.lblSubTitle.Text = "Configure how many historical restore points to keep";
            // 
            // rbKeepAsMany
            // 
            this.rbKeepAsMany.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.rbKeepAsMany, 4);
            this.rbKeepAsMany.Location = new System.Drawing.Point(30, 51);
            this.rbKeepAsMany.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            this.rbKeepAsMany.Name = "rbKeepAsMany";
            this.rbKeepAsMany.Size = new System.Drawing.Size(189, 17);
            this.rbKeepAsMany.TabIndex = 3;
            this.rbKeepAsMany.TabStop = true;
            this.rbKeepAsMany.Text = "Keep as many as the disk can hold";
            this.rbKeepAsMany.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.tableLayout.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.numMaxBackupsToKeep);
            this.flowLayoutPanel1.Controls.Add(this.lblBackups);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(92, 71);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(131, 21);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // numMaxBackupsToKeep
            // 
            this.numMaxBackupsToKeep.Enabled = false;
            this.numMaxBackupsToKeep.Location = new System.Drawing.Point(0, 0);
            this.numMaxBackupsToKeep.Margin = new System.Windows.Forms.Padding(0);
            this.numMaxBackupsToKeep.Maximum = new decimal(new int[] {
            ((int)(maxBackupsRuleValue)),
            0,
            0,
            0});
            this.numMaxBackupsToKeep.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numMaxBackupsToKeep.Name = "numMaxBackupsToKeep";
            this.numMaxBackupsToKeep.Size = new System.Drawing.Size(85, 21);
            this.numMaxBackupsToKeep.TabIndex = 0;
            this.numMaxBackupsToKeep.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numMaxBackupsToKeep.ValueChanged += PolicyChanged;
            // 
            // lblBackups
            // 
            this.lblBackups.AutoSize = true;
            this.lblBackups.Location = new System.Drawing.Point(85, 0);
            this.lblBackups.Margin = new System.Windows.Forms.Padding(0);
            this.lblBackups.Name = "lblBackups";
            this.lblBackups.Size = new System.Drawing.Size(46, 13);
            this.lblBackups.TabIndex = 1;
            this.lblBackups.Text = "backups";
            this.lblBackups.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BackupChainsSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayout);
            this.Name = "BackupChainsSettingsControl";
            this.Size = new System.Drawing.Size(413, 122);
            this.tableLayout.ResumeLayout(false);
            this.tableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinBackupsTooltipIcon)).EndInit();
            this.numMinBackupsToKeep.EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.numMaxBackupsToKeep.EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void pbMinBackupsTooltipIcon_Click(object sender, EventArgs e)
        {
            // Clicking the icon shows the tooltip at once, without waiting for the hover delay.
            toolTip1.Show(lsMinBackupsTooltip, pbMinBackupsTooltipIcon);
        }

        /// <summary>
        /// The maximum spin box can only be edited while "Limit to" is selected.
        /// </summary>
        private void rbLimitTo_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the button also raises this event, so choosing the unlimited option
            // disables the spin box.
            numMaxBackupsToKeep.Enabled = rbLimitTo.Checked;
            PolicyChanged(sender, e);
        }
    }
}
