namespace WelmeVio.BA.IO.ClusterSharedVolume
{
    partial class HyperVCSVTab
    {
        private System.ComponentModel.IContainer components = null;
        private ChooseIntermediateDriveForCSVControl controlChooseIntermediateDriveForCSV;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.controlChooseIntermediateDriveForCSV = new ChooseIntermediateDriveForCSVControl();
            this.SuspendLayout();
            // 
            // controlChooseIntermediateDriveForCSV
            // 
            this.controlChooseIntermediateDriveForCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.controlChooseIntermediateDriveForCSV.BackColor = System.Drawing.SystemColors.Window;
            this.controlChooseIntermediateDriveForCSV.Location = new System.Drawing.Point(3, 3);
            this.controlChooseIntermediateDriveForCSV.Name = "controlChooseIntermediateDriveForCSV";
            this.controlChooseIntermediateDriveForCSV.Size = new System.Drawing.Size(572, 309);
            this.controlChooseIntermediateDriveForCSV.TabIndex = 0;
            // 
            // HyperVCSVTab
            // 
            this.Controls.Add(this.controlChooseIntermediateDriveForCSV);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "HyperVCSVTab";
            this.Size = new System.Drawing.Size(578, 315);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
