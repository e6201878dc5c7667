namespace WelmeVio.BA.BackupSchemes.Controls
{
    partial class BackupFilenameControl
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
            this.lblChoose = new System.Windows.Forms.Label();
            this.txtBackupFilename = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.lblExample = new System.Windows.Forms.Label();
            this.btnInsertVariable = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TitleLabel
            // 
            this.titlePanel.Size = new System.Drawing.Size(520, 31);
            this.TitleText = "Backup file naming";
            // 
            // lblChoose
            this.lblChoose.AutoSize = true;
            this.lblChoose.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblChoose.Location = new System.Drawing.Point(30, 45);
            this.lblChoose.Name = "lblChoose";
            this.lblChoose.Size = new System.Drawing.Size(186, 13);
            this.lblChoose.TabIndex = 1;
            this.lblChoose.Text = "Choose a file name for your backups:";
            // 
            // txtBackupFilename
            // 
            this.txtBackupFilename.Location = new System.Drawing.Point(45, 65);
            this.txtBackupFilename.Name = "txtBackupFilename";
            this.txtBackupFilename.Size = new System.Drawing.Size(250, 21);
            this.txtBackupFilename.TabIndex = 2;
            this.txtBackupFilename.Text = "%FILE_DATE%.bkf";
            this.txtBackupFilename.Validator.FieldDescription = "File name";
            this.txtBackupFilename.Validator.Validators.RequireContent = true;
            this.txtBackupFilename.Validator.Validators.RequireValidFileChars = true;
            this.txtBackupFilename.TextChanged += new System.EventHandler(this.txtBackupFilename_TextChanged);
            // 
            // lblExample
            // 
            this.lblExample.AutoSize = true;
            this.lblExample.ForeColor = System.Drawing.Color.DimGray;
            this.lblExample.Location = new System.Drawing.Point(45, 89);
            this.lblExample.Name = "lblExample";
            this.lblExample.Size = new System.Drawing.Size(101, 13);
            this.lblExample.TabIndex = 4;
            this.lblExample.Text = "eg. 2006-05-04.bkf";
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(300, 64);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(101, 23);
            this.btnInsertVariable.TabIndex = 3;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // BackupFilenameControl
            //
            this.Controls.Add(this.btnInsertVariable);
            this.Controls.Add(this.lblExample);
            this.Controls.Add(this.txtBackupFilename);
            this.Controls.Add(this.lblChoose);
            this.Enabled = false;
            this.Expanded = true;
            this.Name = "BackupFilenameControl";
            this.PositionPriority = WelmeVio.Windows.Forms.Components.PositionPriority.High;
            this.Size = new System.Drawing.Size(520, 125);
            this.Load += new System.EventHandler(this.BackupFilenameControl_Load);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.lblChoose, 0);
            this.Controls.SetChildIndex(this.txtBackupFilename, 0);
            this.Controls.SetChildIndex(this.lblExample, 0);
            this.Controls.SetChildIndex(this.btnInsertVariable, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        System.Windows.Forms.Label lblChoose;
        WelmeVio.Windows.Forms.Components.TextBoxWithInsert txtBackupFilename;
        System.Windows.Forms.Label lblExample;
        WelmeVio.Windows.Forms.Components.CortexButton btnInsertVariable;
    }
}
