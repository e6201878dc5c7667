/*
 * A foldable settings panel that edits the daily part of a custom backup scheme: the weekdays to
 * run, a disk rotation pool for portable schemes, and a backup name for named schemes. Assigning
 * Scheme shows or hides rows by the interfaces the scheme implements. LoadMe copies scheme values
 * into the controls and SaveMe writes them back, each before calling the base method. Edits to the
 * weekdays or the disk count set HasChanged and recompute Scheduled, which decides whether the
 * title is bold.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Controls;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public class CustomSchemeDailyControl : FoldablePanel
    {
        private CustomDailyScheme scheme;

        public CustomDailyScheme Scheme
        {
            set
            {
                scheme = value;
                OnSchemeSet();
            }
            get { return scheme; }
        }

        /// <summary>
        /// True only if at least one weekday is checked; for a portable scheme a disk count below 1
        /// forces false whatever the days are. Example: a portable scheme with Monday checked and
        /// udDisks at 0 gives false.
        /// </summary>
        public bool Scheduled
        {
            get
            {
                if (Scheme is IPortableCustomScheme)
                    if (udDisks.Value < 1)
                        return false;

                return daysOfWeekCheckboxList.Value.Where(i => i).Count() > 0;
            }
        }

        public CustomSchemeDailyControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, GetType());

            // Replaces the LongItemsName = true that InitializeComponent sets, so this must stay
            // after that call.
            daysOfWeekCheckboxList.LongItemsName = false;
            daysOfWeekCheckboxList.SetRowsCalculateColumns(1);
        }

        /// <summary>
        /// These static strings are the default texts that InitializeComponent puts into the
        /// labels; each attribute ties one string to a control's Text so the LocalizeControl call
        /// in the constructor can apply it.
        /// </summary>
        [TargetedLocalizedSetting(new[] { "labelDailyPool", "Text" })]
        static string lsLabelDailyPoolText = "Daily pool:";

        [TargetedLocalizedSetting(new[] { "labelDisksRotation", "Text" })]
        static string lsLabelDisksRotationText = "(disks rotate after each backup)";

        [TargetedLocalizedSetting(new[] { "labelDisks", "Text" })]
        static string lsLabelDisksText = "disk(s)";

        [TargetedLocalizedSetting(new[] { "labelWeekdays", "Text" })]
        static string lsLabelWeekdaysText = "Weekdays:";

        [TargetedLocalizedSetting(new[] { "labelBackupName", "Text" })]
        static string lsLabelBackupNameText = "Backup name:";

        [TargetedLocalizedSetting(new[] { "lblTitle", "Text" })]
        public static string lsLblTitleText = "Daily backups";

        /// <summary>
        /// Chains to the parameterless constructor so the child controls exist before the Scheme
        /// setter runs OnSchemeSet on them.
        /// </summary>
        public CustomSchemeDailyControl(CustomDailyScheme s) : this()
        {
            Scheme = s;
        }

        public override void LoadMe()
        {
            if (Scheme != null)
            {
                // With a null Scheme the list keeps its designer value of seven unchecked days.
                daysOfWeekCheckboxList.Value = Scheme.Schedule.BackupDays;
            }

            // The type test is false for null, so a null Scheme skips the pool value as well.
            if (Scheme is IPortableCustomScheme)
                udDisks.Value = ((IPortableCustomScheme)Scheme).DailyRotationPool;

            base.LoadMe();
        }

        public override void SaveMe()
        {
            if (Scheme != null)
            {
                Scheme.Schedule.BackupDays = daysOfWeekCheckboxList.Value;
            }

            if (Scheme is IPortableCustomScheme)
                ((IPortableCustomScheme)Scheme).DailyRotationPool = Convert.ToInt32(udDisks.Value);

            base.SaveMe();
        }

        private void OnSchemeSet()
        {
            SuspendLayout();

            // Init is only called for named schemes; for other schemes the name row is hidden and
            // left uninitialised.
            bool isVisible = Scheme is INamedBackupCustomScheme;
            if (isVisible)
                backupNameControl1.Init(Scheme);

            backupNameControl1.Visible = isVisible;
            labelBackupName.Visible = isVisible;

            bool isPortable = (Scheme is IPortableCustomScheme);

            labelDailyPool.Visible = isPortable;
            udDisks.Visible = isPortable;
            labelDisks.Visible = isPortable;
            labelDisksRotation.Visible = isPortable;

            // Force resize on nested controls
            tableLayoutPanel.AutoSize = true;
            // Switching AutoSize on lets the table take the height of only the rows still visible
            // before the panel height is adjusted to it; switching it off again keeps that size
            // fixed.
            AutoadjustContentPanelHeight();
            tableLayoutPanel.AutoSize = false;

            ResumeLayout();
        }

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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.labelBackupName = new System.Windows.Forms.Label();
            this.daysOfWeekCheckboxList = new DaysOfWeekCheckboxList();
            this.labelWeekdays = new System.Windows.Forms.Label();
            this.labelDailyPool = new System.Windows.Forms.Label();
            this.backupNameControl1 = new BackupNameControl();
            this.udDisks = new System.Windows.Forms.NumericUpDown();
            this.labelDisksRotation = new System.Windows.Forms.Label();
            this.labelDisks = new System.Windows.Forms.Label();
            this.pnlContent.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDisks)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Size = new System.Drawing.Size(72, 13);
            this.lblTitle.TabIndex = 20;
            this.lblTitle.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLblTitleText;
            // 
            // chkFold
            // 
            this.chkFold.FlatAppearance.BorderSize = 0;
            this.chkFold.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.chkFold.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.chkFold.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.chkFold.TabIndex = 10;
            // 
            // pnlContent
            // 
            this.pnlContent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.pnlContent.Controls.Add(this.tableLayoutPanel);
            this.pnlContent.Size = new System.Drawing.Size(435, 213);
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.pnlTitle.Size = new System.Drawing.Size(435, 24);
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 4;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.Controls.Add(this.labelBackupName, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.daysOfWeekCheckboxList, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.labelWeekdays, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.labelDailyPool, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.backupNameControl1, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.udDisks, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.labelDisksRotation, 3, 2);
            this.tableLayoutPanel.Controls.Add(this.labelDisks, 2, 2);
            this.tableLayoutPanel.Location = new System.Drawing.Point(22, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 3;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.Size = new System.Drawing.Size(409, 213);
            this.tableLayoutPanel.TabIndex = 5;
            // 
            // labelBackupName
            // 
            this.labelBackupName.AutoSize = true;
            this.labelBackupName.Location = new System.Drawing.Point(3, 146);
            this.labelBackupName.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.labelBackupName.Name = "labelBackupName";
            this.labelBackupName.Size = new System.Drawing.Size(74, 13);
            this.labelBackupName.TabIndex = 20;
            this.labelBackupName.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLabelBackupNameText;
            // 
            // daysOfWeekCheckboxList
            // 
            this.daysOfWeekCheckboxList.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList.AllowCheckItems = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList.AutoSize = true;
            this.daysOfWeekCheckboxList.ColumnWidth = 47;
            this.tableLayoutPanel.SetColumnSpan(this.daysOfWeekCheckboxList, 3);
            this.daysOfWeekCheckboxList.LongItemsName = true;
            this.daysOfWeekCheckboxList.Location = new System.Drawing.Point(77, 0);
            this.daysOfWeekCheckboxList.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.daysOfWeekCheckboxList.Name = "daysOfWeekCheckboxList";
            this.daysOfWeekCheckboxList.RowHeight = 20;
            this.daysOfWeekCheckboxList.Size = new System.Drawing.Size(86, 140);
            this.daysOfWeekCheckboxList.TabIndex = 11;
            this.daysOfWeekCheckboxList.Value = new bool[7];
            this.daysOfWeekCheckboxList.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList_CheckChanged);
            // 
            // labelWeekdays
            // 
            this.labelWeekdays.AutoSize = true;
            this.labelWeekdays.Location = new System.Drawing.Point(3, 0);
            this.labelWeekdays.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.labelWeekdays.Name = "labelWeekdays";
            this.labelWeekdays.Size = new System.Drawing.Size(61, 13);
            this.labelWeekdays.TabIndex = 10;
            this.labelWeekdays.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLabelWeekdaysText;
            // 
            // labelDailyPool
            // 
            this.labelDailyPool.AutoSize = true;
            this.labelDailyPool.Location = new System.Drawing.Point(3, 187);
            this.labelDailyPool.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.labelDailyPool.Name = "labelDailyPool";
            this.labelDailyPool.Size = new System.Drawing.Size(57, 13);
            this.labelDailyPool.TabIndex = 30;
            this.labelDailyPool.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLabelDailyPoolText;
            // 
            // backupNameControl1
            // 
            this.backupNameControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.backupNameControl1.Enabled = false;
            this.backupNameControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel.SetColumnSpan(this.backupNameControl1, 3);
            this.backupNameControl1.Location = new System.Drawing.Point(77, 143);
            this.backupNameControl1.Margin = new System.Windows.Forms.Padding(0, 0, 3, 4);
            this.backupNameControl1.Name = "backupNameControl1";
            this.backupNameControl1.ScrollLocked = false;
            this.backupNameControl1.Size = new System.Drawing.Size(329, 37);
            this.backupNameControl1.TabIndex = 21;
            // 
            // udDisks
            // 
            this.udDisks.Location = new System.Drawing.Point(77, 184);
            this.udDisks.Margin = new System.Windows.Forms.Padding(0);
            this.udDisks.Name = "udDisks";
            this.udDisks.Size = new System.Drawing.Size(38, 21);
            this.udDisks.TabIndex = 31;
            this.udDisks.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.udDisks.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.udDisks.ValueChanged += new System.EventHandler(this.udDisks_ValueChanged);
            // 
            // labelDisksRotation
            // 
            this.labelDisksRotation.AutoSize = true;
            this.labelDisksRotation.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelDisksRotation.Location = new System.Drawing.Point(162, 187);
            this.labelDisksRotation.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labelDisksRotation.Name = "labelDisksRotation";
            this.labelDisksRotation.Size = new System.Drawing.Size(161, 13);
            this.labelDisksRotation.TabIndex = 32;
            this.labelDisksRotation.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLabelDisksRotationText;
            // 
            // labelDisks
            // 
            this.labelDisks.AutoSize = true;
            this.labelDisks.Location = new System.Drawing.Point(118, 187);
            this.labelDisks.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labelDisks.Name = "labelDisks";
            this.labelDisks.Size = new System.Drawing.Size(38, 13);
            this.labelDisks.TabIndex = 33;
            this.labelDisks.Text = global::WelmeVio.BA.BackupSchemes.Controls.CustomSchemeDailyControl.lsLabelDisksText;
            // 
            // CustomSchemeDailyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CustomSchemeDailyControl";
            this.Size = new System.Drawing.Size(435, 237);
            this.HasChangedChanged += new System.EventHandler(this.CustomSchemeDailyControl_HasChangedChanged);
            this.pnlContent.ResumeLayout(false);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDisks)).EndInit();
            this.ResumeLayout(false);

        }

        void DisplayTitle()
        {
            // A new Font is built only when the bold state actually changes, not on every edit.
            bool wasBold = TitleLabel.Font.Bold;
            bool isBold = Scheduled;
            if (wasBold != isBold)
                TitleLabel.Font = new Font(TitleLabel.Font, isBold ? FontStyle.Bold : FontStyle.Regular);
        }

        #endregion

        private void daysOfWeekCheckboxList_CheckChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            DisplayTitle();
        }

        private void CustomSchemeDailyControl_HasChangedChanged(object sender, EventArgs e)
        {
        }

        private void udDisks_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            // The rotation note appears only for more than one disk; for example, a value of 1
            // hides it and 2 shows it.
            var risible = udDisks.Value > 1;
            labelDisksRotation.Visible = risible;
            DisplayTitle();
        }

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Label labelBackupName;
        private DaysOfWeekCheckboxList daysOfWeekCheckboxList;
        private Label labelWeekdays;
        private Label labelDailyPool;
        private BackupNameControl backupNameControl1;
        private NumericUpDown udDisks;
        private Label labelDisksRotation;
        private Label labelDisks;
    }
}
