/*
 * Wraps a BackupCacheControl in an expandable section headed by an explanation label, and picks a
 * help topic based on the destination. The parameterless constructor only sets the general
 * destination help link and adds no cache control. The other two constructors build the cache
 * control around the given BackupCache; the destination overload turns the purge option off.
 */
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// BackupStorage Options Section.
	/// </summary>
    [SettingContext( "Storage options for backups, shown in the job edit area for some destinations", "JS_sql_sqlset.jpg" )]
    public class BackupStorageControl : ExpandableSettingControl
	{
        [TargetedLocalizedSetting( new[] { "lblExplanation", "Text" } )] protected static string lsLblExplanationText = "How do you want to manage the backups on each disk?";

        [TargetedLocalizedSetting(new[] { "TitleText" } )] protected static string lsTitleText = "Backup storage options";

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public BackupStorageControl()
        {
            this.InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(BackupStorageControl));

            this.HelpLink = HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.destination );
        }

        /// <summary>
        /// Chains to the overload below with the purge option off. That overload sets no help link,
        /// so a link is set here only for ISCSI destinations.
        /// </summary>
        public BackupStorageControl( BackupCache setting, BackupDestination destination )
            : this(setting, false)
        {
            if (destination is ISCSI)
            {
                this.HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork);
            }
        }

        public BackupStorageControl( BackupCache setting, bool allowPurgeOption )
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(BackupStorageControl));

            this.backupCacheControl1 = new BackupCacheControl( setting, allowPurgeOption );
			// The cache editor starts with HasChanged set to true when created, before any user
			// edit.
			this.backupCacheControl1.HasChanged = true;
			// Placed at y = 65, below the explanation label at y = 45, and anchored left, top and
			// right so it stretches with the section's width.
			this.backupCacheControl1.Location = new System.Drawing.Point(45, 65);
			this.backupCacheControl1.Name = "backupCacheControl1";
            this.backupCacheControl1.TabIndex = 2;
            this.backupCacheControl1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.Controls.Add(this.backupCacheControl1);

            this.Controls.SetChildIndex( this.backupCacheControl1, 0 );
		}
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
            this.lblExplanation = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(514, 31);
            // 
            // lblExplanation
            // 
            this.lblExplanation.AutoSize = true;
            this.lblExplanation.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblExplanation.Location = new System.Drawing.Point(30, 45);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Size = new System.Drawing.Size(273, 13);
            this.lblExplanation.TabIndex = 3;
            this.lblExplanation.Text = "How do you want to manage the backups on each disk?";
            // 
            // BackupStorageControl
            // 
            this.Controls.Add(this.lblExplanation);
            this.Expanded = true;
            this.Name = "BackupStorageControl";
            this.PositionPriority = WelmeVio.Windows.Forms.Components.PositionPriority.Important;
            this.Size = new System.Drawing.Size(514, 152);
            this.TitleText = "Backup storage options";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.lblExplanation, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        #region Fields
        /// <summary>
        /// Null when the parameterless constructor was used, since only the BackupCache overloads
        /// create it.
        /// </summary>
        private BackupCacheControl backupCacheControl1;
        private Label lblExplanation;
        private System.ComponentModel.IContainer components;
        #endregion
	}
}
