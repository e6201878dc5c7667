using System;
using System.Collections;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Wizard;

namespace SQLRestore
{
	/// <summary>
	/// Step 5 of the SQL restore wizard: the directories holding the database backups the point in
	/// time restore searches. The databases of the selected server found there are listed; Next
	/// needs at least one backup of that server.
	/// </summary>
	[SettingContext("Step 5 of the SQL restore wizard, used for selecting the directories holding the database backups to restore", "SQLrw_DBsel.jpg")]
	public class SQLStep5SelectPITBackupFiles : WizardStep
	{
		[TargetedLocalizedSetting("directoriesLabel", "Text")]
		protected static string lsDirectoriesLabelText = "Add directories containing backups:";
		[TargetedLocalizedSetting("directoryAddAddButton", "Text")]
		protected static string lsDirectoryAddAddButtonText = "Add";
		[TargetedLocalizedSetting("directoryAddBrowseButton", "Text")]
		protected static string lsDirectoryAddBrowseButtonText = "Browse...";
		[TargetedLocalizedSetting("removeButton", "Text")]
		protected static string lsRemoveButtonText = "Remove";
		[TargetedLocalizedSetting("databasesLabel", "Text")]
		protected static string lsDatabasesLabelText = "Databases of the selected server with backups in these directories:";
		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Add the directories containing your database backups.";
		[TargetedLocalizedSetting("Heading")]
		protected static string lsHeading = "Select your database backups";
		[TargetedLocalizedSetting("StepName")]
		protected static string lsStepName = "Select backup files";
		[LocalizedSetting]
		static string lsRestoreWizardTitle = "PrineRex - SQL restore";
		[LocalizedSetting]
		static string lsValidationMessageNoBackups = "No backups of the selected server were found in these directories.";
		[LocalizedSetting]
		static string lsBadDirectoryTitle = "Please select a valid directory";
		[LocalizedSetting]
		static string lsBadDirectoryMessage = "Directory does not exist";
		[LocalizedSetting]
		static string lsSelectBackupsDirectory = "Please select the path to your backup files.";

		private ServerSelectionContainer serverSelectionContainer;
		private Label directoriesLabel;
		private TextBox directoryAddTextBox;
		private CortexButton directoryAddAddButton;
		private CortexButton directoryAddBrowseButton;
		private CortexButton removeButton;
		private ListBox directoryListBox;
		private Label databasesLabel;
		private ListBox databasesListBox;

