/*
 * A WinForms settings panel that edits an ICopyToBackupCache setting through a checkbox, a
 * validated directory text box, a browse button and a nested BackupCacheControl bound to the
 * setting's CopyToCache. The constructor binds the setting. LoadMe copies its values into the
 * controls and SaveMe writes them back before calling the base save. Every handler sets the base
 * HasChanged flag, and the checkbox state switches the directory, browse button and nested control
 * on or off together.
 */
namespace WelmeVio.BA.BackupDestinations.Controls {
    using WelmeVio.BA.Help;
    using WelmeVio.BA.Windows.Forms;
    using WelmeVio.Globalization;
    using WelmeVio.Help;
    using WelmeVio.IO;
    using WelmeVio.Settings;
    using WelmeVio.Windows.Forms;
    using WelmeVio.Windows.Forms.Components;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;

    [SettingContext("Dynamic validation text used when configuring a backup cache", "Local_set.jpg")]
    public class CopyToBackupCacheControl : ExpandableSettingControl {
        /// <summary>
        /// Read by LoadMe and SaveMe with no null check, so a setting must be supplied through the
        /// constructor before either is called.
        /// </summary>
        private ICopyToBackupCache setting;

        [TargetedLocalizedSetting(new string[] { "txtDirectory", "Validator", "FieldDescription" })]
        protected static string lsTxtDirectoryValidatorFieldDescription = "Secondary location directory";
        [TargetedLocalizedSetting(new string[] { "lblCopyToCache", "Text" })]
        protected static string lsLblCopyToCacheText = "Copy-to directory:";
        [TargetedLocalizedSetting(new string[] { "chkCopyToCache", "Text" })]
        protected static string lsChkCopyToCacheText = "Copy the backup to the following directory";
        [TargetedLocalizedSetting(new string[] { "btnBrowse", "Text" })]
        protected static string lsBtnBrowseText = "&Browse...";
        [TargetedLocalizedSetting(new string[] { "lblManage", "Text" })]
        protected static string lsLblManageText = "How do you want to manage your secondary backup collection?";
        [TargetedLocalizedSetting(new string[] { "helpMoreInfo", "Text" })]
        protected static string lsHelpMoreInfoText = "More information";
        [TargetedLocalizedSetting(new string[] { "TitleText" })]
        protected static string lsTitleText = "Copy your backups to a secondary location";
        [LocalizedSetting]
        private static string vsVirtualPath = "Please select a non-virtual path, either drive-rooted or UNC";
        [LocalizedSetting]
        private static string lsPathPrompt = "Please select a folder to use as a cache.";

        private System.Windows.Forms.Label lblCopyToCache;
        private TextBoxWithValidator txtDirectory;
        private System.Windows.Forms.CheckBox chkCopyToCache;
        private BackupCacheControl backupCacheControl1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private CortexButton btnBrowse;
        private System.Windows.Forms.Label lblManage;
        private HelpLink helpMoreInfo;
        private System.ComponentModel.IContainer components;

        public CopyToBackupCacheControl() : this(null) {
        }

        public CopyToBackupCacheControl(ICopyToBackupCache setting) {
            this.InitializeComponent();
            // Runs after InitializeComponent because the child controls it localizes must already
            // exist.
            LocalizedSettings.LocalizeControl(this, typeof(CopyToBackupCacheControl));
            this.HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination);
            this.setting = setting;
            // The parameterless constructor passes null, in which case the child control is left
            // without a setting.
            if (setting != null) {
                this.backupCacheControl1.Setting = setting.CopyToCache;
            }
        }

        public override void LoadMe() {
            // The designer leaves the panel disabled, so it only becomes usable once loaded.
            this.Enabled = true;
            base.LoadMe();
            this.chkCopyToCache.Enabled = true;
            this.chkCopyToCache.Checked = this.setting.HasCopyToCache;
            // Assigning Text raises txtDirectory_TextChanged, which sets HasChanged during the
            // load.
            this.txtDirectory.Text = this.setting.CopyToCache.Directory;
            // Called directly because setting Checked to its current value raises no
            // CheckedChanged event, yet the enabled states still have to match the loaded value.
            // It also sets HasChanged to true.
            this.chkCopyToCache_CheckedChanged(null, null);
        }

        public override void SaveMe() {
            this.setting.HasCopyToCache = this.chkCopyToCache.Checked;
            // The directory is saved even when the checkbox is cleared, so a path typed earlier is
            // kept.
            this.setting.CopyToCache.Directory = this.txtDirectory.Text;
            base.SaveMe();
        }

