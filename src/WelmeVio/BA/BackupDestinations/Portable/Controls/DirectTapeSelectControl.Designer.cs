namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    partial class DirectTapeSelectControl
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
            this.driveNameComboBox = new System.Windows.Forms.ComboBox();
            this.driveNameLabel = new System.Windows.Forms.Label();
            this.detectButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.symbolicNameLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // driveNameComboBox
            // 
            this.driveNameComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.driveNameComboBox.FormattingEnabled = true;
            this.driveNameComboBox.Location = new System.Drawing.Point(82, 3);
            this.driveNameComboBox.Name = "driveNameComboBox";
            this.driveNameComboBox.Size = new System.Drawing.Size(319, 21);
            this.driveNameComboBox.TabIndex = 0;
            this.driveNameComboBox.SelectedIndexChanged += new System.EventHandler(this.driveNameComboBox_SelectedIndexChanged);
            this.driveNameComboBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.driveNameComboBox_MouseDown);
            // 
            // driveNameLabel
            // 
            this.driveNameLabel.AutoSize = true;
            this.driveNameLabel.Location = new System.Drawing.Point(3, 6);
            this.driveNameLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.driveNameLabel.Name = "driveNameLabel";
            this.driveNameLabel.Size = new System.Drawing.Size(73, 13);
            this.driveNameLabel.TabIndex = 1;
            this.driveNameLabel.Text = "Device name:";
            // 
            // detectButton
            // 
            this.detectButton.AutoSize = true;
            this.detectButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.detectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.detectButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.detectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.detectButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.detectButton.Location = new System.Drawing.Point(407, 2);
            this.detectButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.detectButton.MinimumSize = new System.Drawing.Size(75, 23);
            this.detectButton.Name = "detectButton";
            this.detectButton.Size = new System.Drawing.Size(75, 23);
            this.detectButton.TabIndex = 2;
            this.detectButton.Text = "Detect";
            this.detectButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.detectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.detectButton.UseVisualStyleBackColor = true;
            this.detectButton.Click += new System.EventHandler(this.detectButton_Click);
            // 
            // symbolicNameLabel
            // 
            this.symbolicNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.symbolicNameLabel.AutoSize = true;
            this.symbolicNameLabel.ForeColor = System.Drawing.Color.DimGray;
            this.symbolicNameLabel.Location = new System.Drawing.Point(313, 26);
            this.symbolicNameLabel.Name = "symbolicNameLabel";
            this.symbolicNameLabel.Size = new System.Drawing.Size(88, 13);
            this.symbolicNameLabel.TabIndex = 1;
            this.symbolicNameLabel.Text = "<symbolic name>";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.driveNameLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.symbolicNameLabel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.detectButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.driveNameComboBox, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(485, 45);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // DirectTapeSelectControl
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DirectTapeSelectControl";
            this.Size = new System.Drawing.Size(485, 45);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox driveNameComboBox;
        private System.Windows.Forms.Label driveNameLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton detectButton;
        private System.Windows.Forms.Label symbolicNameLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
