using System;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using CopyAssist.CopyAssistProgress;
using Path = WelmeVio.Traverser.Path;

namespace CopyAssist.Controls
{
	/// <summary>
	/// The body of both CopyAssist windows: the folder to copy (put into the directory picker's
	/// selections; the picker's tree view needs its image list resources, which the tree does not
	/// hold), the folder to copy to, what to do with files already there, and Copy, which runs
	/// the copy with its progress screen.
	/// </summary>
	public class CopyAssistMainForm : UserControl
	{
		internal Button buttonCopy;
		internal Button buttonClose;
		private TextBox textSource;
		private Button buttonBrowseSource;
		private TextBox textDestination;
		private Button buttonBrowse;
		private RadioButton radioAddNew;
		private RadioButton radioUpdated;
		private RadioButton radioMirror;
		private CopyAssistMainFormController controller;

		public event EventHandler OnCloseButtonPressed;

		public CopyAssistMainForm()
		{
			Size = new System.Drawing.Size(784, 500);
			Label labelSource = new Label();
			Label labelDestination = new Label();
			textSource = new TextBox();
			buttonBrowseSource = new Button();
			textDestination = new TextBox();
			buttonBrowse = new Button();
			radioAddNew = new RadioButton();
			radioUpdated = new RadioButton();
			radioMirror = new RadioButton();
			buttonCopy = new Button();
			buttonClose = new Button();

			labelSource.Text = "Copy from:";
			labelSource.SetBounds(8, 371, 60, 20);
			labelSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			textSource.SetBounds(70, 368, 620, 20);
			textSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			buttonBrowseSource.Text = "Browse...";
			buttonBrowseSource.SetBounds(700, 366, 75, 23);
			buttonBrowseSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonBrowseSource.Click += delegate { Browse(textSource); };
			labelDestination.Text = "Copy to:";
			labelDestination.SetBounds(8, 399, 60, 20);
			labelDestination.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			textDestination.SetBounds(70, 396, 620, 20);
			textDestination.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			buttonBrowse.Text = "Browse...";
			buttonBrowse.SetBounds(700, 394, 75, 23);
			buttonBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonBrowse.Click += delegate { Browse(textDestination); };
			radioAddNew.Text = "Add new files only";
			radioAddNew.SetBounds(8, 426, 250, 20);
			radioUpdated.Text = "Add new files and copy updated files";
			radioUpdated.SetBounds(8, 448, 250, 20);
			radioMirror.Text = "Mirror (remove files the source no longer has)";
			radioMirror.SetBounds(8, 470, 300, 20);
			foreach (RadioButton radio in new RadioButton[] { radioAddNew, radioUpdated, radioMirror })
				radio.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonCopy.Text = "Copy";
			buttonCopy.SetBounds(620, 470, 75, 23);
			buttonCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCopy.Click += buttonCopy_Click;
			buttonClose.Text = "Close";
			buttonClose.SetBounds(700, 470, 75, 23);
			buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonClose.Click += delegate { if (OnCloseButtonPressed != null) OnCloseButtonPressed(this, EventArgs.Empty); };

			Controls.AddRange(new Control[] { labelSource, textSource, buttonBrowseSource, labelDestination, textDestination, buttonBrowse, radioAddNew, radioUpdated, radioMirror, buttonCopy, buttonClose });
		}

		public void Initialize(CopyAssistMainFormController controller)
		{
			this.controller = controller;
			if (controller.IsDriveSpecified)
				textSource.Text = controller.SourcePath.LogicalPath;
			radioAddNew.Checked = controller.OverwritingOptions == OverwritingOptions.AddNewFilesOnly;
			radioUpdated.Checked = controller.OverwritingOptions == OverwritingOptions.AddNewCopyUpdatedFilesOnly;
			radioMirror.Checked = controller.OverwritingOptions == OverwritingOptions.Mirror;
		}

		private void Browse(TextBox folder)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.SelectedPath = folder.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					folder.Text = dialog.SelectedPath;
			}
		}

		private void buttonCopy_Click(object sender, EventArgs e)
		{
			if (textSource.Text.Trim().Length == 0 || textDestination.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Choose the folder to copy and the folder to copy to.", controller.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The folder typed is the one copied: a folder of an earlier copy is no longer selected.
			FileSelections selections = controller.DirectoryPickerController.Selections.FileSelections;
			selections.ClearSelections();
			selections.AddSelection(new FileSelection(new PathInfo(textSource.Text.Trim()), true, true));

			controller.DestinationPath = Path.FromString(textDestination.Text.Trim());
			controller.OverwritingOptions = radioMirror.Checked ? OverwritingOptions.Mirror
				: radioUpdated.Checked ? OverwritingOptions.AddNewCopyUpdatedFilesOnly : OverwritingOptions.AddNewFilesOnly;

			CopyAssistProgressFormController progressController = new CopyAssistProgressFormController();
			controller.SetupProgressController(progressController);

			CopyAssistProgress.CopyAssistProgress progress = progressController.Progress;
			progress.Text = controller.ProductName;
			Thread copy = new Thread(delegate ()
			{
				progressController.DoActivities();
				progress.Completed(progressController.Activities, progressController.ReplicatorLog);
			});
			copy.IsBackground = true;
			progress.Shown += delegate { copy.Start(); };
			progress.ShowDialog(this);
		}
	}
}
