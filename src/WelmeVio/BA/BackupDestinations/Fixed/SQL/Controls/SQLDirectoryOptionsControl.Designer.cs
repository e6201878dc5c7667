using System;
using System.Windows.Forms;
using System.IO;

using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupJobs;

namespace WelmeVio.BA.BackupDestinations.Fixed.SQL.Controls
{
    [SettingContext("Options for configuring the SQL destination", "JS_sql_sqlset.jpg")]
    public sealed class SQLDirectoryOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting("txtPath", "Validator", "FieldDescription")]
        static string lsTxtPathValidatorFieldDescription = "SQL directory path";
        [TargetedLocalizedSetting("lblPath", "Text")]
        static string lsLblPathText = "Directory path:";
        [TargetedLocalizedSetting("btnBrowseLocal", "Text")]
        static string lsBtnBrowseLocalText = @"...";
        [TargetedLocalizedSetting("btnInsertVariable", "Text")]
        static string lsBtnInsertVariableText = "&Insert variable...";
        [LocalizedSetting]
        static string vsVirtualPath = "Please select a non-virtual path, either drive-rooted or UNC";
        [TargetedLocalizedSetting("label1", "Text")]
        static string lsLabel1Text = "This directory should only be used for this job's SQL backups";
        [LocalizedSetting]
        static string lsOptionsTitle = "SQL directory options";
        [LocalizedSetting]
        static string vsBlankPath = "The SQL directory path cannot be blank";
        [LocalizedSetting]
        static string lsFolderBrowserText = "Please select a destination directory for your SQL backups";

        #region Private Members

        SQLDirectory setting;
        #endregion

        #region Constructors & Init.
        static SQLDirectoryOptionsControl()
        {
            LocalizedSettings.Load(typeof(SQLDirectoryOptionsControl));
        }

        public SQLDirectoryOptionsControl() : this(null) { }
        public SQLDirectoryOptionsControl(SQLDirectory setting)
        {
            this.setting = setting;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SQLDirectoryOptionsControl));
        }
        #endregion

        public override void LoadMe()
        {
            this.Enabled = true;
            base.LoadMe();

            txtPath.Text = setting.DestinationPath;
        }

        public void SaveSettings(SQLDirectory setting)
        {
            setting.DestinationPath = txtPath.Text;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Form Events
        private void btnBrowseLocal_Click(object sender, EventArgs e)
        {
            FolderBrowser browser = new FolderBrowser(SpecialFolderType.None, lsFolderBrowserText);
            browser.Show(this);

            if (browser.Path != string.Empty)
            {
                txtPath.Text = browser.Path;
                txtPath.SelectionStart = txtPath.Text.Length;
            }
        }

        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            InsertVariableForm form = new InsertVariableForm(true, true);
            if(form.ShowDialog() == DialogResult.OK)
            {
                if (txtPath.SelectionStart == 0)
                    txtPath.SelectionStart = txtPath.Text.Length;

                txtPath.InsertText(form.Variable);
            }
            form.Dispose();
        }

        private void txtPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void txtPath_Leave(object sender, EventArgs e)
        {
        }
        #endregion


        #region Windows Forms code

        public WelmeVio.Windows.Forms.Components.ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Top, helpLink);
        }

        System.ComponentModel.IContainer components;

        void InitializeComponent()
        {
            this.lblPath = new System.Windows.Forms.Label();
            this.btnBrowseLocal = new CortexButton();
            this.txtPath = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.btnInsertVariable = new CortexButton();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // lblPath
            //
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(5, 9);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(80, 13);
            this.lblPath.TabIndex = 7;
            this.lblPath.Text = "Directory path:";
            //
            // btnBrowseLocal
            //
            this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnBrowseLocal.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBrowseLocal.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnBrowseLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseLocal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseLocal.Location = new System.Drawing.Point(360, 4);
            this.btnBrowseLocal.Name = "btnBrowseLocal";
            this.btnBrowseLocal.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseLocal.TabIndex = 9;
            this.btnBrowseLocal.Text = "...";
            this.btnBrowseLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnBrowseLocal.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowseLocal.UseVisualStyleBackColor = true;
            this.btnBrowseLocal.Click += new System.EventHandler(this.btnBrowseLocal_Click);
            //
            // txtPath
            //
            this.txtPath.Location = new System.Drawing.Point(105, 5);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(250, 21);
            this.txtPath.TabIndex = 8;
            this.txtPath.Validator.Converters.ConvertFromMappedToUNC = true;
            this.txtPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtPath.Validator.DisableBypassOnFail = true;
            this.txtPath.Validator.FieldDescription = "SQL directory path";
            this.txtPath.Validator.Validators.RequireContent = true;
            this.txtPath.Validator.Validators.RequireNonVirtualPath = true;
            this.txtPath.Validator.Validators.RequireValidPath = true;
            this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
            this.txtPath.Leave += new System.EventHandler(this.txtPath_Leave);
            //
            // btnInsertVariable
            //
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(223)))), ((int)(((byte)(227)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(390, 4);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(101, 23);
            this.btnInsertVariable.TabIndex = 10;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Brown;
            this.label1.Location = new System.Drawing.Point(105, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(309, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "This directory should only be used for this job's SQL backups";
            //
            // SQLDirectoryOptionsControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.btnBrowseLocal);
            this.Controls.Add(this.btnInsertVariable);
            this.Name = "SQLDirectoryOptionsControl";
            this.Size = new System.Drawing.Size(520, 56);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblPath;
        private CortexButton btnBrowseLocal;
        private TextBoxWithInsert txtPath;
        private CortexButton btnInsertVariable;
        private System.Windows.Forms.Label label1;
        #endregion
    }
}