        [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "Auto-generated InitializeComponent() C# code cannot use 'new,' and there is no other intrinsic mechanism for suppressing the need for C# method hiding, other than this.")]
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.lblCopyToCache = new System.Windows.Forms.Label();
            this.chkCopyToCache = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnBrowse = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.lblManage = new System.Windows.Forms.Label();
            this.helpMoreInfo = new WelmeVio.Windows.Forms.Components.HelpLink();
            this.txtDirectory = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.backupCacheControl1 = new BackupCacheControl();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(520, 31);
            this.titlePanel.TabIndex = 7;
            // 
            // lblCopyToCache
            //
            this.lblCopyToCache.AutoSize = true;
            this.lblCopyToCache.Location = new System.Drawing.Point(45, 73);
            this.lblCopyToCache.Name = "lblCopyToCache";
            this.lblCopyToCache.Size = new System.Drawing.Size(96, 13);
            this.lblCopyToCache.TabIndex = 1;
            this.lblCopyToCache.Text = "Copy-to directory:";
            // 
            // chkCopyToCache
            //
            this.chkCopyToCache.AutoSize = true;
            this.chkCopyToCache.ForeColor = System.Drawing.Color.DarkBlue;
            this.chkCopyToCache.Location = new System.Drawing.Point(30, 45);
            this.chkCopyToCache.Name = "chkCopyToCache";
            this.chkCopyToCache.Size = new System.Drawing.Size(230, 17);
            this.chkCopyToCache.TabIndex = 0;
            this.chkCopyToCache.Text = "Copy the backup to the following directory";
            this.chkCopyToCache.UseVisualStyleBackColor = true;
            this.chkCopyToCache.CheckedChanged += new System.EventHandler(this.chkCopyToCache_CheckedChanged);
            // 
            // btnBrowse
            //
            this.btnBrowse.AutoSize = true;
            this.btnBrowse.BackColor = Color.FromArgb(0, 255, 255, 255);
            this.btnBrowse.DialogResult = DialogResult.None;
            this.btnBrowse.FlatStyle = FlatStyle.Standard;
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowse.Location = new System.Drawing.Point(300, 69);
            this.btnBrowse.MinimumSize = new System.Drawing.Size(75, 0);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(80, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.TextAlign = ContentAlignment.MiddleCenter;
            this.btnBrowse.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblManage
            //
            this.lblManage.AutoSize = true;
            this.lblManage.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblManage.Location = new System.Drawing.Point(30, 100);
            this.lblManage.Name = "lblManage";
            this.lblManage.Size = new System.Drawing.Size(312, 13);
            this.lblManage.TabIndex = 4;
            this.lblManage.Text = "How do you want to manage your secondary backup collection?";
            // 
            // helpMoreInfo
            //
            this.helpMoreInfo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpMoreInfo.Location = new System.Drawing.Point(260, 45);
            this.helpMoreInfo.Name = "helpMoreInfo";
            this.helpMoreInfo.Size = new System.Drawing.Size(105, 15);
            this.helpMoreInfo.TabIndex = 6;
            this.helpMoreInfo.Text = "More information";
            this.helpMoreInfo.Visible = false;
            //
            // txtDirectory
            //
            this.txtDirectory.Location = new System.Drawing.Point(45, 70);
            this.txtDirectory.Name = "txtDirectory";
            this.txtDirectory.Size = new System.Drawing.Size(250, 21);
            this.txtDirectory.TabIndex = 2;
            this.txtDirectory.Validator.Converters.ConvertFromMappedToUNC = true;
            this.txtDirectory.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtDirectory.Validator.FieldDescription = "Secondary location directory";
            this.txtDirectory.Validator.Validators.RequireContent = true;
            this.txtDirectory.Validator.Validators.RequireNonVirtualPath = true;
            this.txtDirectory.Validator.Validators.RequireValidPath = true;
            this.txtDirectory.TextChanged += new System.EventHandler(this.txtDirectory_TextChanged);
            // 
            // backupCacheControl1
            // 
            this.backupCacheControl1.AllowAutoResize = true;
            this.backupCacheControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.backupCacheControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.backupCacheControl1.BackColor = System.Drawing.Color.White;
            this.backupCacheControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backupCacheControl1.Location = new System.Drawing.Point(45, 120);
            this.backupCacheControl1.MinSize = 31;
            this.backupCacheControl1.Name = "backupCacheControl1";
            this.backupCacheControl1.ResizeMargin = 0;
            this.backupCacheControl1.ScrollLocked = false;
            this.backupCacheControl1.Size = new System.Drawing.Size(460, 147);
            this.backupCacheControl1.TabIndex = 5;
            // 
            // CopyToBackupCacheControl
            // 
            this.Controls.Add(this.txtDirectory);
            this.Controls.Add(this.helpMoreInfo);
            this.Controls.Add(this.lblManage);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblCopyToCache);
            this.Controls.Add(this.chkCopyToCache);
            this.Controls.Add(this.backupCacheControl1);
            this.Enabled = false;
            this.Expanded = true;
            this.Name = "CopyToBackupCacheControl";
            this.PositionPriority = PositionPriority.Third;
            this.Size = new System.Drawing.Size(520, 277);
            this.TitleText = "Copy your backups to a secondary location";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.backupCacheControl1, 0);
            this.Controls.SetChildIndex(this.chkCopyToCache, 0);
            this.Controls.SetChildIndex(this.lblCopyToCache, 0);
            this.Controls.SetChildIndex(this.btnBrowse, 0);
            this.Controls.SetChildIndex(this.lblManage, 0);
            this.Controls.SetChildIndex(this.helpMoreInfo, 0);
            this.Controls.SetChildIndex(this.txtDirectory, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void btnBrowse_Click(object sender, EventArgs e) {
            // The prompt comes from a localized field rather than a literal.
            var fb = new FolderBrowser(SpecialFolderType.Generic, lsPathPrompt, FolderBrowserFlags.None);
            fb.Show(this);
            // An empty Path leaves both the text box and the change flag untouched. A non-empty
            // Path also triggers txtDirectory_TextChanged through the Text assignment.
            if (fb.Path != string.Empty) {
                this.txtDirectory.Text = fb.Path;
                base.HasChanged = true;
            }
        }

        private void chkCopyToCache_CheckedChanged(object sender, EventArgs e) {
            base.HasChanged = true;
            // A chained assignment gives all three Enabled properties the checkbox value. For
            // example, clearing the box disables the directory, browse button and nested cache
            // control at once.
            this.backupCacheControl1.Enabled = this.txtDirectory.Enabled = this.btnBrowse.Enabled = this.chkCopyToCache.Checked;
        }

        private void txtDirectory_TextChanged(object sender, EventArgs e) {
            base.HasChanged = true;
        }
    }
}
