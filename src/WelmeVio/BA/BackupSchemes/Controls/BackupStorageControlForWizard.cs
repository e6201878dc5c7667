/*
 * A wizard page that shows an explanation label and, when built with a BackupCache, a
 * BackupCacheControl for editing that setting. The parameterless constructor only builds the
 * designer label. The other constructor creates the cache control in code, marks it changed so the
 * first save always happens, and places it below the label. It then has the auto-sizing base fit
 * the page around the new child. Both constructors localize only after InitializeComponent, so the
 * label they target already exists.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    [SettingContext("Storage options for backups, shown in the wizard", "Local_set.jpg")]

    public class BackupStorageControlForWizard : AutosizingSettingContainer 
    {	
		/// <summary>
		/// The attribute ties this string to lblExplanation's Text property, and
		/// InitializeComponent sets the same literal as the default.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "lblExplanation", "Text" })]
        protected static string lsLblExplanationText = "How do you want to manage your backups?";


		private WelmeVio.BA.BackupDestinations.Controls.BackupCacheControl backupCacheControl1;
		private System.Windows.Forms.Label lblExplanation;
		private System.ComponentModel.IContainer components = null;

		public BackupStorageControlForWizard()
		{			
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(BackupStorageControlForWizard));			
		}

		public BackupStorageControlForWizard(WelmeVio.BA.BackupDestinations.BackupCache setting)
		{
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(BackupStorageControlForWizard));

            // The cache control is built only here and not in InitializeComponent, so it stays
            // null under the parameterless constructor.
            backupCacheControl1 = new WelmeVio.BA.BackupDestinations.Controls.BackupCacheControl(setting);
			// the first time it gets loaded, we don't need to check if something's changed
			// we always save the first-time to avoid the question whether to keep the previous settings
			backupCacheControl1.HasChanged = true;

            ((System.Windows.Forms.Control)(this.backupCacheControl1)).Location = new System.Drawing.Point(10, 19);
            ((System.Windows.Forms.Control)(this.backupCacheControl1)).Name = "backupCacheControl1";
            ((System.Windows.Forms.Control)(this.backupCacheControl1)).Size = new System.Drawing.Size(498, 142);
            ((System.Windows.Forms.Control)(this.backupCacheControl1)).TabIndex = 2;
 			base.Controls.Add(this.backupCacheControl1);
            ((System.Windows.Forms.Control)(this.backupCacheControl1)).Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // Index 0 brings the cache control to the front of the z-order, ahead of the label
            // added by InitializeComponent.
            base.Controls.SetChildIndex((System.Windows.Forms.Control)(this.backupCacheControl1), 0);

			// The padding and auto-resize settings are applied after the child is added, so the
			// resize covers the cache control's 142-pixel height at y 19.
			this.bottomPadding = 15;
			this.AllowAutoResize = true;
			this.DoAutoResize(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so this check keeps Dispose from
				// calling through null.
				if(components != null)
				{
					components.Dispose();
				}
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
			this.lblExplanation = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblExplanation
			// 
			this.lblExplanation.AutoSize = true;
			this.lblExplanation.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblExplanation.Location = new System.Drawing.Point(0, 0);
			this.lblExplanation.Name = "lblExplanation";
			this.lblExplanation.Size = new System.Drawing.Size(217, 13);
			this.lblExplanation.TabIndex = 3;
			this.lblExplanation.Text = "How do you want to manage your backups?";
			// 
			// BackupStorageControlForWizard
			// 
			this.Controls.Add(this.lblExplanation);
			this.Name = "BackupStorageControlForWizard";
			this.Size = new System.Drawing.Size(514, 152);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
