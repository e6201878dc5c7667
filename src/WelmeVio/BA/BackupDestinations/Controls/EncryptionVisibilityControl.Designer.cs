namespace WelmeVio.BA.BackupDestinations.Controls
{
    partial class EncryptionVisibilityControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label encryptionStatusLabel;

        private void InitializeComponent()
        {
            this.encryptionStatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // encryptionStatusLabel
            // 
            this.encryptionStatusLabel.Location = new System.Drawing.Point(3, 0);
            this.encryptionStatusLabel.Name = "encryptionStatusLabel";
            this.encryptionStatusLabel.Size = new System.Drawing.Size(422, 27);
            this.encryptionStatusLabel.TabIndex = 0;
            this.encryptionStatusLabel.Text = "Backup encryption...";
            // 
            // EncryptionVisibilityControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.encryptionStatusLabel);
            this.Name = "EncryptionVisibilityControl";
            this.Size = new System.Drawing.Size(447, 48);
            this.ResumeLayout(false);
        }
    }
}
