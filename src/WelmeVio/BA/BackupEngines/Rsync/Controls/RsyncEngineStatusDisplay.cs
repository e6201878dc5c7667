using System;
using System.Windows.Forms;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupEngines.Rsync.Controls
{
	/// <summary>
	/// The rsync engine's status in the activity monitor: the drive and step it works on, the time
	/// it has run, the file it sends now and rsync's progress line for it, the files and bytes
	/// processed and the bytes sent, rsync's last output lines, and the cancel button (column 2 of
	/// the last row).
	/// </summary>
	public class RsyncEngineStatusDisplay : UserControl, IActivityDetail, IUseBAProxy
	{
		[TargetedLocalizedSetting("currentDriveLabel", "Text")]
		private static string lsCurrentDriveLabelText = "Drive:";

		[TargetedLocalizedSetting("currentStatusLabel", "Text")]
		private static string lsCurrentStatusLabelText = "Status:";

		[TargetedLocalizedSetting("timeElapsedLabel", "Text")]
		private static string lsTimeElapsedLabelText = "Time elapsed:";

		[TargetedLocalizedSetting("currentFileLabel", "Text")]
		private static string lsCurrentFileLabelText = "Copying:";

		[TargetedLocalizedSetting("progressLabel", "Text")]
		private static string lsProgressLabelText = "Progress:";

		[TargetedLocalizedSetting("filesProcessedLabel", "Text")]
		private static string lsFilesProcessedLabelText = "Files processed:";

		[TargetedLocalizedSetting("bytesProcessedLabel", "Text")]
		private static string lsBytesProcessedLabelText = "Size processed:";

		[TargetedLocalizedSetting("bytesTransferredLabel", "Text")]
		private static string lsBytesTransferredLabelText = "Size transferred:";

		[TargetedLocalizedSetting("cancelButton", "Text")]
		private static string lsCancelButtonText = "Cancel";

		private TableLayoutPanel tableLayoutPanel;
		private Label currentDriveBox;
		private Label currentStatusBox;
		private Label timeElapsedBox;
		private Label currentFileBox;
		private Label progressBox;
		private ProgressBar progressBar;
		private Label filesProcessedBox;
		private Label bytesProcessedBox;
		private Label bytesTransferredBox;
		private TextBox outputTextBox;
		private Button cancelButton;

		private RsyncEngineStatus _status;

		static RsyncEngineStatusDisplay()
		{
			LocalizedSettings.Load(typeof(RsyncEngineStatusDisplay));
		}

		public RsyncEngineStatusDisplay()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(RsyncEngineStatusDisplay));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.progressBar = new ProgressBar();
			this.outputTextBox = new TextBox();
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
			this.currentDriveBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 0, "currentDriveLabel", lsCurrentDriveLabelText, "currentDriveBox");
			this.currentStatusBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 1, "currentStatusLabel", lsCurrentStatusLabelText, "currentStatusBox");
			this.timeElapsedBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 2, "timeElapsedLabel", lsTimeElapsedLabelText, "timeElapsedBox");
			this.currentFileBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 3, "currentFileLabel", lsCurrentFileLabelText, "currentFileBox");
			this.currentFileBox.AutoSize = false;
			this.currentFileBox.Dock = DockStyle.Fill;
			this.currentFileBox.AutoEllipsis = true;
			this.tableLayoutPanel.SetColumnSpan(this.currentFileBox, 2);
			this.progressBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 4, "progressLabel", lsProgressLabelText, "progressBox");
			this.progressBar.Name = "progressBar";
			this.tableLayoutPanel.Controls.Add(this.progressBar, 2, 4);
			this.filesProcessedBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 5, "filesProcessedLabel", lsFilesProcessedLabelText, "filesProcessedBox");
			this.bytesProcessedBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 6, "bytesProcessedLabel", lsBytesProcessedLabelText, "bytesProcessedBox");
			this.bytesTransferredBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 7, "bytesTransferredLabel", lsBytesTransferredLabelText, "bytesTransferredBox");
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.tableLayoutPanel.Controls.Add(this.outputTextBox, 0, 8);
			this.tableLayoutPanel.SetColumnSpan(this.outputTextBox, 3);
			this.outputTextBox.Dock = DockStyle.Fill;
			this.outputTextBox.Multiline = true;
			this.outputTextBox.ReadOnly = true;
			this.outputTextBox.ScrollBars = ScrollBars.Vertical;
			this.outputTextBox.Name = "outputTextBox";
			this.tableLayoutPanel.Controls.Add(this.cancelButton, 2, 9);
			this.cancelButton.AutoSize = true;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = lsCancelButtonText;
			this.cancelButton.Enabled = false;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "RsyncEngineStatusDisplay";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#region IActivityDetail Members

		public object ActivityDetail
		{
			set
			{
				// Any other type or null leaves the figures shown as they were.
				_status = value as RsyncEngineStatus;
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
			progressBox.Text = _status.ProgressMessage;
			progressBar.Value = _status.ProgressPercent;
			filesProcessedBox.Text = _status.FilesProcessed.ToString();
			bytesProcessedBox.Text = SimpleByteSizeFormatter.FormatSize(_status.BytesProcessed);
			bytesTransferredBox.Text = SimpleByteSizeFormatter.FormatSize(_status.BytesTransferred);
			outputTextBox.Text = _status.OutputText;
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
