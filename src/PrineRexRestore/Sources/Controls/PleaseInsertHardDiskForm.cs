using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using PrineRexRestore.Controls.BackupSelection;

namespace PrineRexRestore.Sources.Controls
{
	/// <summary>
	/// Dialog shown when the backup on a removable hard disk can't be found: attach the disk (or
	/// give the folder holding the backup) and Retry, Skip that backup or Abort the restore.
	/// </summary>
	public class PleaseInsertHardDiskForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm, ISourceRetrieverForm
	{
		[TargetedLocalizedSetting("Title")]
		private static string lsTitle = "Looking for backup...";
		[TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";
		[TargetedLocalizedSetting("Description")]
		private static string lsDescription = "Please attach the hard disk holding the backup, or give the folder it is in";
		[TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "&Retry";
		[TargetedLocalizedSetting("CancelButtonText")]
		private static string lsCancelButtonText = "&Skip";
		[TargetedLocalizedSetting("CustomButtonText")]
		private static string lsCustomButtonText = "&Abort restore";
		[LocalizedSetting]
		private static string lsBrowse = "Browse...";

		private readonly BackupDetailsControl backupDetailsControl = new BackupDetailsControl();
		private readonly TextBox folderTextBox = new TextBox();
		private readonly Button browseButton = new Button();
		private SourceInfo info;
		private ResponseType resultResponse;

		public PleaseInsertHardDiskForm()
		{
			var panel = new Panel { Dock = DockStyle.Fill };
			backupDetailsControl.Location = new Point(10, 10);
			backupDetailsControl.Size = new Size(440, 70);
			folderTextBox.Location = new Point(10, 90);
			folderTextBox.Width = 340;
			browseButton.Location = new Point(360, 88);
			browseButton.Text = lsBrowse;
			browseButton.Click += browseButton_Click;
			panel.Controls.Add(backupDetailsControl);
			panel.Controls.Add(folderTextBox);
			panel.Controls.Add(browseButton);
			Controls.Add(panel);
			Controls.SetChildIndex(panel, 0);
			ButtonSelection = BannerFormType.BtnOkCancelCustom;
			ClientSize = new Size(477, 260);
			Title = lsTitle;
			Text = lsText;
			Description = lsDescription;
			OKButtonText = lsOKButtonText;
			CancelButtonText = lsCancelButtonText;
			CustomButtonText = lsCustomButtonText;
			OnButtonClicked += PleaseInsertHardDiskForm_OnButtonClicked;
		}

		public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
		{
			if (folderTextBox.Text.Length > 0)
			{
				info.Location = SourceHelper.GetDestinationFromPath(folderTextBox.Text, info.Medium, originalDestination);
			}
			return info;
		}

		public void SetSourceInfo(SourceInfo info)
		{
			this.info = info;
			backupDetailsControl.Catalogue = info.Catalogue;
			var destination = info.Location as IBackupDestinationWithDestinationPath;
			folderTextBox.Text = destination == null ? string.Empty : destination.DestinationPath;
		}

		public ResponseType ResultResponse { get { return resultResponse; } }

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			using (var dialog = new FolderBrowserDialog { SelectedPath = folderTextBox.Text })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					folderTextBox.Text = dialog.SelectedPath;
				}
			}
		}

		private void PleaseInsertHardDiskForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if (e.buttonClicked == BannerFormType.BtnOk)
				resultResponse = ResponseType.Retry;
			if (e.buttonClicked == BannerFormType.BtnCustom)
				resultResponse = ResponseType.Abort;
			if (e.buttonClicked == BannerFormType.BtnCancel)
				resultResponse = ResponseType.Skip;
		}
	}
}
