namespace WelmeVio.BA.BackupDestinations.Controls
{
    partial class DeleteOldBackupsOptionsControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox deleteOldBackupsCheckBox;
        private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize deleteOldBackupsLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.deleteOldBackupsCheckBox = new System.Windows.Forms.CheckBox();
            this.deleteOldBackupsLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // deleteOldBackupsCheckBox
            // 
            this.deleteOldBackupsCheckBox.AutoSize = true;
            this.deleteOldBackupsCheckBox.Location = new System.Drawing.Point(15, 2);
            this.deleteOldBackupsCheckBox.Name = "deleteOldBackupsCheckBox";
            this.deleteOldBackupsCheckBox.Size = new System.Drawing.Size(138, 17);
            this.deleteOldBackupsCheckBox.TabIndex = 0;
            this.deleteOldBackupsCheckBox.Text = "Delete previous backup";
            this.deleteOldBackupsCheckBox.UseVisualStyleBackColor = true;
            this.deleteOldBackupsCheckBox.CheckedChanged += new System.EventHandler(this.deleteOldBackupsCheckBox_CheckedChanged);
            // 
            // deleteOldBackupsLabel
            // 
            this.deleteOldBackupsLabel.Autoresize = true;
            this.deleteOldBackupsLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.deleteOldBackupsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.deleteOldBackupsLabel.Location = new System.Drawing.Point(0, 13);
            this.deleteOldBackupsLabel.Marginh = 0;
            this.deleteOldBackupsLabel.MinimumHeight = 0;
            this.deleteOldBackupsLabel.Name = "deleteOldBackupsLabel";
            this.deleteOldBackupsLabel.Size = new System.Drawing.Size(514, 27);
            this.deleteOldBackupsLabel.TabIndex = 2;
            this.deleteOldBackupsLabel.Text = "Select this option to delete the previous backup before starting a new one.  This may resolve errors received when overwriting old backups.  Selecting this option will make your backups slower.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(119, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Delete previous backup";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.deleteOldBackupsCheckBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 40);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(514, 24);
            this.panel1.TabIndex = 4;
            // 
            // DeleteOldBackupsOptionsControl
            // 
            this.AutoSize = true;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.deleteOldBackupsLabel);
            this.Controls.Add(this.label1);
            this.Enabled = false;
            this.Name = "DeleteOldBackupsOptionsControl";
            this.Size = new System.Drawing.Size(514, 74);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
