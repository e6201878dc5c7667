namespace WelmeVio.Lazarus.LazarusEngine.Controls
{
    partial class LazarusEngineStatusDisplay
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
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.operationLabel = new System.Windows.Forms.Label();
            this.lblVolume = new System.Windows.Forms.Label();
            this.volumeBox = new System.Windows.Forms.Label();
            this.operationBox = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.lblVolume, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.volumeBox, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.operationBox, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.operationLabel, 0, 4);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(10, 5);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 6;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(337, 164);
            this.tableLayoutPanel2.TabIndex = 66;
            // 
            // operationLabel
            // 
            this.operationLabel.AutoSize = true;
            this.operationLabel.BackColor = System.Drawing.SystemColors.Control;
            this.operationLabel.Location = new System.Drawing.Point(0, 23);
            this.operationLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.operationLabel.Name = "operationLabel";
            this.operationLabel.Size = new System.Drawing.Size(56, 13);
            this.operationLabel.TabIndex = 67;
            this.operationLabel.Text = "Operation:";
            this.operationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVolume
            // 
            this.lblVolume.AutoSize = true;
            this.lblVolume.BackColor = System.Drawing.SystemColors.Control;
            this.lblVolume.Location = new System.Drawing.Point(0, 3);
            this.lblVolume.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.lblVolume.Name = "lblVolume";
            this.lblVolume.Size = new System.Drawing.Size(45, 13);
            this.lblVolume.TabIndex = 69;
            this.lblVolume.Text = "Volume:";
            this.lblVolume.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // volumeBox
            // 
            this.volumeBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
            this.volumeBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.volumeBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.volumeBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.volumeBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.volumeBox.Location = new System.Drawing.Point(62, 2);
            this.volumeBox.MinimumSize = new System.Drawing.Size(123, 0);
            this.volumeBox.Name = "volumeBox";
            this.volumeBox.Size = new System.Drawing.Size(266, 15);
            this.volumeBox.TabIndex = 70;
            this.volumeBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // operationBox
            // 
            this.operationBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
            this.operationBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.operationBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.operationBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.operationBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.operationBox.Location = new System.Drawing.Point(62, 22);
            this.operationBox.MinimumSize = new System.Drawing.Size(123, 0);
            this.operationBox.Name = "operationBox";
            this.operationBox.Size = new System.Drawing.Size(266, 15);
            this.operationBox.TabIndex = 68;
            this.operationBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cancelButton
            // 
            this.cancelButton.AutoSize = true;
            this.cancelButton.Location = new System.Drawing.Point(258, 175);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(89, 23);
            this.cancelButton.TabIndex = 71;
            this.cancelButton.Text = "&Cancel backup";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // LazarusEngineStatusDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "LazarusEngineStatusDisplay";
            this.Size = new System.Drawing.Size(352, 205);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        [WelmeVio.Globalization.TargetedLocalizedSetting("operationLabel", "Text")]
        static string lsOperationLabelText = "Operation:";

        [WelmeVio.Globalization.TargetedLocalizedSetting("lblVolume", "Text")]
        static string lsLblVolumeText = "Volume:";

        [WelmeVio.Globalization.TargetedLocalizedSetting("cancelButton", "Text")]
        static string lsCancelButtonText = "&Cancel backup";

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label operationLabel;
        private System.Windows.Forms.Label lblVolume;
        private System.Windows.Forms.Label volumeBox;
        private System.Windows.Forms.Label operationBox;
        private System.Windows.Forms.Button cancelButton;
    }
}
