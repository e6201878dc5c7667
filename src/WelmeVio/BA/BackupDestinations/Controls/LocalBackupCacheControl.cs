/*
 * Provides the expandable settings panel where the user chooses whether to keep a local copy of
 * each backup and in which directory. The constructor applies localized texts and hands the
 * setting's LocalCache to the nested cache control. LoadMe copies the setting into the checkbox
 * and directory box, and SaveMe writes them back before calling the base. The checkbox handler
 * turns the directory, browse and collection-management controls on or off together, and every
 * user edit sets HasChanged. LoadMe and SaveMe read the ILocalBackupCache passed to the
 * constructor, so they need it to be non-null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.IO;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Controls
{
	[SettingContext("Text used in the \"Keep local copies\" configuration section of destinations, eg. Optical drives", "JS_destoptical.jpg")]
	public class LocalBackupCacheControl : ExpandableSettingControl
	{
		#region Member Variables

		/// <summary>
		/// These static strings are the default texts; LocalizeControl in the constructor applies
		/// any localized replacements to the control and property each attribute names.
		/// </summary>
		[TargetedLocalizedSetting("txtDirectory", "Validator", "FieldDescription")]
		protected static string lsTxtDirectoryValidatorFieldDescription = "Local copy directory path";

		[TargetedLocalizedSetting("lblLocalCache", "Text")]
		protected static string lsLblLocalCacheText = "Local backup directory:";

		[TargetedLocalizedSetting("chkLocalCache", "Text")]
		protected static string lsChkLocalCacheText = "Keep a local copy of each backup in the following directory\r\n";

		[TargetedLocalizedSetting("btnBrowse", "Text")]
		protected static string lsBtnBrowseText = "&Browse...";

		[TargetedLocalizedSetting("lblManage", "Text")]
		protected static string lsLblManageText = "How do you want to manage your local backup collection?";

		[TargetedLocalizedSetting("helpMoreInfo", "Text")]
		protected static string lsHelpMoreInfoText = "More information";

		[TargetedLocalizedSetting("TitleText")]
		protected static string lsTitleText = "Keep local copies of your backups";

		private ILocalBackupCache setting;

		[LocalizedSetting]
		private static string lsPathPrompt = "Please select a folder to use as a local cache.";

		#endregion
		#region Controls

		private Label lblLocalCache;
		private TextBoxWithValidator txtDirectory;
		private CheckBox chkLocalCache;
		private BackupCacheControl backupCacheControl1;
		private FolderBrowserDialog folderBrowserDialog1;
		private CortexButton btnBrowse;
		private Label lblManage;
		private HelpLink helpMoreInfo;

		#endregion
				
		#region Constructors/Destructors

        /// <summary>
        /// Passes a null setting, so the nested cache control gets no Setting and the stored
        /// setting stays null.
        /// </summary>
        public LocalBackupCacheControl() : this(null, String.Empty) { }
		public LocalBackupCacheControl(ILocalBackupCache setting, string helpLink)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Apply any localizations that replace original values
			LocalizedSettings.LocalizeControl(this, typeof(LocalBackupCacheControl));

			this.HelpLink = helpLink;

			this.setting = setting;
			// The nested control is only given its Setting when one is supplied.
			if (setting != null)
				this.backupCacheControl1.Setting = setting.LocalCache;
		}

		#endregion

		#region IExpandableSettingControl Members

		public override void LoadMe()
		{
			// InitializeComponent leaves the panel disabled, so it stays inert until LoadMe
			// enables it.
			this.Enabled = true;
			base.LoadMe();

			// A destination that requires a local cache shows the box checked and locked, so the
			// user cannot turn the copy off.
			if (this.setting.MustHaveLocalCache)
			{
				this.chkLocalCache.Enabled = false;
				this.chkLocalCache.Checked = true;
			}
			else
			{
				this.chkLocalCache.Enabled = true;
				this.chkLocalCache.Checked = this.setting.HasLocalCache;
			}

			this.txtDirectory.Text = this.setting.LocalCache.Directory;

			// Called directly so the dependent controls match the loaded checkbox state even when
			// assigning Checked raised no CheckedChanged because the value did not change.
			this.chkLocalCache_CheckedChanged(null, null);
		}

		public override void SaveMe()
		{
			// The checkbox and directory text are copied into the setting before base.SaveMe runs.
			this.setting.HasLocalCache = this.chkLocalCache.Checked;
			this.setting.LocalCache.Directory = this.txtDirectory.Text;

			base.SaveMe();
		}

		#endregion

		#region Dispose

		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Event Handlers

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			FolderBrowser fb = new FolderBrowser(SpecialFolderType.HardDisk, lsPathPrompt);
			fb.Show(this);
			// An empty Path is treated as no selection, so the text box and HasChanged stay as
			// they were.
			if (fb.Path != String.Empty)
			{
				this.txtDirectory.Text = fb.Path;
				this.HasChanged = true;
			}
		}

		private void chkLocalCache_CheckedChanged(object sender, System.EventArgs e)
		{
			this.HasChanged = true;
			// The chained assignment gives all four controls the checkbox state, so unchecking
			// disables the directory box, Browse, the manage label and the nested cache control at
			// once.
			this.txtDirectory.Enabled = this.backupCacheControl1.Enabled = this.lblManage.Enabled = this.btnBrowse.Enabled = this.chkLocalCache.Checked;
		}

		private void txtDirectory_TextChanged(object sender, System.EventArgs e)
		{
			this.HasChanged = true;
		}

		private void LocalBackupCacheControl_Load(object sender, System.EventArgs e)
		{

		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblLocalCache = new System.Windows.Forms.Label();
			this.txtDirectory = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
			this.chkLocalCache = new System.Windows.Forms.CheckBox();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.btnBrowse = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.lblManage = new System.Windows.Forms.Label();
			this.helpMoreInfo = new WelmeVio.Windows.Forms.Components.HelpLink();
			this.backupCacheControl1 = new WelmeVio.BA.BackupDestinations.Controls.BackupCacheControl();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.Size = new System.Drawing.Size(520, 31);
			// 
			// lblLocalCache
			// 
			this.lblLocalCache.AutoSize = true;
			this.lblLocalCache.Location = new System.Drawing.Point(49, 75);
			this.lblLocalCache.Name = "lblLocalCache";
			this.lblLocalCache.Size = new System.Drawing.Size(118, 13);
			this.lblLocalCache.TabIndex = 4;
			this.lblLocalCache.Text = "Local backup directory:";
			// 
			// txtDirectory
			// 
			this.txtDirectory.Location = new System.Drawing.Point(45, 70);
			this.txtDirectory.Name = "txtDirectory";
			this.txtDirectory.Size = new System.Drawing.Size(250, 21);
			this.txtDirectory.TabIndex = 3;
			this.txtDirectory.TabStop = false;
			this.txtDirectory.Validator.Converters.ConvertFromMappedToUNC = true;
			this.txtDirectory.Validator.Converters.ConvertToEndWithSlash = true;
			this.txtDirectory.Validator.FieldDescription = "Local copy directory path";
			this.txtDirectory.Validator.Validators.RequireContent = true;
			this.txtDirectory.Validator.Validators.RequireNonVirtualPath = true;
			this.txtDirectory.Validator.Validators.RequireValidPath = true;
			this.txtDirectory.TextChanged += new System.EventHandler(this.txtDirectory_TextChanged);
			// 
			// chkLocalCache
			// 
			this.chkLocalCache.AutoSize = true;
			this.chkLocalCache.ForeColor = System.Drawing.Color.DarkBlue;
			this.chkLocalCache.Location = new System.Drawing.Point(30, 45);
			this.chkLocalCache.Name = "chkLocalCache";
			this.chkLocalCache.Size = new System.Drawing.Size(306, 17);
			this.chkLocalCache.TabIndex = 1;
			this.chkLocalCache.TabStop = false;
			this.chkLocalCache.Text = "Keep a local copy of each backup in the following directory\r\n";
			this.chkLocalCache.UseVisualStyleBackColor = true;
			this.chkLocalCache.CheckedChanged += new System.EventHandler(this.chkLocalCache_CheckedChanged);
			// 
			// btnBrowse
			// 
			this.btnBrowse.AutoSize = true;
			this.btnBrowse.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.btnBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnBrowse.Location = new System.Drawing.Point(300, 69);
			this.btnBrowse.MinimumSize = new System.Drawing.Size(75, 0);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(80, 23);
			this.btnBrowse.TabIndex = 5;
			this.btnBrowse.TabStop = false;
			this.btnBrowse.Text = "&Browse...";
			this.btnBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnBrowse.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// lblManage
			// 
			this.lblManage.AutoSize = true;
			this.lblManage.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblManage.Location = new System.Drawing.Point(30, 100);
			this.lblManage.Name = "lblManage";
			this.lblManage.Size = new System.Drawing.Size(283, 13);
			this.lblManage.TabIndex = 6;
			this.lblManage.Text = "How do you want to manage your local backup collection?";
			// 
			// helpMoreInfo
			// 
			this.helpMoreInfo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpMoreInfo.Location = new System.Drawing.Point(345, 45);
			this.helpMoreInfo.Name = "helpMoreInfo";
			this.helpMoreInfo.Size = new System.Drawing.Size(105, 15);
			this.helpMoreInfo.TabIndex = 2;
			this.helpMoreInfo.TabStop = false;
			this.helpMoreInfo.Text = "More information";
			this.helpMoreInfo.Visible = false;
			// 
			// backupCacheControl1
			// 
			this.backupCacheControl1.AllowAutoResize = true;
			this.backupCacheControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.backupCacheControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.backupCacheControl1.BackColor = System.Drawing.Color.White;
			this.backupCacheControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.backupCacheControl1.Location = new System.Drawing.Point(45, 120);
			this.backupCacheControl1.MinSize = 31;
			this.backupCacheControl1.Name = "backupCacheControl1";
			this.backupCacheControl1.ResizeMargin = 0;
			this.backupCacheControl1.ScrollLocked = false;
			this.backupCacheControl1.Size = new System.Drawing.Size(460, 147);
			this.backupCacheControl1.TabIndex = 7;
			// 
			// LocalBackupCacheControl
			// 
			this.AllowAutoResize = false;
			this.Controls.Add(this.txtDirectory);
			this.Controls.Add(this.helpMoreInfo);
			this.Controls.Add(this.lblManage);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.lblLocalCache);
			this.Controls.Add(this.chkLocalCache);
			this.Controls.Add(this.backupCacheControl1);
			this.Enabled = false;
			this.Name = "LocalBackupCacheControl";
			this.Size = new System.Drawing.Size(520, 280);
			this.TitleText = "Keep local copies of your backups";
			this.Load += new System.EventHandler(this.LocalBackupCacheControl_Load);
			this.Controls.SetChildIndex(this.titlePanel, 0);
			this.Controls.SetChildIndex(this.backupCacheControl1, 0);
			this.Controls.SetChildIndex(this.chkLocalCache, 0);
			this.Controls.SetChildIndex(this.lblLocalCache, 0);
			this.Controls.SetChildIndex(this.btnBrowse, 0);
			this.Controls.SetChildIndex(this.lblManage, 0);
			this.Controls.SetChildIndex(this.helpMoreInfo, 0);
			this.Controls.SetChildIndex(this.txtDirectory, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
