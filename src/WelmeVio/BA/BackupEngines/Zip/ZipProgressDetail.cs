using System;
using System.Windows.Forms;
using WelmeVio.BA.Activities;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Zip;

namespace WelmeVio.BA.BackupEngines.Zip
{
	/// <summary>
	/// The zip engine's progress in the activity monitor: the drive it zips, its status, the time
	/// it has run, the file it zips now, and the files, bytes and compressed bytes so far.
	/// </summary>
	public class ZipProgressDetail : UserControl, IActivityDetail
	{
		[TargetedLocalizedSetting("driveLabel", "Text")]
		private static string lsDriveLabelText = "Drive:";

		[TargetedLocalizedSetting("statusLabel", "Text")]
		private static string lsStatusLabelText = "Status:";

		[TargetedLocalizedSetting("runningTimeLabel", "Text")]
		private static string lsRunningTimeLabelText = "Time elapsed:";

		[TargetedLocalizedSetting("fileBeingProcessedLabel", "Text")]
		private static string lsFileBeingProcessedLabelText = "Zipping:";

		[TargetedLocalizedSetting("filesLabel", "Text")]
		private static string lsFilesLabelText = "Files:";

		[TargetedLocalizedSetting("bytesLabel", "Text")]
		private static string lsBytesLabelText = "Size:";

		[TargetedLocalizedSetting("compressedBytesLabel", "Text")]
		private static string lsCompressedBytesLabelText = "Compressed size:";

		private TableLayoutPanel tableLayoutPanel;
		private Label driveBox;
		private Label statusBox;
		private Label runningTimeBox;
		private Label fileBeingProcessedBox;
		private Label filesBox;
		private Label bytesBox;
		private Label compressedBytesBox;

		static ZipProgressDetail()
		{
			LocalizedSettings.Load(typeof(ZipProgressDetail));
		}

		public ZipProgressDetail()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ZipProgressDetail));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.RowCount = 8;
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.driveBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 0, "driveLabel", lsDriveLabelText, "driveBox");
			this.statusBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 1, "statusLabel", lsStatusLabelText, "statusBox");
			this.runningTimeBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 2, "runningTimeLabel", lsRunningTimeLabelText, "runningTimeBox");
			this.fileBeingProcessedBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 3, "fileBeingProcessedLabel", lsFileBeingProcessedLabelText, "fileBeingProcessedBox");
			this.fileBeingProcessedBox.AutoSize = false;
			this.fileBeingProcessedBox.Dock = DockStyle.Fill;
			this.fileBeingProcessedBox.AutoEllipsis = true;
			this.filesBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 4, "filesLabel", lsFilesLabelText, "filesBox");
			this.bytesBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 5, "bytesLabel", lsBytesLabelText, "bytesBox");
			this.compressedBytesBox = FileCopy.Controls.FileCopyEngineStatusDisplay.AddRow(this.tableLayoutPanel, 6, "compressedBytesLabel", lsCompressedBytesLabelText, "compressedBytesBox");
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "ZipProgressDetail";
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
				ZipProgress progress = value as ZipProgress;
				if (progress != null)
				{
					driveBox.Text = progress.Drive;
					statusBox.Text = progress.StatusString;
					// Before Start the running time counts from DateTime.MinValue: none is shown then.
					runningTimeBox.Text = progress.Status == ZipProgressStatus.notStarted ? "" : TimeSpanFormatter.FormatTimeSpan(progress.RunningTime);
					fileBeingProcessedBox.Text = progress.FileBeingProcessed;
					filesBox.Text = progress.Files.ToString();
					bytesBox.Text = SimpleByteSizeFormatter.FormatSize(progress.Bytes);
					compressedBytesBox.Text = SimpleByteSizeFormatter.FormatSize(progress.CompressedBytes);
				}
			}
		}

		#endregion
	}
}
