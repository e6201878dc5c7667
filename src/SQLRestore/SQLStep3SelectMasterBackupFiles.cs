/*
 * A wizard page where the user builds a list of directories holding backups and then picks one
 * master database backup from the choices the shared ServerSelectionContainer derives from those
 * directories. Directories reach the container through AddDirectory and leave it through
 * deleteSelectedDirectoryItems, and after either change PopulateListBox reloads the backup list
 * from GetMasterDatabaseSelections. On focus, Next is disabled until a MasterDatabaseSelection is
 * chosen. QueryMoveNext writes the chosen file into the container's MasterBackup, where later
 * steps can read it.
 */
namespace SQLRestore
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using WelmeVio.DB;
	using WelmeVio.Windows.Forms.Popups;
	using WelmeVio.Settings;
	using WelmeVio.Globalization;
	using WelmeVio.Windows.Forms;
	using WelmeVio.Windows.Forms.Wizard;

    /// <summary>
    /// Wizard step for selecting the master database backup to restore.
    /// </summary>
    [SettingContext("Step 2 of the SQL restore wizard, used for selecting the location of the backups to restore, and to choose which server to restore to", "SQLrw_DBsel.jpg")]
	public class SQLStep3SelectMasterBackupFiles : WizardStep
	{
		/// <summary>
		/// Pairs this default text with the Text property of the control named directoriesLabel;
		/// LocalizeControl in the constructor applies it, and the fields below follow the same
		/// pattern.
		/// </summary>
		[TargetedLocalizedSetting("directoriesLabel", "Text")]
		protected static string lsDirectoriesLabelText = "Add directories containing backups:";

		[TargetedLocalizedSetting("directoryAddAddButton", "Text")]
		protected static string lsDirectoryAddAddButtonText = "Add";

		[TargetedLocalizedSetting("directoryAddBrowseButton", "Text")]
		protected static string lsDirectoryAddBrowseButtonText = "Browse...";

		[TargetedLocalizedSetting("removeSelectedToolStripMenuItem", "Text")]
		protected static string lsRemoveSelectedToolStripMenuItemText = "Remove selected";

        [TargetedLocalizedSetting("descriptionLabel", "Text")]
        protected static string lsDescriptionLabelText = "Enter or browse to any directories containing backups for the SQL database you wish to restore.  That server will then become available in the 'Select a server to restore:' box below.";

        [TargetedLocalizedSetting("nextLabel", "Text")]
	    protected static string lsNextLabelText = "Click 'Next' to pick the restore times for the databases within the selected server.";

        [TargetedLocalizedSetting("masterDatabaseBackupLabel", "Text")]
        protected static string lsMasterDatabaseBackupLabelText = "Select the master database backup you wish to restore:";

        [TargetedLocalizedSetting("removeButton", "Text")]
        protected static string lsRemoveButtonText = "Remove";

        /// <summary>
        /// Untargeted settings like this one are not bound to a control and are read directly, here
        /// by QueryMoveNext's error popup.
        /// </summary>
        [LocalizedSetting()]
		static string lsValidationMessagePleaseSelectBackupFile = "Please select a backup file before continuing.";

		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Add the directory containing your master database backup then choose a backup to restore.";

		[TargetedLocalizedSetting("Heading")]
		protected static string lsHeading = "Select your master database backup";

		[TargetedLocalizedSetting("StepName")]
		protected static string lsStepName = "Select backup file";

		[LocalizedSetting()]
		static string lsBadDirectoryTitle = "Please select a valid directory";

		[LocalizedSetting()]
		static string lsBadDirectoryMessage = "Directory does not exist";

		[LocalizedSetting()]
		static string lsSelectBackupsDirectory = "Please select the path to your backup files.";

		readonly string[] localServers = new string[] { };
		private ServerSelectionContainer serverSelectionContainer;

		private System.Windows.Forms.ListBox masterDatabaseBackupListBox;
		private System.Windows.Forms.Label masterDatabaseBackupLabel;
		private System.Windows.Forms.Label directoriesLabel;
		private System.Windows.Forms.ListBox directoryListBox;
		private WelmeVio.Windows.Forms.Components.CortexButton directoryAddAddButton;
		private WelmeVio.Windows.Forms.Components.CortexButton directoryAddBrowseButton;
		private System.Windows.Forms.TextBox directoryAddTextBox;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem removeSelectedToolStripMenuItem;
		/// <summary>
		/// Holds the form's accept button while the directory text box has focus, so the Leave
		/// handler can put it back.
		/// </summary>
		private IButtonControl oldAcceptButton;
		private System.Windows.Forms.Label descriptionLabel;
        private	System.Windows.Forms.Label nextLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton removeButton;
        private IContainer components;

        /// <summary>
        /// Constructs a new instance using the specified <see cref="ServerSelectionContainer"/>.
        /// </summary>
        public SQLStep3SelectMasterBackupFiles(ServerSelectionContainer serverSelectionContainer)
		{
			this.serverSelectionContainer = serverSelectionContainer;

			InitializeComponent();
			// Runs after InitializeComponent because the controls must exist first, and the
			// designer's literal Text values would otherwise replace the localized ones.
			LocalizedSettings.LocalizeControl(this, typeof(SQLStep3SelectMasterBackupFiles));

            HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);
        }

        /// <summary>
        /// WizardInitialize implementation.
        /// </summary>
        public override void WizardInitialize()
        {
            // Iterates over a copy because AddDirectory calls RemoveDirectories on the container
            // for paths that no longer exist, which would change the collection mid-loop.
            foreach (string directory in new ArrayList(serverSelectionContainer.SavedDirectories))
            {
                // showUi false shows no message box and does not add the path back to the
                // container it came from.
                AddDirectory(directory, false);
            }

            OnRequestNoHeader();

            base.WizardInitialize();
        }

		private string[] EnumerateLocalServers()
		{
            return null;
		}

        /// <summary>
        /// Gets or sets whether or not this step will be skipped.
        /// </summary>
        public override bool SkipOver
        {
            get
            {
                // The getter reads only the container's SkipMasterRecovery, so whatever the setter
                // passes to the base does not change what this returns.
                return serverSelectionContainer.SkipMasterRecovery;
            }
            set
            {
                base.SkipOver = value;
            }
        }

		public string GetSelectedBackupFileName()
		{
            // An empty string means no choice, either because nothing is selected or because the
            // item is not a MasterDatabaseSelection; callers test it with IsNullOrEmpty.
            if (!(masterDatabaseBackupListBox.SelectedItem is MasterDatabaseSelection ))
                return String.Empty;

            var masterDatabase = (MasterDatabaseSelection)masterDatabaseBackupListBox.SelectedItem;
            return masterDatabase.Filename;
		}

		/// <summary>
		/// Overrides QueryMoveNext.	
		/// </summary>
		public override bool QueryMoveNext()
		{
			// The local check and the base check both run before the container is touched, so a
			// refused move leaves MasterBackup unchanged.
			if( String.IsNullOrEmpty(GetSelectedBackupFileName()) )
			{
				ErrorPopup.Show(lsValidationMessagePleaseSelectBackupFile);
				return false;
			}

			if( !base.QueryMoveNext() )
			{
				return false;
			}

			serverSelectionContainer.MasterBackup = new WelmeVio.DB.BackupFileSpecification(GetSelectedBackupFileName());
			return true;
		}


		/// <summary>
		/// Overrides WizardLostFocus
		/// </summary>
		public override void WizardLostFocus(WizardAction action)
		{
			if( action == WizardAction.Back )
			{
				// Moving Back re-enables Next, which WizardGotFocus may have disabled while this
				// step was shown, so the previous step starts with Next available.
				OnRequestButtonsEnable(WizardAction.Next);
			}

			base.WizardLostFocus(action);
		}

        /// <summary>
        /// Overrides WizardGotFocus.
        /// </summary>
		public override void WizardGotFocus(WizardAction action)
		{
			// The list is rebuilt on every arrival and Items.Clear drops the selection, so the
			// following check normally finds nothing selected and disables Next.
			PopulateListBox();

			if (String.IsNullOrEmpty(GetSelectedBackupFileName()))
			{
				OnRequestButtonsDisable(WizardAction.Next);
			}
			else
			{
				OnRequestButtonsEnable(WizardAction.Next);
			}
		}

		private void deleteSelectedDirectoryItems()
		{
		    // With no directory selected, Delete, the menu item and the Remove button all do
		    // nothing.
		    if (directoryListBox.SelectedItem == null)
		        return;

            // Items are the path strings added by AddDirectory, so ToString gives back the exact
            // path the container stored.
            serverSelectionContainer.RemoveDirectories(new[] {directoryListBox.SelectedItem.ToString()});
            directoryListBox.Items.Remove(directoryListBox.SelectedItem);

            PopulateListBox();
		}

		private bool AddDirectory(string directory, bool showUi)
		{
			// Directory.Exists returns false for an empty or null path, so an empty text box takes
			// the failure branch rather than throwing.
			if( System.IO.Directory.Exists(directory) )
			{
				// No duplicate check is made, so adding the same path twice lists it twice.
				directoryListBox.Items.Add(directory);
				directoryAddTextBox.Text = String.Empty;

			    if (showUi)
			    {
			        serverSelectionContainer.AddDirectories(new[] { directory });
			        PopulateListBox();
			    }
                return true;
			}
			
			if (showUi)
			{
				MessageBox.Show(lsBadDirectoryMessage, lsBadDirectoryTitle, MessageBoxButtons.OK);
			}

			// Failure also drops the path from the container, which is how saved directories that
			// have since disappeared get pruned during WizardInitialize.
			serverSelectionContainer.RemoveDirectories(new string[]{directory});
			return false;
		}

		private void PopulateListBox()
		{
			// BeginUpdate and EndUpdate keep the list from redrawing while it is cleared and
			// refilled.
			masterDatabaseBackupListBox.BeginUpdate();
			masterDatabaseBackupListBox.Items.Clear();
            masterDatabaseBackupListBox.Items.AddRange(serverSelectionContainer.GetMasterDatabaseSelections());
			masterDatabaseBackupListBox.EndUpdate();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Designer generated code
		/// <summary>
		/// This method is required for Windows.Forms Designer support. Do not change the contents
		/// of this method with the code editor.
		/// </summary>	
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLStep3SelectMasterBackupFiles));
			this.directoriesLabel = new System.Windows.Forms.Label();
			this.directoryListBox = new System.Windows.Forms.ListBox();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.removeSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.directoryAddAddButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.directoryAddBrowseButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.directoryAddTextBox = new System.Windows.Forms.TextBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.nextLabel = new System.Windows.Forms.Label();
			this.masterDatabaseBackupListBox = new System.Windows.Forms.ListBox();
			this.masterDatabaseBackupLabel = new System.Windows.Forms.Label();
            this.removeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.pnlStepTitle.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// directoriesLabel
			// 
			this.directoriesLabel.AutoSize = true;
			this.directoriesLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.directoriesLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.directoriesLabel.Location = new System.Drawing.Point(30, 70);
			this.directoriesLabel.Name = "directoriesLabel";
			this.directoriesLabel.Size = new System.Drawing.Size(177, 13);
			this.directoriesLabel.TabIndex = 21;
			this.directoriesLabel.Text = "Add directories containing backups:";
			// 
			// directoryListBox
			// 
			this.directoryListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.directoryListBox.ContextMenuStrip = this.contextMenuStrip1;
			this.directoryListBox.FormattingEnabled = true;
			this.directoryListBox.Location = new System.Drawing.Point(30, 111);
			this.directoryListBox.Name = "directoryListBox";
			this.directoryListBox.Size = new System.Drawing.Size(425, 82);
			this.directoryListBox.TabIndex = 20;
			this.directoryListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.directoryListBox_KeyDown);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeSelectedToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(164, 26);
			// 
			// removeSelectedToolStripMenuItem
			// 
			this.removeSelectedToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("removeSelectedToolStripMenuItem.Image")));
			this.removeSelectedToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.removeSelectedToolStripMenuItem.Name = "removeSelectedToolStripMenuItem";
			this.removeSelectedToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.removeSelectedToolStripMenuItem.Text = "Remove selected";
			this.removeSelectedToolStripMenuItem.Click += new System.EventHandler(this.removeSelectedToolStripMenuItem_Click);
			// 
			// directoryAddAddButton
			// 
			this.directoryAddAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.directoryAddAddButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.directoryAddAddButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.directoryAddAddButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.directoryAddAddButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.directoryAddAddButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.directoryAddAddButton.Location = new System.Drawing.Point(460, 83);
			this.directoryAddAddButton.Name = "directoryAddAddButton";
			this.directoryAddAddButton.Size = new System.Drawing.Size(75, 23);
			this.directoryAddAddButton.TabIndex = 19;
			this.directoryAddAddButton.Text = "Add";
			this.directoryAddAddButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.directoryAddAddButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.directoryAddAddButton.UseVisualStyleBackColor = true;
			this.directoryAddAddButton.Click += new System.EventHandler(this.directoryAddAddButton_Click);
			// 
			// directoryAddBrowseButton
			// 
			this.directoryAddBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.directoryAddBrowseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.directoryAddBrowseButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.directoryAddBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.directoryAddBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.directoryAddBrowseButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.directoryAddBrowseButton.Location = new System.Drawing.Point(380, 83);
			this.directoryAddBrowseButton.Name = "directoryAddBrowseButton";
			this.directoryAddBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.directoryAddBrowseButton.TabIndex = 18;
			this.directoryAddBrowseButton.Text = "Browse...";
			this.directoryAddBrowseButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.directoryAddBrowseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.directoryAddBrowseButton.UseVisualStyleBackColor = true;
			this.directoryAddBrowseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// directoryAddTextBox
			// 
			this.directoryAddTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.directoryAddTextBox.Location = new System.Drawing.Point(30, 85);
			this.directoryAddTextBox.Name = "directoryAddTextBox";
			this.directoryAddTextBox.Size = new System.Drawing.Size(345, 21);
			this.directoryAddTextBox.TabIndex = 17;
			this.directoryAddTextBox.Enter += new System.EventHandler(this.directoryAddTextBox_Enter);
			this.directoryAddTextBox.Leave += new System.EventHandler(this.directoryAddTextBox_Leave);
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.descriptionLabel.Location = new System.Drawing.Point(30, 15);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(466, 40);
			this.descriptionLabel.TabIndex = 26;
			this.descriptionLabel.Text = "Enter or browse to any directories containing backups for the SQL database you wi" +
				"sh to restore.  That server will then become available in the \'Select a server " +
				"to restore:\' box below.";
			// 
			// nextLabel
			// 
			this.nextLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.nextLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.nextLabel.Location = new System.Drawing.Point(110, 371);
			this.nextLabel.Name = "nextLabel";
			this.nextLabel.Size = new System.Drawing.Size(440, 28);
			this.nextLabel.TabIndex = 26;
			this.nextLabel.Text = "Click \'Next\' to pick the restore times for the databases within the selected serv" +
				"er.";
			this.nextLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// masterDatabaseBackupListBox
			// 
			this.masterDatabaseBackupListBox.FormattingEnabled = true;
			this.masterDatabaseBackupListBox.Location = new System.Drawing.Point(30, 235);
			this.masterDatabaseBackupListBox.Name = "masterDatabaseBackupListBox";
			this.masterDatabaseBackupListBox.Size = new System.Drawing.Size(425, 69);
			this.masterDatabaseBackupListBox.TabIndex = 27;
			this.masterDatabaseBackupListBox.SelectedIndexChanged += new System.EventHandler(this.masterDatabaseBackupListBox_SelectedIndexChanged);
			// 
			// masterDatabaseBackupLabel
			// 
			this.masterDatabaseBackupLabel.AutoSize = true;
			this.masterDatabaseBackupLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.masterDatabaseBackupLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.masterDatabaseBackupLabel.Location = new System.Drawing.Point(30, 220);
			this.masterDatabaseBackupLabel.Name = "masterDatabaseBackupLabel";
			this.masterDatabaseBackupLabel.Size = new System.Drawing.Size(276, 13);
			this.masterDatabaseBackupLabel.TabIndex = 21;
			this.masterDatabaseBackupLabel.Text = "Select the master database backup you wish to restore:";
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.removeButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.removeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.removeButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.removeButton.Location = new System.Drawing.Point(460, 110);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(75, 23);
			this.removeButton.TabIndex = 28;
			this.removeButton.Text = "Remove";
			this.removeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.removeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// SQLStep3SelectMasterBackupFiles
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.masterDatabaseBackupListBox);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.nextLabel);
			this.Controls.Add(this.directoryAddTextBox);
			this.Controls.Add(this.masterDatabaseBackupLabel);
			this.Controls.Add(this.directoriesLabel);
			this.Controls.Add(this.directoryListBox);
			this.Controls.Add(this.directoryAddAddButton);
			this.Controls.Add(this.directoryAddBrowseButton);
			this.Description = "Add the directory containing your master database backup then choose a backup to re" +
				"store.";
			this.Heading = "Select your master database backup";
			this.Name = "SQLStep3SelectMasterBackupFiles";
			this.Size = new System.Drawing.Size(560, 403);
			this.StepName = "Select backup file";
			this.Controls.SetChildIndex(this.directoryAddBrowseButton, 0);
			this.Controls.SetChildIndex(this.directoryAddAddButton, 0);
			this.Controls.SetChildIndex(this.directoryListBox, 0);
			this.Controls.SetChildIndex(this.directoriesLabel, 0);
			this.Controls.SetChildIndex(this.masterDatabaseBackupLabel, 0);
			this.Controls.SetChildIndex(this.directoryAddTextBox, 0);
			this.Controls.SetChildIndex(this.nextLabel, 0);
			this.Controls.SetChildIndex(this.descriptionLabel, 0);
			this.Controls.SetChildIndex(this.removeButton, 0);
			this.Controls.SetChildIndex(this.masterDatabaseBackupListBox, 0);
			this.Controls.SetChildIndex(this.pnlStepTitle, 0);
			this.pnlStepTitle.ResumeLayout(false);
			this.pnlStepTitle.PerformLayout();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			FolderBrowser folderBrowser = new FolderBrowser(WelmeVio.IO.SpecialFolderType.MyComputer, lsSelectBackupsDirectory);
			folderBrowser.Show(this);

			// An empty Path is ignored; any other path goes through AddDirectory with the usual
			// existence check and message.
			if(folderBrowser.Path != String.Empty)
				AddDirectory(folderBrowser.Path, true);
		}

		private void directoryAddAddButton_Click(object sender, System.EventArgs e)
		{
			AddDirectory(directoryAddTextBox.Text, true);
		}

		private void directoryAddTextBox_Enter(object sender, System.EventArgs e)
		{
			// FindForm returns null while the step is not hosted on a form, so there is no accept
			// button to swap.
			var parentForm = FindForm();

		    if (parentForm == null)
		        return;

		    oldAcceptButton = parentForm.AcceptButton;
		    // While typing a path, pressing Enter clicks Add instead of the form's own default
		    // button.
		    parentForm.AcceptButton = directoryAddAddButton;
		}

		private void directoryAddTextBox_Leave(object sender, System.EventArgs e)
		{
            var parentForm = FindForm();

            if (parentForm == null)
                return;

            // Restores the button saved on Enter; it stays null if Enter ran before the step had a
            // form.
            parentForm.AcceptButton = oldAcceptButton;
		}

		private void directoryListBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Only the Delete key is handled; other keys keep the list box's default behaviour.
			if(e.KeyCode == System.Windows.Forms.Keys.Delete)
				deleteSelectedDirectoryItems();
		}

		private void removeSelectedToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			deleteSelectedDirectoryItems();
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
            deleteSelectedDirectoryItems();
		}

		private void masterDatabaseBackupListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // Any selection change enables Next, including one caused by clearing the list;
            // QueryMoveNext still refuses to move on when no backup file is selected.
            OnRequestButtonsEnable(WizardAction.Next);
		}
	}
}
