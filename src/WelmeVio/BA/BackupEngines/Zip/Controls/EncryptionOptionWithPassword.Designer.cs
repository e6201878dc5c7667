using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;
namespace WelmeVio.BA.BackupEngines.Zip.Controls
{
    public partial class EncryptionOptionWithPassword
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
            this.encryptionCheckBox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            
            this.SuspendLayout();
            // 
            // encryptionCheckBox
            // 
            this.encryptionCheckBox.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.encryptionCheckBox, 2);
            this.encryptionCheckBox.Location = new System.Drawing.Point(15, 32);
            this.encryptionCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.encryptionCheckBox.Name = "encryptionCheckBox";
            this.encryptionCheckBox.Size = new System.Drawing.Size(119, 17);
            this.encryptionCheckBox.TabIndex = 19;
            this.encryptionCheckBox.Text = "Encrypt the backup";
            this.encryptionCheckBox.UseVisualStyleBackColor = true;
            this.encryptionCheckBox.CheckedChanged += new System.EventHandler(this.chkEncrypt_CheckedChanged);
            this.tableLayoutPanel1.Controls.Add(this.encryptionCheckBox, 0, 1);
            // 
            // EncryptionOptionWithPassword
            // 
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
