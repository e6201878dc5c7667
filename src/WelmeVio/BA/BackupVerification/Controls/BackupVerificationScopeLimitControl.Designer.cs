namespace WelmeVio.BA.BackupVerification.Controls
{
    partial class BackupVerificationScopeLimitControl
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
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.chkScopeLimitEnabled = new System.Windows.Forms.CheckBox();
            this.tableLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.AutoSize = true;
            this.tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayout.ColumnCount = 1;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.Controls.Add(this.chkScopeLimitEnabled, 0, 0);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.Padding = new System.Windows.Forms.Padding(30, 0, 0, 0);
            this.tableLayout.RowCount = 2;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.Size = new System.Drawing.Size(166, 23);
            this.tableLayout.TabIndex = 0;
            // 
            // chkScopeLimitEnabled
            // 
            this.chkScopeLimitEnabled.AutoSize = true;
            this.chkScopeLimitEnabled.Location = new System.Drawing.Point(33, 3);
            this.chkScopeLimitEnabled.Name = "chkScopeLimitEnabled";
            this.chkScopeLimitEnabled.Size = new System.Drawing.Size(130, 17);
            this.chkScopeLimitEnabled.TabIndex = 0;
            this.chkScopeLimitEnabled.Text = "Limit test restore job";
            this.chkScopeLimitEnabled.UseVisualStyleBackColor = true;
            this.chkScopeLimitEnabled.CheckedChanged += new System.EventHandler(this.chkScopeLimitEnabled_CheckedChanged);
            // 
            // BackupVerificationScopeLimitControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayout);
            this.Name = "BackupVerificationScopeLimitControl";
            this.Size = new System.Drawing.Size(166, 23);
            this.tableLayout.ResumeLayout(false);
            this.tableLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.CheckBox chkScopeLimitEnabled;
    }
}
