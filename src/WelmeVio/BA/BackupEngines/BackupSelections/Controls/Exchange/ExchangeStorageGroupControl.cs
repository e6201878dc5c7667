/*
 * Binds one ExchangeServerSelection to a panel of check boxes. LoadMe copies the selection's
 * IsActive and IsAllSelected into the two header boxes, refreshes the selection's storage groups
 * and builds one check box per group, tagging each box with its group. SaveMe writes the boxes
 * back, matching them to groups by name. Checking the backup box shows the group list and
 * select-all row, but only while the server reports storage groups as set up. The selection must
 * be assigned before LoadMe, and the backup-box handler reads its ServerInfo.
 */
namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.Windows.Forms;
	using WelmeVio.Windows.Forms.Components;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Lang = WelmeVio.Globalization.LocalizedSettings;
	using WelmeVio.BA.BackupSelections;
	using WelmeVio.BA.IO.ExchangePicker.Helpers;
	using System.Collections;


	/// <summary>
	/// Settings panel that switches storage-group backup on or off for one server selection and
	/// lists its storage groups as check boxes.
	/// </summary>
	[SettingContext("Selection of exchange storage groups", "")]
    public class ExchangeStorageGroupControl : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer
	{		
		/// <summary>
		/// Shared by LoadMe, SaveMe and the backup-box handler; when it is null or Empty, load and
		/// save do nothing.
		/// </summary>
		private ExchangeServerSelection serverSelection;

		#region UI stuffs

		/// <summary>
		/// Compared with ordinary string equality, so only an exact, case-sensitive name is hidden
		/// and forced inactive.
		/// </summary>
		private static readonly string recoveryStorageGroupName = "Recovery Storage Group";
		[TargetedLocalizedSetting("selectAllCheckBox", "Text")]
		protected static string lsSelectAllCheckBoxText = "Select all storage groups";
		[TargetedLocalizedSetting("selectAllLabel", "Text")]
		protected static string lsSelectAllLabelText = " (new storage groups will also be included)";
		[TargetedLocalizedSetting("storageGroupBackupCheckbox", "Text")]
		protected static string lsStorageGroupBackupCheckboxText = "Back up storage groups";

		private System.Windows.Forms.CheckBox selectAllCheckBox;
		private System.Windows.Forms.Panel selectAllPanel;
		private System.Windows.Forms.Label selectAllLabel;
		private WelmeVio.Windows.Forms.Components.FlowSettingContainer storageGroupPanel;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.CheckBox storageGroupBackupCheckbox;
		private Separator separator1;
		private Panel storageGroupLeftSpacerPanel;
		private IContainer components;
		#endregion



        #region Constructor

        /// <summary>
        /// Localization runs after InitializeComponent because it targets the controls by the names
        /// listed in the TargetedLocalizedSetting attributes, which must already exist.
        /// </summary>
        public ExchangeStorageGroupControl()
                : base()
        {
        	InitializeComponent();
        	Lang.LocalizeControl(this, typeof(ExchangeStorageGroupControl));
        }

        /// <summary>
        /// Only stores the selection; the check boxes stay empty until LoadMe runs.
        /// </summary>
        public ExchangeStorageGroupControl(ExchangeServerSelection serverSelection)
                : this()
        {
        	this.serverSelection = serverSelection;
        }
        #endregion


        #region Public properties

        ///<summary>
        /// the real (direct) backup selection
        ///</summary>

        public ExchangeServerSelection ServerSelection
        {
            get
            {
                return serverSelection;
            }
            set
            {
                serverSelection = value;
            }

        }
        #endregion



        public override void LoadMe()
        {
        	// A null or Empty selection leaves the controls untouched, and SaveMe likewise writes
        	// nothing back.
        	if(serverSelection == null || serverSelection == ExchangeServerSelection.Empty)
        		return;
        	
            // Each assignment raises its CheckedChanged handler when the value actually changes.
            // Loading can therefore set HasChanged, run the server check and expand or collapse
            // the list. Setting select-all also toggles the old boxes before they are rebuilt.
            storageGroupBackupCheckbox.Checked = serverSelection.IsActive;
            selectAllCheckBox.Checked = serverSelection.IsAllSelected;

        	// Runs after the select-all box is set, so the check boxes are rebuilt from the
        	// refreshed selection.
        	RefreshStorageGroups();
        	
            base.LoadMe();
        }


        public override void SaveMe()
        {
        	if(serverSelection == null || serverSelection == ExchangeServerSelection.Empty)
        		return;
        	
        	serverSelection.IsActive = storageGroupBackupCheckbox.Checked;
        	serverSelection.IsAllSelected = selectAllCheckBox.Checked;
        		
			// Matches by name, so a group with no check box, such as the recovery group, keeps the
			// IsActive value it already has.
			foreach(ExchangeStorageSelection storageGroup in serverSelection.StorageGroupSelections)
			{
				// Compares every group with every box, so 3 groups and 3 boxes make 9 name
				// comparisons. If two groups share a name, both take the state of the last
				// matching box.
				foreach(CheckBox c in storageGroupPanel.Controls)
				{
					ExchangeStorageSelection storageGroupControl = c.Tag as ExchangeStorageSelection;
					
					if(storageGroupControl != null && storageGroupControl.Name == storageGroup.Name)
						storageGroup.IsActive = c.Checked;
				}
			}
        	
            base.SaveMe();
        }


        #region Private methods
		private void RefreshStorageGroups()
		{
        	// Refreshes the group list on the selection itself before the check boxes are built
        	// from it.
        	ExchangeServer.RefreshStorageGroups(serverSelection);
        	// Rebuilds the list from the selection's own list, so the boxes always mirror what was
        	// refreshed.
        	AddStorageGroups(serverSelection.StorageGroupSelections);
		}
		
		
		/// <summary>
		/// Keeps the order of storageSelections; an empty list leaves the panel with no boxes.
		/// </summary>
		private void AddStorageGroups(ArrayList storageSelections)
		{
			
			ArrayList checkBoxes = new ArrayList();
			
			foreach (ExchangeStorageSelection ess in storageSelections)
			{
				// the storage group created when installing exchange which never has any data
				// should not be displayed
				if (ess.Name == recoveryStorageGroupName)
				{
					// The group is forced inactive even though it is never shown, so it is never
					// backed up.
					ess.IsActive = false;
					continue;
				}

				CheckBox check = new CheckBox();
				check.Text = ess.Name;
				check.Tag = ess;
				check.Checked = ess.IsActive;
				// Any toggle, whether by the user or by the select-all loop, marks the settings
				// changed.
				check.CheckedChanged += new EventHandler(temp_CheckedChanged);
				checkBoxes.Add(check);
			}
			
			// Old check boxes are removed first, so repeated loads do not add duplicates.
			this.storageGroupPanel.Controls.Clear();
			// ToArray with typeof(Control) makes a real Control[] array, so the cast succeeds even
			// when the list is empty.
			this.storageGroupPanel.Add((Control[])checkBoxes.ToArray(typeof(Control)));
		}
		
		
		
        /// <summary>
        /// Shows or hides the group list and the select-all row together, then resizes to fit the
        /// new height.
        /// </summary>
        private void Expanded(bool value)
        {
            storageGroupPanel.Visible = value;
            selectAllPanel.Visible = value;

            this.DoAutoResize();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
		/// <summary>
		/// Controls are added in reverse of docking order. titlePanel is added last and docks first
		/// at the top, and the spacer takes the left 15 pixels below it. The select-all row and
		/// then the group list stack under the title at x 15. Both start hidden until the backup
		/// box is checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.selectAllCheckBox = new System.Windows.Forms.CheckBox();
			this.selectAllPanel = new System.Windows.Forms.Panel();
			this.selectAllLabel = new System.Windows.Forms.Label();
			this.storageGroupPanel = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.separator1 = new WelmeVio.Windows.Forms.Components.Separator();
			this.storageGroupBackupCheckbox = new System.Windows.Forms.CheckBox();
			this.storageGroupLeftSpacerPanel = new System.Windows.Forms.Panel();
			this.selectAllPanel.SuspendLayout();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectAllCheckBox
			// 
			this.selectAllCheckBox.AutoSize = true;
			this.selectAllCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.selectAllCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.selectAllCheckBox.Location = new System.Drawing.Point(0, 0);
			this.selectAllCheckBox.Name = "selectAllCheckBox";
			this.selectAllCheckBox.Size = new System.Drawing.Size(166, 26);
			this.selectAllCheckBox.TabIndex = 0;
			this.selectAllCheckBox.Text = "Select all storage groups";
			this.selectAllCheckBox.UseVisualStyleBackColor = true;
			this.selectAllCheckBox.CheckedChanged += new System.EventHandler(this.selectAllCheckBox_CheckedChanged);
			// 
			// selectAllPanel
			// 
			this.selectAllPanel.Controls.Add(this.selectAllLabel);
			this.selectAllPanel.Controls.Add(this.selectAllCheckBox);
			this.selectAllPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.selectAllPanel.Location = new System.Drawing.Point(15, 29);
			this.selectAllPanel.Name = "selectAllPanel";
			this.selectAllPanel.Size = new System.Drawing.Size(425, 26);
			this.selectAllPanel.TabIndex = 1;
			this.selectAllPanel.Visible = false;
			// 
			// selectAllLabel
			// 
			this.selectAllLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.selectAllLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.selectAllLabel.Location = new System.Drawing.Point(166, 0);
			this.selectAllLabel.Name = "selectAllLabel";
			this.selectAllLabel.Size = new System.Drawing.Size(259, 26);
			this.selectAllLabel.TabIndex = 1;
			this.selectAllLabel.Text = " (new storage groups will also be included)";
			this.selectAllLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// storageGroupPanel
			// 
			this.storageGroupPanel.AllowAutoResize = true;
			this.storageGroupPanel.AlternateBackColor = System.Drawing.Color.Lavender;
			this.storageGroupPanel.AlternateBackColorActive = false;
			this.storageGroupPanel.BackColor = System.Drawing.Color.White;
			this.storageGroupPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.storageGroupPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.storageGroupPanel.Location = new System.Drawing.Point(15, 55);
			this.storageGroupPanel.Margin = new System.Windows.Forms.Padding(0);
			this.storageGroupPanel.MinSize = 0;
			this.storageGroupPanel.Name = "storageGroupPanel";
			this.storageGroupPanel.NormalBackColor = System.Drawing.Color.White;
			this.storageGroupPanel.ResizeMargin = 10;
			this.storageGroupPanel.Size = new System.Drawing.Size(425, 0);
			this.storageGroupPanel.TabIndex = 14;
			this.storageGroupPanel.Visible = false;
			// 
			// titlePanel
			// 
			this.titlePanel.Controls.Add(this.separator1);
			this.titlePanel.Controls.Add(this.storageGroupBackupCheckbox);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Location = new System.Drawing.Point(0, 0);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(440, 29);
			this.titlePanel.TabIndex = 0;
			// 
			// separator1
			// 
			this.separator1.DarkColor = System.Drawing.Color.White;
			this.separator1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.separator1.Enabled = false;
			this.separator1.LeftSpacing = 29;
			this.separator1.LightColor = System.Drawing.Color.LightGray;
			this.separator1.Location = new System.Drawing.Point(0, 27);
			this.separator1.Name = "separator1";
			this.separator1.RightSpacing = 29;
			this.separator1.Size = new System.Drawing.Size(440, 2);
			this.separator1.SWidth = 440;
			this.separator1.TabIndex = 11;
			// 
			// storageGroupBackupCheckbox
			// 
			this.storageGroupBackupCheckbox.AutoSize = true;
			this.storageGroupBackupCheckbox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.storageGroupBackupCheckbox.Location = new System.Drawing.Point(8, 6);
			this.storageGroupBackupCheckbox.Name = "storageGroupBackupCheckbox";
			this.storageGroupBackupCheckbox.Size = new System.Drawing.Size(156, 17);
			this.storageGroupBackupCheckbox.TabIndex = 10;
			this.storageGroupBackupCheckbox.Text = "Back up storage groups";
			this.storageGroupBackupCheckbox.UseVisualStyleBackColor = true;
			this.storageGroupBackupCheckbox.CheckedChanged += new System.EventHandler(this.storageGroupBackupCheckbox_CheckedChanged);
			// 
			// storageGroupLeftSpacerPanel
			// 
			this.storageGroupLeftSpacerPanel.BackColor = System.Drawing.Color.White;
			this.storageGroupLeftSpacerPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.storageGroupLeftSpacerPanel.Location = new System.Drawing.Point(0, 29);
			this.storageGroupLeftSpacerPanel.Name = "storageGroupLeftSpacerPanel";
			this.storageGroupLeftSpacerPanel.Size = new System.Drawing.Size(15, 119);
			this.storageGroupLeftSpacerPanel.TabIndex = 16;
			// 
			// ExchangeStorageGroupControl
			// 
			this.AllowAutoResize = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.storageGroupPanel);
			this.Controls.Add(this.selectAllPanel);
			this.Controls.Add(this.storageGroupLeftSpacerPanel);
			this.Controls.Add(this.titlePanel);
			this.MinSize = 29;
			this.Name = "ExchangeStorageGroupControl";
			this.Size = new System.Drawing.Size(440, 148);
			this.selectAllPanel.ResumeLayout(false);
			this.selectAllPanel.PerformLayout();
			this.titlePanel.ResumeLayout(false);
			this.titlePanel.PerformLayout();
			this.ResumeLayout(false);
		}
        #endregion


        #region Event handler
        void temp_CheckedChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }
		
		
		/// <summary>
		/// Setting each box raises temp_CheckedChanged for every box whose state actually changes;
		/// the overall flag is set either way.
		/// </summary>
		void selectAllCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking select-all also unchecks every group box, not only the ones it had
			// checked.
			foreach (CheckBox c in storageGroupPanel.Controls)
			{
				c.Checked = selectAllCheckBox.Checked;
			}
			this.HasChanged = true;
		}
		
		
		void storageGroupBackupCheckbox_CheckedChanged(object sender, EventArgs e)
		{				
            // Unchecking needs no server check; it always collapses the list and marks a change.
            if (!storageGroupBackupCheckbox.Checked)
            {
                Expanded(false);
                this.HasChanged = true;
            }
            else
            {
            	// If storage groups are not set up on the server, the box is unchecked again. That
            	// raises this handler once more through the unchecked branch, which collapses the
            	// panel and marks the settings changed.
            	if (ExchangeController.IsStorageGroupSetUp(serverSelection.ServerInfo))
            	{
            		// Reached only after IsStorageGroupSetUp returns true for the selection's
            		// ServerInfo, so the list opens only for a server with storage groups.
            		Expanded(true);
                    this.HasChanged = true;
            	}
            	else
            	{
            		storageGroupBackupCheckbox.Checked = false;
            	}
            }
		}
        #endregion
	}
}
