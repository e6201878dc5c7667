namespace WelmeVio.BA.BackupDestinations.Controls
{
    partial class MediaUsageReportOptionsControl
    {
        private System.Windows.Forms.Label lblMediaSizeWarningThreshold1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.NumericUpDown thresholdUpDown;
        private System.Windows.Forms.Label lblMediaSizeWarningThreshold2;
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.lblMediaSizeWarningThreshold1 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.thresholdUpDown = new System.Windows.Forms.NumericUpDown();
            this.lblMediaSizeWarningThreshold2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thresholdUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMediaSizeWarningThreshold1
            // 
            this.lblMediaSizeWarningThreshold1.AutoSize = true;
            this.lblMediaSizeWarningThreshold1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMediaSizeWarningThreshold1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblMediaSizeWarningThreshold1.Location = new System.Drawing.Point(0, 0);
            this.lblMediaSizeWarningThreshold1.Margin = new System.Windows.Forms.Padding(0);
            this.lblMediaSizeWarningThreshold1.Name = "lblMediaSizeWarningThreshold1";
            this.lblMediaSizeWarningThreshold1.Size = new System.Drawing.Size(145, 27);
            this.lblMediaSizeWarningThreshold1.TabIndex = 0;
            this.lblMediaSizeWarningThreshold1.Text = "Warn when backups exceed ";
            this.lblMediaSizeWarningThreshold1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblMediaSizeWarningThreshold1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.thresholdUpDown, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblMediaSizeWarningThreshold2, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(560, 26);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // thresholdUpDown
            // 
            this.thresholdUpDown.ForeColor = System.Drawing.Color.DarkBlue;
            this.thresholdUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.thresholdUpDown.Location = new System.Drawing.Point(145, 3);
            this.thresholdUpDown.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.thresholdUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.thresholdUpDown.Name = "thresholdUpDown";
            this.thresholdUpDown.Size = new System.Drawing.Size(44, 21);
            this.thresholdUpDown.TabIndex = 1;
            this.thresholdUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.thresholdUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.thresholdUpDown.ValueChanged += new System.EventHandler(this.thresholdUpDown_ValueChanged);
            // 
            // lblMediaSizeWarningThreshold2
            // 
            this.lblMediaSizeWarningThreshold2.AutoSize = true;
            this.lblMediaSizeWarningThreshold2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMediaSizeWarningThreshold2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblMediaSizeWarningThreshold2.Location = new System.Drawing.Point(192, 0);
            this.lblMediaSizeWarningThreshold2.Name = "lblMediaSizeWarningThreshold2";
            this.lblMediaSizeWarningThreshold2.Size = new System.Drawing.Size(365, 27);
            this.lblMediaSizeWarningThreshold2.TabIndex = 2;
            this.lblMediaSizeWarningThreshold2.Text = "% of the total capacity of the destination.";
            this.lblMediaSizeWarningThreshold2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MediaUsageReportOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MediaUsageReportOptionsControl";
            this.Size = new System.Drawing.Size(560, 42);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thresholdUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
