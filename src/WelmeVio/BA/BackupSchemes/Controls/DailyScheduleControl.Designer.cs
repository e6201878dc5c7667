namespace WelmeVio.BA.BackupSchemes.Controls
{
    partial class DailyScheduleControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.daysOfWeekCheckboxList1 = new WelmeVio.Scheduling.Controls.DaysOfWeekTwoColumnsCheckboxList();
            this.lblBackupDays = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(559, 31);
            // 
            // daysOfWeekCheckboxList1
            // 
            this.daysOfWeekCheckboxList1.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList1.Location = new System.Drawing.Point(98, 3);
            this.daysOfWeekCheckboxList1.Name = "daysOfWeekCheckboxList1";
            this.daysOfWeekCheckboxList1.Size = new System.Drawing.Size(160, 143);
            this.daysOfWeekCheckboxList1.TabIndex = 2;
            this.daysOfWeekCheckboxList1.Value = new bool[] {
        false,
        false,
        false,
        false,
        false,
        false,
        false};
            this.daysOfWeekCheckboxList1.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList1_CheckChanged);
            // 
            // lblBackupDays
            // 
            this.lblBackupDays.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBackupDays.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblBackupDays.Location = new System.Drawing.Point(0, 3);
            this.lblBackupDays.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.lblBackupDays.Name = "lblBackupDays";
            this.lblBackupDays.Size = new System.Drawing.Size(92, 30);
            this.lblBackupDays.TabIndex = 1;
            this.lblBackupDays.Text = "Run job on:";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblBackupDays, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.daysOfWeekCheckboxList1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(35, 40);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(516, 190);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // panel1
            // 
            this.panel1.AllowAutoResize = true;
            this.panel1.AlternateBackColor = System.Drawing.Color.Lavender;
            this.panel1.AlternateBackColorActive = false;
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Comparer = null;
            this.panel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new System.Drawing.Point(0, 159);
            this.panel1.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.panel1.MinSize = 31;
            this.panel1.Name = "panel1";
            this.panel1.NormalBackColor = System.Drawing.Color.White;
            this.panel1.ResizeMargin = 0;
            this.panel1.ScrollLocked = false;
            this.panel1.Size = new System.Drawing.Size(516, 31);
            this.panel1.TabIndex = 5;
            this.panel1.HasChangedChanged += new System.EventHandler(this.panel1_HasChangedChanged);
            // 
            // DailyScheduleControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.HelpLink = "/content/html/basics/modifyjobs/scheduling/basics_modify_nt_scheduling_1schedopt.h" +
    "tml";
            this.HelpVisible = true;
            this.Name = "DailyScheduleControl";
            this.Size = new System.Drawing.Size(559, 233);
            this.TitleText = "Schedule options";
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private WelmeVio.Windows.Forms.Components.FlowSettingContainer panel1;
        private WelmeVio.Scheduling.Controls.DaysOfWeekTwoColumnsCheckboxList daysOfWeekCheckboxList1;
        private System.Windows.Forms.Label lblBackupDays;
    }
}