		public SQLStep5SelectPITBackupFiles(ServerSelectionContainer serverSelectionContainer)
		{
			this.serverSelectionContainer = serverSelectionContainer;
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(SQLStep5SelectPITBackupFiles));
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);
		}

		public override bool SkipOver
		{
			get { return serverSelectionContainer.SkipPITRecovery; }
			set { base.SkipOver = value; }
		}

		public override void WizardGotFocus(WizardAction action)
		{
			// The saved directories may have changed in step 3, so both lists are rebuilt.
			directoryListBox.Items.Clear();
			foreach (string directory in new ArrayList(serverSelectionContainer.SavedDirectories))
				directoryListBox.Items.Add(directory);
			PopulateDatabases();
			base.WizardGotFocus(action);
		}

		public override bool QueryMoveNext()
		{
			if (!serverSelectionContainer.IsBackupFileAvailableForServer())
			{
				ErrorPopup.Show(lsRestoreWizardTitle, lsValidationMessageNoBackups);
				return false;
			}
			return base.QueryMoveNext();
		}

		private void PopulateDatabases()
		{
			databasesListBox.BeginUpdate();
			databasesListBox.Items.Clear();
			databasesListBox.Items.AddRange(serverSelectionContainer.PointInTimeRestore.GetAvailableDatabaseNames(serverSelectionContainer.ServerToRestore));
			databasesListBox.EndUpdate();
		}

		private void AddDirectory(string directory)
		{
			if (!System.IO.Directory.Exists(directory))
			{
				MessageBox.Show(lsBadDirectoryMessage, lsBadDirectoryTitle, MessageBoxButtons.OK);
				return;
			}
			directoryListBox.Items.Add(directory);
			directoryAddTextBox.Text = string.Empty;
			serverSelectionContainer.AddDirectories(directory);
			PopulateDatabases();
		}

		private void InitializeComponent()
		{
			this.directoriesLabel = new Label();
			this.directoryAddTextBox = new TextBox();
			this.directoryAddAddButton = new CortexButton();
			this.directoryAddBrowseButton = new CortexButton();
			this.removeButton = new CortexButton();
			this.directoryListBox = new ListBox();
			this.databasesLabel = new Label();
			this.databasesListBox = new ListBox();
			this.SuspendLayout();
			this.directoriesLabel.AutoSize = true;
			this.directoriesLabel.Location = new System.Drawing.Point(30, 70);
			this.directoriesLabel.Name = "directoriesLabel";
			this.directoriesLabel.Text = lsDirectoriesLabelText;
			this.directoryAddTextBox.Location = new System.Drawing.Point(30, 85);
			this.directoryAddTextBox.Name = "directoryAddTextBox";
			this.directoryAddTextBox.Size = new System.Drawing.Size(345, 21);
			this.directoryAddBrowseButton.Location = new System.Drawing.Point(380, 83);
			this.directoryAddBrowseButton.Name = "directoryAddBrowseButton";
			this.directoryAddBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.directoryAddBrowseButton.Text = lsDirectoryAddBrowseButtonText;
			this.directoryAddBrowseButton.Click += new EventHandler(this.directoryAddBrowseButton_Click);
			this.directoryAddAddButton.Location = new System.Drawing.Point(460, 83);
			this.directoryAddAddButton.Name = "directoryAddAddButton";
			this.directoryAddAddButton.Size = new System.Drawing.Size(75, 23);
			this.directoryAddAddButton.Text = lsDirectoryAddAddButtonText;
			this.directoryAddAddButton.Click += new EventHandler(this.directoryAddAddButton_Click);
			this.directoryListBox.Location = new System.Drawing.Point(30, 111);
			this.directoryListBox.Name = "directoryListBox";
			this.directoryListBox.Size = new System.Drawing.Size(425, 82);
			this.removeButton.Location = new System.Drawing.Point(460, 110);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(75, 23);
			this.removeButton.Text = lsRemoveButtonText;
			this.removeButton.Click += new EventHandler(this.removeButton_Click);
			this.databasesLabel.AutoSize = true;
			this.databasesLabel.Location = new System.Drawing.Point(30, 220);
			this.databasesLabel.Name = "databasesLabel";
			this.databasesLabel.Text = lsDatabasesLabelText;
			this.databasesListBox.Location = new System.Drawing.Point(30, 235);
			this.databasesListBox.Name = "databasesListBox";
			this.databasesListBox.Size = new System.Drawing.Size(425, 121);
			this.Controls.AddRange(new Control[] { directoriesLabel, directoryAddTextBox, directoryAddBrowseButton, directoryAddAddButton, directoryListBox, removeButton, databasesLabel, databasesListBox });
			this.Description = lsDescription;
			this.Heading = lsHeading;
			this.Name = "SQLStep5SelectPITBackupFiles";
			this.Size = new System.Drawing.Size(560, 403);
			this.StepName = lsStepName;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void directoryAddAddButton_Click(object sender, EventArgs e)
		{
			AddDirectory(directoryAddTextBox.Text);
		}

		private void directoryAddBrowseButton_Click(object sender, EventArgs e)
		{
			FolderBrowser folderBrowser = new FolderBrowser(WelmeVio.IO.SpecialFolderType.MyComputer, lsSelectBackupsDirectory);
			folderBrowser.Show(this);
			if (folderBrowser.Path != string.Empty)
				AddDirectory(folderBrowser.Path);
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			if (directoryListBox.SelectedItem == null)
				return;
			serverSelectionContainer.RemoveDirectories(directoryListBox.SelectedItem.ToString());
			directoryListBox.Items.Remove(directoryListBox.SelectedItem);
			PopulateDatabases();
		}
	}
}
