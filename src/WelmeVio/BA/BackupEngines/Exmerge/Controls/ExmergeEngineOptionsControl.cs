using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
	/// <summary>
	/// The mailbox engine's options: folders left out, folders always backed up in full,
	/// mailbox rights set before the export, deletion from the server after it, and one log line
	/// per item. Folder lists are edited as text, separated by ';'.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class ExmergeEngineOptionsControl : ExpandableSettingControl
	{
		[LocalizedSetting]
		private static string lsTitle = "Mailbox options";
		[LocalizedSetting]
		private static string lsExcludeFolders = "Do not back up these folders:";
		[LocalizedSetting]
		private static string lsAlwaysBackupFolders = "Always back up these folders in full:";
		[LocalizedSetting]
		private static string lsSetMailboxRights = "Give the backup user access to the mailboxes";
		[LocalizedSetting]
		private static string lsDeleteOriginal = "Delete the exported items from the server";
		[LocalizedSetting]
		private static string lsLogEachItem = "Log each exported item";

		private readonly ExmergeEngine engine;
		private readonly CheckBox excludeFoldersCheckBox = new CheckBox();
		private readonly TextBox excludeFoldersTextBox = new TextBox();
		private readonly CheckBox alwaysBackupFoldersCheckBox = new CheckBox();
		private readonly TextBox alwaysBackupFoldersTextBox = new TextBox();
		private readonly CheckBox setMailboxRightsCheckBox = new CheckBox();
		private readonly CheckBox deleteOriginalCheckBox = new CheckBox();
		private readonly CheckBox logEachItemCheckBox = new CheckBox();

		static ExmergeEngineOptionsControl()
		{
			LocalizedSettings.Load(typeof(ExmergeEngineOptionsControl));
		}

		public ExmergeEngineOptionsControl(ExmergeEngine engine)
		{
			this.engine = engine;
			TitleText = lsTitle;

			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.TopDown;
			panel.AutoSize = true;
			panel.Dock = DockStyle.Fill;
			AddOption(panel, this.excludeFoldersCheckBox, lsExcludeFolders);
			panel.Controls.Add(this.excludeFoldersTextBox);
			AddOption(panel, this.alwaysBackupFoldersCheckBox, lsAlwaysBackupFolders);
			panel.Controls.Add(this.alwaysBackupFoldersTextBox);
			AddOption(panel, this.setMailboxRightsCheckBox, lsSetMailboxRights);
			AddOption(panel, this.deleteOriginalCheckBox, lsDeleteOriginal);
			AddOption(panel, this.logEachItemCheckBox, lsLogEachItem);
			this.excludeFoldersTextBox.Width = this.alwaysBackupFoldersTextBox.Width = 400;
			Controls.Add(panel);
		}

		private static void AddOption(FlowLayoutPanel panel, CheckBox checkBox, string text)
		{
			checkBox.Text = text;
			checkBox.AutoSize = true;
			panel.Controls.Add(checkBox);
		}

		public override void LoadMe()
		{
			this.excludeFoldersCheckBox.Checked = this.engine.DoExcludeFolders;
			this.excludeFoldersTextBox.Text = string.Join(";", this.engine.FoldersToExclude ?? new string[0]);
			this.alwaysBackupFoldersCheckBox.Checked = this.engine.DoAlwaysBackupFolders;
			this.alwaysBackupFoldersTextBox.Text = string.Join(";", this.engine.FoldersToAlwaysBackup ?? new string[0]);
			this.setMailboxRightsCheckBox.Checked = this.engine.DoSetMailboxRights;
			this.deleteOriginalCheckBox.Checked = this.engine.DeleteOriginalFromServer;
			this.logEachItemCheckBox.Checked = this.engine.LogEachItem;
			base.LoadMe();
		}

		public override void SaveMe()
		{
			this.engine.DoExcludeFolders = this.excludeFoldersCheckBox.Checked;
			this.engine.FoldersToExclude = SplitFolders(this.excludeFoldersTextBox.Text);
			this.engine.DoAlwaysBackupFolders = this.alwaysBackupFoldersCheckBox.Checked;
			this.engine.FoldersToAlwaysBackup = SplitFolders(this.alwaysBackupFoldersTextBox.Text);
			this.engine.DoSetMailboxRights = this.setMailboxRightsCheckBox.Checked;
			this.engine.DeleteOriginalFromServer = this.deleteOriginalCheckBox.Checked;
			this.engine.LogEachItem = this.logEachItemCheckBox.Checked;
			base.SaveMe();
		}

		private static string[] SplitFolders(string text)
		{
			return Array.ConvertAll(text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), s => s.Trim());
		}
	}
}
