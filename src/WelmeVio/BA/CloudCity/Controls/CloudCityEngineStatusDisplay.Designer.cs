using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace WelmeVio.BA.CloudCity.Controls
{
	public sealed class CloudCityEngineStatusDisplay : UserControl, IActivityDetail, IActivityAwareDetail, IUseBAProxy
	{
		[TargetedLocalizedSetting("processedLabel", "Text")]
		private static string lsProcessedLabelText = "Processed";

		[TargetedLocalizedSetting("estimatedRemainingLabel", "Text")]
		private static string lsEstimatedRemainingLabelText = "Uploaded";

		[TargetedLocalizedSetting("filesLabel", "Text")]
		private static string lsFilesLabelText = "Files:";

		[TargetedLocalizedSetting("bytesLabel", "Text")]
		private static string lsBytesLabelText = "Size:";

		[TargetedLocalizedSetting("currentFileLabel", "Text")]
		private static string lsCurrentFileLabelText = "Processing:";

		[IgnoreTargetedLocalizedSetting("timeLabel", "Text")]
		private static string lsTimeLabelText = "...";

		[IgnoreTargetedLocalizedSetting("cancelButton", "Text")]
		private static string lsCancelButtonIgnoredText = "...";

		[TargetedLocalizedSetting("currentLabel", "Text")]
		private static string lsCurrentLabelText = "Current";

		[TargetedLocalizedSetting("maximumLabel", "Text")]
		private static string lsMaximumLabelText = "Maximum";

		[TargetedLocalizedSetting("averageLabel", "Text")]
		private static string lsAverageLabelText = "Average";

		[TargetedLocalizedSetting("jobLimitLabel", "Text")]
		private static string lsJobLimitLabelText = "Job limit";

		[TargetedLocalizedSetting("readRateLabel", "Text")]
		private static string lsReadRateLabelText = "Read rate:";

		[TargetedLocalizedSetting("writeRateLabel", "Text")]
		private static string lsWriteRateLabelText = "Write rate:";

		[TargetedLocalizedSetting("rateInfoLabel", "Text")]
		private static string lsRateInfoLabelText = "Rates are in the number of requests per second";

		[LocalizedSetting]
		private static string lsCancelButtonText = "&Cancel backup";

		private IContainer components;

		private CloudCityEngineStatus status;

		private WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy baProxy;

		private bool cancelRequested;

		private readonly WelmeVio.BA.Activities.Controls.RunningTimeTracker runningTimeTracker;

		private Label processedLabel;

		private Label estimatedRemainingLabel;

		private Label filesCompletedBox;

		private Label filesLabel;

		private TextBox currentFileBox;

		private Label bytesCopiedBox;

		private Label bytesCompletedBox;

		private Label bytesLabel;

		private Label filesCopiedBox;

		private Label timeLabel;

		private Label timeElapsedBox;

		private Label currentFileLabel;

		private TableLayoutPanel tableLayoutPanel1;

		private WelmeVio.Windows.Forms.Components.CortexButton cancelButton;

		private Label currentLabel;

		private Label maximumLabel;

		private Label averageLabel;

		private Label jobLimitLabel;

		private Label readRateLabel;

		private Label writeRateLabel;

		private Label rateInfoLabel;

		private Label readCurrentBox;

		private Label readMaximumBox;

		private Label readAverageBox;

		private Label readJobLimitBox;

		private Label writeCurrentBox;

		private Label writeMaximumBox;

		private Label writeAverageBox;

		private Label writeJobLimitBox;

		public object ActivityDetail
		{
			set
			{
				status = (value as CloudCityEngineStatus);
				if (status != null)
				{
					Update(status);
				}
			}
		}

		public WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy BAProxy
		{
			get
			{
				if (baProxy == null)
				{
					return WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance;
				}
				return baProxy;
			}
			set
			{
				baProxy = value;
			}
		}

		public CloudCityEngineStatusDisplay()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(CloudCityEngineStatusDisplay));
			runningTimeTracker = new WelmeVio.BA.Activities.Controls.RunningTimeTracker(delegate (System.TimeSpan ts)
			{
				timeElapsedBox.Text = WelmeVio.Text.TimeSpanFormatter.FormatTimeSpan(ts);
			}, (Action)null);
		}

		public void BindActivity(WelmeVio.Activities.Activity activity, bool isRoot)
		{
			timeLabel.Text = WelmeVio.BA.Activities.Controls.RunningTimeTracker.GetLabelText(isRoot);
			runningTimeTracker.BindToActivity(activity);
		}

		public void OnActivityStatusChanged(WelmeVio.Activities.Activity activity)
		{
			runningTimeTracker.NotifyActivityStatusChanged(activity);
		}

		private void Update(CloudCityEngineStatus status)
		{
			runningTimeTracker.RecordExecutorRunningTime(status.TimeElapsed);
			currentFileBox.Text = System.Linq.Enumerable.Aggregate(status.CurrentFilePaths, new System.Text.StringBuilder(), (System.Text.StringBuilder sb, string s) => sb.AppendLine(s)).ToString();
			filesCompletedBox.Text = status.TransferStats.TotalFiles.ToString();
			filesCopiedBox.Text = status.TransferStats.TransferredFiles.ToString();
			bytesCompletedBox.Text = WelmeVio.Text.SimpleByteSizeFormatter.FormatSize(status.TransferStats.TotalSize);
			bytesCopiedBox.Text = WelmeVio.Text.SimpleByteSizeFormatter.FormatSize(status.TransferStats.TransferredSize);
			if (status.RequestsStats != null)
			{
				readCurrentBox.Text = status.RequestsStats.BeforeGet.ToString();
				readMaximumBox.Text = status.RequestsStats.BeforeGetMax2.ToString();
				readAverageBox.Text = status.RequestsStats.TotalGetAvg.ToString();
				readJobLimitBox.Text = status.RequestsStats.MaxGetPerSec.ToString();
				writeCurrentBox.Text = status.RequestsStats.BeforePut.ToString();
				writeMaximumBox.Text = status.RequestsStats.BeforePutMax2.ToString();
				writeAverageBox.Text = status.RequestsStats.TotalPutAvg.ToString();
				writeJobLimitBox.Text = status.RequestsStats.MaxPutPerSec.ToString();
			}
			string cancelButtonText = (!status.IsSkipStepMode) ? lsCancelButtonText : status.SkipStepModeText;
			if (string.IsNullOrEmpty(cancelButtonText))
			{
				cancelButtonText = lsCancelButtonText;
			}
			if (cancelButton.Text != cancelButtonText)
			{
				cancelButton.Text = cancelButtonText;
			}
			if (!cancelRequested)
			{
				cancelButton.Enabled = status.CancelButtonEnabled;
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			if (status.IsSkipStepMode)
			{
				BAProxy.Jobs.SkipJobExecutionStep(status.ExecutionKey, status.SkipStepName);
			}
			else
			{
				BAProxy.Jobs.CancelJobExecution(status.ExecutionKey);
				cancelRequested = true;
			}
			cancelButton.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				runningTimeTracker?.Dispose();
				components?.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.processedLabel = new System.Windows.Forms.Label();
			this.estimatedRemainingLabel = new System.Windows.Forms.Label();
			this.filesCompletedBox = new System.Windows.Forms.Label();
			this.filesLabel = new System.Windows.Forms.Label();
			this.bytesCopiedBox = new System.Windows.Forms.Label();
			this.bytesCompletedBox = new System.Windows.Forms.Label();
			this.bytesLabel = new System.Windows.Forms.Label();
			this.filesCopiedBox = new System.Windows.Forms.Label();
			this.timeLabel = new System.Windows.Forms.Label();
			this.timeElapsedBox = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.currentFileLabel = new System.Windows.Forms.Label();
			this.currentFileBox = new System.Windows.Forms.TextBox();
			this.currentLabel = new System.Windows.Forms.Label();
			this.maximumLabel = new System.Windows.Forms.Label();
			this.averageLabel = new System.Windows.Forms.Label();
			this.jobLimitLabel = new System.Windows.Forms.Label();
			this.readRateLabel = new System.Windows.Forms.Label();
			this.readCurrentBox = new System.Windows.Forms.Label();
			this.readMaximumBox = new System.Windows.Forms.Label();
			this.readAverageBox = new System.Windows.Forms.Label();
			this.readJobLimitBox = new System.Windows.Forms.Label();
			this.writeRateLabel = new System.Windows.Forms.Label();
			this.writeCurrentBox = new System.Windows.Forms.Label();
			this.writeMaximumBox = new System.Windows.Forms.Label();
			this.writeAverageBox = new System.Windows.Forms.Label();
			this.writeJobLimitBox = new System.Windows.Forms.Label();
			this.cancelButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.rateInfoLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			base.SuspendLayout();
			this.processedLabel.AutoSize = true;
			this.processedLabel.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.processedLabel, 2);
			this.processedLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.processedLabel.Location = new System.Drawing.Point(151, 380);
			this.processedLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.processedLabel.Name = "processedLabel";
			this.processedLabel.Size = new System.Drawing.Size(288, 36);
			this.processedLabel.TabIndex = 4;
			this.processedLabel.Text = "Processed";
			this.processedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.estimatedRemainingLabel.AutoSize = true;
			this.estimatedRemainingLabel.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.estimatedRemainingLabel, 2);
			this.estimatedRemainingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.estimatedRemainingLabel.Location = new System.Drawing.Point(451, 380);
			this.estimatedRemainingLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.estimatedRemainingLabel.Name = "estimatedRemainingLabel";
			this.estimatedRemainingLabel.Size = new System.Drawing.Size(288, 36);
			this.estimatedRemainingLabel.TabIndex = 5;
			this.estimatedRemainingLabel.Text = "Uploaded";
			this.estimatedRemainingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.filesCompletedBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.filesCompletedBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.filesCompletedBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tableLayoutPanel1.SetColumnSpan(this.filesCompletedBox, 2);
			this.filesCompletedBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.filesCompletedBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.filesCompletedBox.Location = new System.Drawing.Point(151, 416);
			this.filesCompletedBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.filesCompletedBox.Name = "filesCompletedBox";
			this.filesCompletedBox.Size = new System.Drawing.Size(288, 40);
			this.filesCompletedBox.TabIndex = 7;
			this.filesCompletedBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.filesLabel.AutoSize = true;
			this.filesLabel.BackColor = System.Drawing.SystemColors.Control;
			this.filesLabel.Location = new System.Drawing.Point(6, 422);
			this.filesLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.filesLabel.Name = "filesLabel";
			this.filesLabel.Size = new System.Drawing.Size(64, 26);
			this.filesLabel.TabIndex = 6;
			this.filesLabel.Text = "Files:";
			this.filesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bytesCopiedBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.bytesCopiedBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tableLayoutPanel1.SetColumnSpan(this.bytesCopiedBox, 2);
			this.bytesCopiedBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bytesCopiedBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bytesCopiedBox.Location = new System.Drawing.Point(451, 456);
			this.bytesCopiedBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.bytesCopiedBox.Name = "bytesCopiedBox";
			this.bytesCopiedBox.Size = new System.Drawing.Size(288, 40);
			this.bytesCopiedBox.TabIndex = 11;
			this.bytesCopiedBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bytesCompletedBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.bytesCompletedBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.bytesCompletedBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tableLayoutPanel1.SetColumnSpan(this.bytesCompletedBox, 2);
			this.bytesCompletedBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bytesCompletedBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bytesCompletedBox.Location = new System.Drawing.Point(151, 456);
			this.bytesCompletedBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.bytesCompletedBox.Name = "bytesCompletedBox";
			this.bytesCompletedBox.Size = new System.Drawing.Size(288, 40);
			this.bytesCompletedBox.TabIndex = 10;
			this.bytesCompletedBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bytesLabel.AutoSize = true;
			this.bytesLabel.BackColor = System.Drawing.SystemColors.Control;
			this.bytesLabel.Location = new System.Drawing.Point(6, 462);
			this.bytesLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.bytesLabel.Name = "bytesLabel";
			this.bytesLabel.Size = new System.Drawing.Size(61, 26);
			this.bytesLabel.TabIndex = 9;
			this.bytesLabel.Text = "Size:";
			this.bytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.filesCopiedBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.filesCopiedBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tableLayoutPanel1.SetColumnSpan(this.filesCopiedBox, 2);
			this.filesCopiedBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.filesCopiedBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.filesCopiedBox.Location = new System.Drawing.Point(451, 416);
			this.filesCopiedBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.filesCopiedBox.Name = "filesCopiedBox";
			this.filesCopiedBox.Size = new System.Drawing.Size(288, 40);
			this.filesCopiedBox.TabIndex = 8;
			this.filesCopiedBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.timeLabel.AutoSize = true;
			this.timeLabel.BackColor = System.Drawing.SystemColors.Control;
			this.timeLabel.Location = new System.Drawing.Point(6, 10);
			this.timeLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(66, 26);
			this.timeLabel.TabIndex = 0;
			this.timeLabel.Text = "Job duration:";
			this.timeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.timeElapsedBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.timeElapsedBox.AutoSize = true;
			this.timeElapsedBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.timeElapsedBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tableLayoutPanel1.SetColumnSpan(this.timeElapsedBox, 5);
			this.timeElapsedBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.timeElapsedBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.timeElapsedBox.Location = new System.Drawing.Point(151, 4);
			this.timeElapsedBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.timeElapsedBox.Name = "timeElapsedBox";
			this.timeElapsedBox.Size = new System.Drawing.Size(1102, 40);
			this.timeElapsedBox.TabIndex = 1;
			this.timeElapsedBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 6;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.timeLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.timeElapsedBox, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.currentFileLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.currentFileBox, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.processedLabel, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.estimatedRemainingLabel, 3, 2);
			this.tableLayoutPanel1.Controls.Add(this.filesLabel, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.filesCompletedBox, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.filesCopiedBox, 3, 3);
			this.tableLayoutPanel1.Controls.Add(this.bytesLabel, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.bytesCompletedBox, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.bytesCopiedBox, 3, 4);
			this.tableLayoutPanel1.Controls.Add(this.currentLabel, 1, 5);
			this.tableLayoutPanel1.Controls.Add(this.maximumLabel, 2, 5);
			this.tableLayoutPanel1.Controls.Add(this.averageLabel, 3, 5);
			this.tableLayoutPanel1.Controls.Add(this.jobLimitLabel, 4, 5);
			this.tableLayoutPanel1.Controls.Add(this.readRateLabel, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.readCurrentBox, 1, 6);
			this.tableLayoutPanel1.Controls.Add(this.readMaximumBox, 2, 6);
			this.tableLayoutPanel1.Controls.Add(this.readAverageBox, 3, 6);
			this.tableLayoutPanel1.Controls.Add(this.readJobLimitBox, 4, 6);
			this.tableLayoutPanel1.Controls.Add(this.writeRateLabel, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.writeCurrentBox, 1, 7);
			this.tableLayoutPanel1.Controls.Add(this.writeMaximumBox, 2, 7);
			this.tableLayoutPanel1.Controls.Add(this.writeAverageBox, 3, 7);
			this.tableLayoutPanel1.Controls.Add(this.writeJobLimitBox, 4, 7);
			this.tableLayoutPanel1.Controls.Add(this.cancelButton, 1, 9);
			this.tableLayoutPanel1.Controls.Add(this.rateInfoLabel, 1, 8);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(6);
			this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(320, 220);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
			this.tableLayoutPanel1.RowCount = 11;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(1259, 880);
			this.tableLayoutPanel1.TabIndex = 0;
			this.currentFileLabel.AutoSize = true;
			this.currentFileLabel.BackColor = System.Drawing.SystemColors.Control;
			this.currentFileLabel.Location = new System.Drawing.Point(6, 50);
			this.currentFileLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.currentFileLabel.Name = "currentFileLabel";
			this.currentFileLabel.Size = new System.Drawing.Size(126, 26);
			this.currentFileLabel.TabIndex = 2;
			this.currentFileLabel.Text = "Processing:";
			this.currentFileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.currentFileBox.BackColor = System.Drawing.SystemColors.Window;
			this.tableLayoutPanel1.SetColumnSpan(this.currentFileBox, 5);
			this.currentFileBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.currentFileBox.Location = new System.Drawing.Point(151, 50);
			this.currentFileBox.Margin = new System.Windows.Forms.Padding(6);
			this.currentFileBox.Multiline = true;
			this.currentFileBox.Name = "currentFileBox";
			this.currentFileBox.ReadOnly = true;
			this.currentFileBox.Size = new System.Drawing.Size(1102, 324);
			this.currentFileBox.TabIndex = 3;
			this.currentFileBox.TabStop = false;
			this.currentFileBox.WordWrap = false;
			this.currentLabel.AutoSize = true;
			this.currentLabel.BackColor = System.Drawing.SystemColors.Control;
			this.currentLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.currentLabel.Location = new System.Drawing.Point(151, 496);
			this.currentLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.currentLabel.Name = "currentLabel";
			this.currentLabel.Size = new System.Drawing.Size(138, 40);
			this.currentLabel.TabIndex = 12;
			this.currentLabel.Text = "Current";
			this.currentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.maximumLabel.AutoSize = true;
			this.maximumLabel.BackColor = System.Drawing.SystemColors.Control;
			this.maximumLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.maximumLabel.Location = new System.Drawing.Point(301, 496);
			this.maximumLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.maximumLabel.Name = "maximumLabel";
			this.maximumLabel.Size = new System.Drawing.Size(138, 40);
			this.maximumLabel.TabIndex = 13;
			this.maximumLabel.Text = "Maximum";
			this.maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.averageLabel.AutoSize = true;
			this.averageLabel.BackColor = System.Drawing.SystemColors.Control;
			this.averageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.averageLabel.Location = new System.Drawing.Point(451, 496);
			this.averageLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.averageLabel.Name = "averageLabel";
			this.averageLabel.Size = new System.Drawing.Size(138, 40);
			this.averageLabel.TabIndex = 14;
			this.averageLabel.Text = "Average";
			this.averageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.jobLimitLabel.AutoSize = true;
			this.jobLimitLabel.BackColor = System.Drawing.SystemColors.Control;
			this.jobLimitLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.jobLimitLabel.Location = new System.Drawing.Point(601, 496);
			this.jobLimitLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.jobLimitLabel.Name = "jobLimitLabel";
			this.jobLimitLabel.Size = new System.Drawing.Size(138, 40);
			this.jobLimitLabel.TabIndex = 15;
			this.jobLimitLabel.Text = "Job limit";
			this.jobLimitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.readRateLabel.AutoSize = true;
			this.readRateLabel.BackColor = System.Drawing.SystemColors.Control;
			this.readRateLabel.Location = new System.Drawing.Point(6, 542);
			this.readRateLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.readRateLabel.Name = "readRateLabel";
			this.readRateLabel.Size = new System.Drawing.Size(113, 26);
			this.readRateLabel.TabIndex = 16;
			this.readRateLabel.Text = "Read rate:";
			this.readRateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.readCurrentBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.readCurrentBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.readCurrentBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.readCurrentBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.readCurrentBox.Location = new System.Drawing.Point(151, 536);
			this.readCurrentBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.readCurrentBox.Name = "readCurrentBox";
			this.readCurrentBox.Size = new System.Drawing.Size(138, 40);
			this.readCurrentBox.TabIndex = 17;
			this.readCurrentBox.Text = "0";
			this.readCurrentBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.readMaximumBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.readMaximumBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.readMaximumBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.readMaximumBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.readMaximumBox.Location = new System.Drawing.Point(301, 536);
			this.readMaximumBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.readMaximumBox.Name = "readMaximumBox";
			this.readMaximumBox.Size = new System.Drawing.Size(138, 40);
			this.readMaximumBox.TabIndex = 18;
			this.readMaximumBox.Text = "0";
			this.readMaximumBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.readAverageBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.readAverageBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.readAverageBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.readAverageBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.readAverageBox.Location = new System.Drawing.Point(451, 536);
			this.readAverageBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.readAverageBox.Name = "readAverageBox";
			this.readAverageBox.Size = new System.Drawing.Size(138, 40);
			this.readAverageBox.TabIndex = 19;
			this.readAverageBox.Text = "0";
			this.readAverageBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.readJobLimitBox.BackColor = System.Drawing.SystemColors.Control;
			this.readJobLimitBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.readJobLimitBox.Location = new System.Drawing.Point(601, 536);
			this.readJobLimitBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.readJobLimitBox.Name = "readJobLimitBox";
			this.readJobLimitBox.Size = new System.Drawing.Size(138, 40);
			this.readJobLimitBox.TabIndex = 20;
			this.readJobLimitBox.Text = "0";
			this.readJobLimitBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeRateLabel.AutoSize = true;
			this.writeRateLabel.BackColor = System.Drawing.SystemColors.Control;
			this.writeRateLabel.Location = new System.Drawing.Point(6, 582);
			this.writeRateLabel.Margin = new System.Windows.Forms.Padding(6, 6, 13, 6);
			this.writeRateLabel.Name = "writeRateLabel";
			this.writeRateLabel.Size = new System.Drawing.Size(112, 26);
			this.writeRateLabel.TabIndex = 21;
			this.writeRateLabel.Text = "Write rate:";
			this.writeRateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeCurrentBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.writeCurrentBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.writeCurrentBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.writeCurrentBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.writeCurrentBox.Location = new System.Drawing.Point(151, 576);
			this.writeCurrentBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.writeCurrentBox.Name = "writeCurrentBox";
			this.writeCurrentBox.Size = new System.Drawing.Size(138, 40);
			this.writeCurrentBox.TabIndex = 22;
			this.writeCurrentBox.Text = "0";
			this.writeCurrentBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeMaximumBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.writeMaximumBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.writeMaximumBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.writeMaximumBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.writeMaximumBox.Location = new System.Drawing.Point(301, 576);
			this.writeMaximumBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.writeMaximumBox.Name = "writeMaximumBox";
			this.writeMaximumBox.Size = new System.Drawing.Size(138, 40);
			this.writeMaximumBox.TabIndex = 23;
			this.writeMaximumBox.Text = "0";
			this.writeMaximumBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeAverageBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.writeAverageBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.writeAverageBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.writeAverageBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.writeAverageBox.Location = new System.Drawing.Point(451, 576);
			this.writeAverageBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.writeAverageBox.Name = "writeAverageBox";
			this.writeAverageBox.Size = new System.Drawing.Size(138, 40);
			this.writeAverageBox.TabIndex = 24;
			this.writeAverageBox.Text = "0";
			this.writeAverageBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeJobLimitBox.BackColor = System.Drawing.SystemColors.Control;
			this.writeJobLimitBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.writeJobLimitBox.Location = new System.Drawing.Point(601, 576);
			this.writeJobLimitBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.writeJobLimitBox.Name = "writeJobLimitBox";
			this.writeJobLimitBox.Size = new System.Drawing.Size(138, 40);
			this.writeJobLimitBox.TabIndex = 25;
			this.writeJobLimitBox.Text = "0";
			this.writeJobLimitBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cancelButton.AutoSize = true;
			this.cancelButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
			this.tableLayoutPanel1.SetColumnSpan(this.cancelButton, 2);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.cancelButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.cancelButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancelButton.Location = new System.Drawing.Point(151, 662);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(288, 46);
			this.cancelButton.TabIndex = 26;
			this.cancelButton.Text = "&Cancel backup";
			this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(cancelButton_Click);
			this.rateInfoLabel.AutoSize = true;
			this.rateInfoLabel.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.rateInfoLabel, 4);
			this.rateInfoLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.rateInfoLabel.Location = new System.Drawing.Point(151, 630);
			this.rateInfoLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.rateInfoLabel.Name = "rateInfoLabel";
			this.rateInfoLabel.Size = new System.Drawing.Size(588, 26);
			this.rateInfoLabel.TabIndex = 27;
			this.rateInfoLabel.Text = "Rates are in the number of requests per second";
			this.rateInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			base.AutoScaleDimensions = new System.Drawing.SizeF(13f, 26f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.AutoScroll = true;
			base.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			base.Controls.Add(this.tableLayoutPanel1);
			base.Margin = new System.Windows.Forms.Padding(6);
			base.Name = "CloudCityEngineStatusDisplay";
			base.Size = new System.Drawing.Size(1259, 880);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
