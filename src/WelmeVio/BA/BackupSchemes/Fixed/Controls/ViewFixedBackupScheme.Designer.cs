using WelmeVio.BA.Images;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    partial class ViewFixedBackupScheme
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picDirectory1 = new System.Windows.Forms.PictureBox();
            this.picServer1 = new System.Windows.Forms.PictureBox();
            this.lblBackupDirectory = new System.Windows.Forms.Label();
            this.lblServer = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picServer1)).BeginInit();
            this.SuspendLayout();
            // 
            // picDirectory1
            // 
            this.picDirectory1.Image = WelmeVio.BA.Properties.Resources.folder;
            this.picDirectory1.Location = new System.Drawing.Point(36, 32);
            this.picDirectory1.Name = "picDirectory1";
            this.picDirectory1.Size = new System.Drawing.Size(16, 16);
            this.picDirectory1.TabIndex = 20;
            this.picDirectory1.TabStop = false;
            // 
            // picServer1
            // 
            this.picServer1.Image = WelmeVio.BA.Properties.Resources.server;
            this.picServer1.Location = new System.Drawing.Point(15, 15);
            this.picServer1.Name = "picServer1";
            this.picServer1.Size = new System.Drawing.Size(16, 16);
            this.picServer1.TabIndex = 17;
            this.picServer1.TabStop = false;
            // 
            // lblBackupDirectory
            // 
            this.lblBackupDirectory.AutoSize = true;
            this.lblBackupDirectory.Location = new System.Drawing.Point(54, 33);
            this.lblBackupDirectory.Name = "lblBackupDirectory";
            this.lblBackupDirectory.Size = new System.Drawing.Size(89, 13);
            this.lblBackupDirectory.TabIndex = 19;
            this.lblBackupDirectory.Text = "Backup Directory";
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(33, 16);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(38, 13);
            this.lblServer.TabIndex = 18;
            this.lblServer.Text = "Server";
            // 
            // ViewFixedBackupScheme
            // 
            this.Controls.Add(this.picServer1);
            this.Controls.Add(this.lblBackupDirectory);
            this.Controls.Add(this.picDirectory1);
            this.Controls.Add(this.lblServer);
            this.Name = "ViewFixedBackupScheme";
            this.Controls.SetChildIndex(this.lblServer, 0);
            this.Controls.SetChildIndex(this.picDirectory1, 0);
            this.Controls.SetChildIndex(this.lblBackupDirectory, 0);
            this.Controls.SetChildIndex(this.picServer1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picServer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected System.Windows.Forms.PictureBox picDirectory1;
        protected System.Windows.Forms.PictureBox picServer1;
        protected System.Windows.Forms.Label lblBackupDirectory;
        protected System.Windows.Forms.Label lblServer;
        protected string backupFileExtension;
    }
}
