/*
 * Builds an expandable section for editing the template backup instance of a manual backup scheme
 * through an inner BackupInstanceControl, with a button to run the backup now. The public
 * constructor first chains to the private one for layout, localization and the help link. It then
 * hands the scheme's template instance and the scheme itself to the inner control. The button
 * raises a run-job menu event for the host. A shared move and resize handler keeps the button
 * below the inner control and refits the section.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.IO;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Menus;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Manual backup defaults section.
	/// </summary>
    public sealed class ManualBackupDefaultsControl : ExpandableSettingControl
	{
        [TargetedLocalizedSetting( new[] { "lblIntro1", "Text" } )] private static string lsLblIntro1Text = "The manual backup scheme allows you to run manual backups only.";
        [TargetedLocalizedSetting( new[] { "lblIntro2", "Text" } )] private static string lsLblIntro2Text = "You can change your default settings for manual backups here.";
        [TargetedLocalizedSetting( new[] { "btnRunNow", "Text" } )] private static string lsBtnRunNowText = "Run backup now";

        [TargetedLocalizedSetting( new[] { "TitleText" } )]        private static string lsTitleText   = "Manual backup defaults";

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        private ManualBackupDefaultsControl()
		{
			// The designer layout must exist before LocalizeControl can replace its texts and
			// before the public constructor reaches the inner control.
			InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(ManualBackupDefaultsControl));

            this.HelpLink = HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Main.schedule );
		}

        /// <summary>
        /// The only public way to build this section; the scheme supplies both the template
        /// instance edited below and the display settings for the inner control.
        /// </summary>
        public ManualBackupDefaultsControl(ManualBackupScheme casualScheme)
            : this()
        {
            // Kept so the template instance can be read from the scheme on the next line.
            this.setting = casualScheme;
            // The instance must be set before the scheme so that LoadMe on the inner control sees
            // both.
            this.backupInstanceControl1.BackupInstance = this.setting.TemplateInstance;
            this.backupInstanceControl1.BackupScheme = casualScheme;
        }

        /// <summary>
        /// Set only by the public constructor; a section built through the private constructor
        /// alone leaves it null.
        /// </summary>
        private ManualBackupScheme setting;

        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblIntro1 = new System.Windows.Forms.Label();
            this.lblIntro2 = new System.Windows.Forms.Label();
            this.btnRunNow = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.backupInstanceControl1 = new WelmeVio.BA.BackupSchemes.Controls.BackupInstanceControl();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(520, 31);
            this.titlePanel.TabIndex = 4;
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(520, 2);
            this.separator1.SWidth = 520;
            // 
            // lblIntro1
            // 
            this.lblIntro1.AutoSize = true;
            this.lblIntro1.Location = new System.Drawing.Point(30, 45);
            this.lblIntro1.Name = "lblIntro1";
            this.lblIntro1.Size = new System.Drawing.Size(329, 13);
            this.lblIntro1.TabIndex = 0;
            this.lblIntro1.Text = "The manual backup scheme allows you to run manual backups only.";
            // 
            // lblIntro2
            // 
            this.lblIntro2.AutoSize = true;
            this.lblIntro2.Location = new System.Drawing.Point(30, 65);
            this.lblIntro2.Name = "lblIntro2";
            this.lblIntro2.Size = new System.Drawing.Size(311, 13);
            this.lblIntro2.TabIndex = 1;
            this.lblIntro2.Text = "You can change your default settings for manual backups here.";
            // 
            // btnRunNow
            // 
            this.btnRunNow.AutoSize = true;
            this.btnRunNow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.btnRunNow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnRunNow.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnRunNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRunNow.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnRunNow.Location = new System.Drawing.Point(133, 225);
            this.btnRunNow.Name = "btnRunNow";
            this.btnRunNow.Size = new System.Drawing.Size(147, 23);
            this.btnRunNow.TabIndex = 3;
            this.btnRunNow.Text = "Run backup now";
            this.btnRunNow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnRunNow.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnRunNow.UseVisualStyleBackColor = true;
            this.btnRunNow.Click += new System.EventHandler(this.btnRunNow_Click);
            // 
            // backupInstanceControl1
            // 
            this.backupInstanceControl1.AllowAutoResize = true;
            this.backupInstanceControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.backupInstanceControl1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.backupInstanceControl1.BackupInstance = null;
            this.backupInstanceControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backupInstanceControl1.Location = new System.Drawing.Point(45, 90);
            this.backupInstanceControl1.MinSize = 31;
            this.backupInstanceControl1.Name = "backupInstanceControl1";
            this.backupInstanceControl1.ResizeMargin = 0;
            this.backupInstanceControl1.ScrollLocked = false;
            this.backupInstanceControl1.Size = new System.Drawing.Size(455, 131);
            this.backupInstanceControl1.TabIndex = 2;
            this.backupInstanceControl1.Move += new System.EventHandler(this.backupInstanceControl1_Resize);
            this.backupInstanceControl1.Resize += new System.EventHandler(this.backupInstanceControl1_Resize);
            // 
            // ManualBackupDefaultsControl
            // 
            this.Controls.Add(this.btnRunNow);
            this.Controls.Add(this.lblIntro2);
            this.Controls.Add(this.lblIntro1);
            this.Controls.Add(this.backupInstanceControl1);
            this.Expanded = true;
            this.Name = "ManualBackupDefaultsControl";
            this.Size = new System.Drawing.Size(520, 258);
            this.TitleText = "Manual backup defaults";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.backupInstanceControl1, 0);
            this.Controls.SetChildIndex(this.lblIntro1, 0);
            this.Controls.SetChildIndex(this.lblIntro2, 0);
            this.Controls.SetChildIndex(this.btnRunNow, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        /// <summary>
        /// Raised as a menu item so the host runs the job the same way as its own run-now command;
        /// no job is passed, so the host supplies it.
        /// </summary>
        private void btnRunNow_Click( object sender, EventArgs e )
        {
            base.OnMenuItemClicked( this, new MenuItemClickedEventArgs( BAMenuItemType.BARunJobNow, null ) );
        }

        /// <summary>
        /// Wired to both Move and Resize so the button stays 5 pixels below the inner control as it
        /// grows or shrinks, then the section resizes to fit.
        /// </summary>
        private void backupInstanceControl1_Resize( object sender, EventArgs e )
        {
            // Example: the designer places the inner control at top 90 with height 131, so its
            // bottom is 221 and the button top becomes 226.
            this.btnRunNow.Top = this.backupInstanceControl1.Bottom + 5;
            // Runs after the button has moved, so the section is sized with the button in its new
            // place.
            this.DoAutoResize();
        }

        #region Fields
        private Label lblIntro1;
        private Label lblIntro2;
        private CortexButton btnRunNow;
        /// <summary>
        /// Created in InitializeComponent with BackupInstance null; the public constructor supplies
        /// the instance and the scheme afterwards.
        /// </summary>
        private BackupInstanceControl backupInstanceControl1;
        private System.ComponentModel.IContainer components;
        #endregion
	}
}
