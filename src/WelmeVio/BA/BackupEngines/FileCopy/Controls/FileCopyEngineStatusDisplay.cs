using System;
using System.Windows.Forms;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupEngines.FileCopy.Controls
{
	/// <summary>
	/// The file copy engine's status in the activity monitor: the drive and step it works on, the
	/// time it has run, the file it copies now, the files and bytes copied and not copied, and its
	/// cancel button (column 2 of the last row).
	/// </summary>
	public class FileCopyEngineStatusDisplay : UserControl, IActivityDetail, IUseBAProxy
	{
		[TargetedLocalizedSetting("currentDriveLabel", "Text")]
		private static string lsCurrentDriveLabelText = "Drive:";

		[TargetedLocalizedSetting("currentStatusLabel", "Text")]
		private static string lsCurrentStatusLabelText = "Status:";

		[TargetedLocalizedSetting("timeElapsedLabel", "Text")]
		private static string lsTimeElapsedLabelText = "Time elapsed:";

		[TargetedLocalizedSetting("currentFileLabel", "Text")]
		private static string lsCurrentFileLabelText = "Copying:";

		[TargetedLocalizedSetting("filesCopiedLabel", "Text")]
		private static string lsFilesCopiedLabelText = "Files copied:";

		[TargetedLocalizedSetting("filesNotCopiedLabel", "Text")]
		private static string lsFilesNotCopiedLabelText = "Files not copied:";

		[TargetedLocalizedSetting("bytesCopiedLabel", "Text")]
		private static string lsBytesCopiedLabelText = "Size copied:";

		[TargetedLocalizedSetting("bytesNotCopiedLabel", "Text")]
		private static string lsBytesNotCopiedLabelText = "Size not copied:";

		[TargetedLocalizedSetting("cancelButton", "Text")]
		private static string lsCancelButtonText = "Cancel";

		private TableLayoutPanel tableLayoutPanel;
		private Label currentDriveBox;
		private Label currentStatusBox;
		private Label timeElapsedBox;
		private Label currentFileBox;
		private Label filesCopiedBox;
		private Label filesNotCopiedBox;
		private Label bytesCopiedBox;
		private Label bytesNotCopiedBox;
		private Button cancelButton;

		private FileCopyEngineStatus _status;

		static FileCopyEngineStatusDisplay()
		{
			LocalizedSettings.Load(typeof(FileCopyEngineStatusDisplay));
		}

		public FileCopyEngineStatusDisplay()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(FileCopyEngineStatusDisplay));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.cancelButton = new Button();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			this.tableLayoutPanel.ColumnCount = 3;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.tableLayoutPanel.RowCount = 10;
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.currentDriveBox = AddRow(this.tableLayoutPanel, 0, "currentDriveLabel", lsCurrentDriveLabelText, "currentDriveBox");
			this.currentStatusBox = AddRow(this.tableLayoutPanel, 1, "currentStatusLabel", lsCurrentStatusLabelText, "currentStatusBox");
			this.timeElapsedBox = AddRow(this.tableLayoutPanel, 2, "timeElapsedLabel", lsTimeElapsedLabelText, "timeElapsedBox");
			this.currentFileBox = AddRow(this.tableLayoutPanel, 3, "currentFileLabel", lsCurrentFileLabelText, "currentFileBox");
			this.currentFileBox.AutoSize = false;
			this.currentFileBox.Dock = DockStyle.Fill;
			this.currentFileBox.AutoEllipsis = true;
			this.tableLayoutPanel.SetColumnSpan(this.currentFileBox, 2);
			this.filesCopiedBox = AddRow(this.tableLayoutPanel, 4, "filesCopiedLabel", lsFilesCopiedLabelText, "filesCopiedBox");
			this.filesNotCopiedBox = AddRow(this.tableLayoutPanel, 5, "filesNotCopiedLabel", lsFilesNotCopiedLabelText, "filesNotCopiedBox");
			this.bytesCopiedBox = AddRow(this.tableLayoutPanel, 6, "bytesCopiedLabel", lsBytesCopiedLabelText, "bytesCopiedBox");
			this.bytesNotCopiedBox = AddRow(this.tableLayoutPanel, 7, "bytesNotCopiedLabel", lsBytesNotCopiedLabelText, "bytesNotCopiedBox");
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.tableLayoutPanel.Controls.Add(this.cancelButton, 2, 9);
			this.cancelButton.AutoSize = true;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = lsCancelButtonText;
			this.cancelButton.Enabled = false;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "FileCopyEngineStatusDisplay";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Adds a row of a caption label and the label that shows its figure, and returns the
		/// latter (the rsync and zip displays add theirs the same way).
		/// </summary>
		internal static Label AddRow(TableLayoutPanel tableLayoutPanel, int row, string labelName, string labelText, string boxName)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Name = labelName;
			label.Text = labelText;
			Label box = new Label();
			box.AutoSize = true;
			box.Name = boxName;
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			tableLayoutPanel.Controls.Add(label, 0, row);
			tableLayoutPanel.Controls.Add(box, 1, row);
			return box;
		}

		#region IActivityDetail Members

		public object ActivityDetail
		{
			set
			{
				// Any other type or null leaves the figures shown as they were.
				_status = value as FileCopyEngineStatus;
				if (_status != null)
				{
					UpdateStatus();
				}
			}
		}

		#endregion

		private void UpdateStatus()
		{
			currentDriveBox.Text = _status.CurrentDrive;
			currentStatusBox.Text = _status.CurrentStatus;
			timeElapsedBox.Text = TimeSpanFormatter.FormatTimeSpan(_status.TimeElapsed);
			currentFileBox.Text = _status.CurrentFile;
			filesCopiedBox.Text = _status.FilesCopied.ToString();
			filesNotCopiedBox.Text = _status.FilesNotCopied.ToString();
			bytesCopiedBox.Text = SimpleByteSizeFormatter.FormatSize(_status.BytesCopied);
			bytesNotCopiedBox.Text = SimpleByteSizeFormatter.FormatSize(_status.BytesNotCopied);
			cancelButton.Enabled = _status.CancelButtonEnabled;
		}

		#region IUseBAProxy Members

		public FlexibleBADaemonProxy BAProxy
		{
			get { return baProxy ?? FlexibleBADaemonProxy.Instance; }
			set { baProxy = value; }
		}
		private FlexibleBADaemonProxy baProxy;

		#endregion

		private void cancelButton_Click(object sender, EventArgs e)
		{
			BAProxy.Jobs.CancelJobExecution(_status.ExecutionKey);
			// The next status update sets it again from CancelButtonEnabled.
			cancelButton.Enabled = false;
		}
	}
}
