namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    partial class TapeAppendControl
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
            this.lblFreeSpaceThreshold = new System.Windows.Forms.Label();
            this.lblFreeSpace = new System.Windows.Forms.Label();
            this.trkFreeSpaceThreshold = new System.Windows.Forms.TrackBar();
            this.chkAppendTape = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelPercent = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trkFreeSpaceThreshold)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblFreeSpaceThreshold
            // 
            this.lblFreeSpaceThreshold.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblFreeSpaceThreshold.AutoSize = true;
            this.lblFreeSpaceThreshold.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblFreeSpaceThreshold.Location = new System.Drawing.Point(465, 34);
            this.lblFreeSpaceThreshold.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.lblFreeSpaceThreshold.Name = "lblFreeSpaceThreshold";
            this.lblFreeSpaceThreshold.Size = new System.Drawing.Size(19, 13);
            this.lblFreeSpaceThreshold.TabIndex = 5;
            this.lblFreeSpaceThreshold.Text = "50";
            // 
            // lblFreeSpace
            // 
            this.lblFreeSpace.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblFreeSpace.AutoSize = true;
            this.lblFreeSpace.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblFreeSpace.Location = new System.Drawing.Point(18, 34);
            this.lblFreeSpace.Margin = new System.Windows.Forms.Padding(18, 0, 3, 0);
            this.lblFreeSpace.Name = "lblFreeSpace";
            this.lblFreeSpace.Size = new System.Drawing.Size(257, 13);
            this.lblFreeSpace.TabIndex = 3;
            this.lblFreeSpace.Text = "Automatically append if tape used space is less than";
            // 
            // trkFreeSpaceThreshold
            // 
            this.trkFreeSpaceThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trkFreeSpaceThreshold.AutoSize = false;
            this.trkFreeSpaceThreshold.Location = new System.Drawing.Point(278, 24);
            this.trkFreeSpaceThreshold.Margin = new System.Windows.Forms.Padding(0);
            this.trkFreeSpaceThreshold.Maximum = 75;
            this.trkFreeSpaceThreshold.Name = "trkFreeSpaceThreshold";
            this.trkFreeSpaceThreshold.Size = new System.Drawing.Size(187, 34);
            this.trkFreeSpaceThreshold.TabIndex = 4;
            this.trkFreeSpaceThreshold.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trkFreeSpaceThreshold.Value = 50;
            this.trkFreeSpaceThreshold.ValueChanged += new System.EventHandler(this.trkFreeSpaceThreshold_ValueChanged);
            // 
            // chkAppendTape
            // 
            this.chkAppendTape.AutoSize = true;
            this.chkAppendTape.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkAppendTape.Location = new System.Drawing.Point(3, 3);
            this.chkAppendTape.Name = "chkAppendTape";
            this.chkAppendTape.Size = new System.Drawing.Size(106, 18);
            this.chkAppendTape.TabIndex = 2;
            this.chkAppendTape.Text = "Append backup";
            this.chkAppendTape.UseVisualStyleBackColor = true;
            this.chkAppendTape.CheckedChanged += new System.EventHandler(this.chkAppendTape_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AllowDrop = true;
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Controls.Add(this.chkAppendTape, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblFreeSpaceThreshold, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.trkFreeSpaceThreshold, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelPercent, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblFreeSpace, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(509, 58);
            this.tableLayoutPanel1.TabIndex = 13;
            // 
            // labelPercent
            // 
            this.labelPercent.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPercent.AutoSize = true;
            this.labelPercent.Location = new System.Drawing.Point(484, 34);
            this.labelPercent.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.labelPercent.Name = "labelPercent";
            this.labelPercent.Size = new System.Drawing.Size(18, 13);
            this.labelPercent.TabIndex = 11;
            this.labelPercent.Text = "%";
            // 
            // TapeAppendControl
            // 
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.Name = "TapeAppendControl";
            this.Size = new System.Drawing.Size(510, 61);
            ((System.ComponentModel.ISupportInitialize)(this.trkFreeSpaceThreshold)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblFreeSpaceThreshold;
        private System.Windows.Forms.Label lblFreeSpace;
        private System.Windows.Forms.TrackBar trkFreeSpaceThreshold;
        private System.Windows.Forms.CheckBox chkAppendTape;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelPercent;
    }
}
