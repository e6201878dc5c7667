/*
 * Builds an expandable settings section that stacks a replication mode control and a storage
 * control in a flow container, with a single-instance-store checkbox panel kept just below it. The
 * constructor that takes a scheme links the section to it: LoadMe copies scheme.UseHardLinks into
 * the checkbox and SaveMe writes it back. Clicking the checkbox or changing the mode marks the
 * section as changed. Picking mirror mode disables both the storage control and the checkbox. The
 * constructor with no arguments builds the stack without a scheme or change handlers, and LoadMe
 * and SaveMe read the scheme, which only the other constructor sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Windows.Forms.Components;
using IDesign.Helpers;


namespace WelmeVio.BA.BackupSchemes.Controls
{
	[Settings.SettingContext("Storage options for backups, shown in the job edit area for some destinations", "JS_sql_sqlset.jpg")]
	public class ReplicationModeControl : WelmeVio.Windows.Forms.Components.ExpandableSettingControl
	{
		private WelmeVio.Windows.Forms.Components.FlowSettingContainer flowSettingContainer1;

		private Panel panel1;
    
        BackupStorageControlForWizard  backupStorageControlForWizard ;
        private CheckBox chkSingleInstanceStore;
        private Label label1;

        /// <summary>
        /// Set only by the (cache, scheme) constructor; LoadMe and SaveMe read it directly.
        /// </summary>
        private IDirectoryBasedScheme scheme;

        private System.ComponentModel.IContainer components;

        [TargetedLocalizedSetting(new string[] {"chkSingleInstanceStore", "Text"})]
        protected static string lsChkSingleInstanceStoreText = "Use the single instance store";

        [TargetedLocalizedSetting(new string[] {"label1", "Text"})]
        protected static string lsLabel1Text = "Turn on the single instance store so that only one copy of each unique file is stored.";

        [TargetedLocalizedSetting(new string[] {"TitleText"})]
        protected static string lsTitleText = "Replication mode options";

		public ReplicationModeControl()
		{
            backupStorageControlForWizard = new BackupStorageControlForWizard();

          	InitializeComponent();

            this.flowSettingContainer1.Add(
                new Control[] {new ReplicationModeControlForWizard(), 
                    backupStorageControlForWizard} );

            LocalizedSettings.LocalizeControl(this, typeof(ReplicationModeControl));
			// Only this constructor sets HelpLink.
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination);
            
		}

        public ReplicationModeControl(BackupCache cache, IDirectoryBasedScheme scheme)
        {
            this.scheme = scheme;
            InitializeComponent();

                       
            LocalizedSettings.LocalizeControl(this, typeof(ReplicationModeControl));

            // A 15 by 1 panel docked left is placed between the two child controls as a spacer in
            // the flow.
            Panel panel = new Panel();
            panel.Size = new Size(15, 1);

            ReplicationModeControlForWizard modeControlForWizard = new ReplicationModeControlForWizard(scheme);
            backupStorageControlForWizard = new BackupStorageControlForWizard(cache);
            this.flowSettingContainer1.Add(
                new Control[] { modeControlForWizard,
                     panel,
                    backupStorageControlForWizard} );

            panel.Dock = DockStyle.Left;

            // The parameterless constructor hooks neither handler, so changes made there never set
            // HasChanged.
            chkSingleInstanceStore.Click += control_HasChangedChanged;
            modeControlForWizard.OptionChangedEvent += new ReplicationModeControlForWizard.OptionChanged(replicationModeControlForWizard_OptionChangedEvent);
        }

        public override void LoadMe()
        {
            // This replaces the designer's default of checked with the stored scheme value.
            chkSingleInstanceStore.Checked = scheme.UseHardLinks;

            base.LoadMe();
        }

        public override void SaveMe()
        {
            scheme.UseHardLinks = chkSingleInstanceStore.Checked;

            base.SaveMe();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
    		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.chkSingleInstanceStore = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.flowSettingContainer1 = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.titlePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(575, 31);
            // 
            // chkSingleInstanceStore
            // 
            this.chkSingleInstanceStore.AutoSize = true;
            this.chkSingleInstanceStore.Checked = true;
            this.chkSingleInstanceStore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSingleInstanceStore.Location = new System.Drawing.Point(5, 0);
            this.chkSingleInstanceStore.Name = "chkSingleInstanceStore";
            this.chkSingleInstanceStore.Size = new System.Drawing.Size(164, 17);
            this.chkSingleInstanceStore.TabIndex = 0;
            this.chkSingleInstanceStore.Text = "Use the single instance store";
            this.chkSingleInstanceStore.UseVisualStyleBackColor = true;

            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(5, 20);
            this.label1.Margin = new System.Windows.Forms.Padding(46, 3, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(510, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "Turn on the single instance store so that only one copy of each unique file is sto" +
    "red.";
            // 
            // flowSettingContainer1
            // 
            this.flowSettingContainer1.AllowAutoResize = true;
            this.flowSettingContainer1.AlternateBackColor = System.Drawing.Color.Lavender;
            this.flowSettingContainer1.AlternateBackColorActive = false;
            this.flowSettingContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowSettingContainer1.BackColor = System.Drawing.Color.White;
            this.flowSettingContainer1.Comparer = null;
            this.flowSettingContainer1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flowSettingContainer1.Location = new System.Drawing.Point(30, 35);
            this.flowSettingContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.flowSettingContainer1.MinSize = 31;
            this.flowSettingContainer1.Name = "flowSettingContainer1";
            this.flowSettingContainer1.NormalBackColor = System.Drawing.Color.White;
            this.flowSettingContainer1.ResizeMargin = 0;
            this.flowSettingContainer1.ScrollLocked = false;
            this.flowSettingContainer1.Size = new System.Drawing.Size(530, 31);
            this.flowSettingContainer1.TabIndex = 1;
            this.flowSettingContainer1.AutoResize += new System.EventHandler(this.flowSettingContainer1_AutoResize);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.chkSingleInstanceStore);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(40, 70);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(520, 50);
            this.panel1.TabIndex = 2;
            // 
            // ReplicationModeControl
            // 
            this.AllowAutoResize = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flowSettingContainer1);
            this.Name = "ReplicationModeControl";
            this.PositionPriority = WelmeVio.Windows.Forms.Components.PositionPriority.HighestPrecedence;
            this.Size = new System.Drawing.Size(575, 220);
            this.TitleText = "Replication mode options";
            this.Controls.SetChildIndex(this.flowSettingContainer1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.titlePanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
		}
		#endregion

        private void control_HasChangedChanged(object sender, EventArgs e)
        {
			HasChanged = true;
        }

        private void replicationModeControlForWizard_OptionChangedEvent(bool isMirror)
        {   
            // Mirror mode disables both the storage control and the checkbox, and switching back
            // enables them again. The checkbox keeps its Checked value while disabled, so SaveMe
            // still writes it.
            backupStorageControlForWizard.Enabled = chkSingleInstanceStore.Enabled = !isMirror;
            
            HasChanged = true;
        }

        private void flowSettingContainer1_AutoResize(object sender, EventArgs e)
        {
            // The flow container resizes itself as its children change size. Moving panel1 to its
            // Bottom keeps the checkbox directly underneath instead of overlapping it.
            this.panel1.Top = this.flowSettingContainer1.Bottom;
        }
	}
}
