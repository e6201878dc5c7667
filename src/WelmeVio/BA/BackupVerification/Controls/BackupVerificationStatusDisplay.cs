using System;
using System.Windows.Forms;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupVerification.Controls
{
	/// <summary>
	/// The verification engine's status in the activity monitor: the time the verification has
	/// run, the files it reads now, and its cancel button (column 2 of the last row).
	/// </summary>
	public class BackupVerificationStatusDisplay : UserControl, IActivityDetail, IUseBAProxy
	{
		[TargetedLocalizedSetting("timeElapsedLabel", "Text")]
		private static string lsTimeElapsedLabelText = "Time elapsed:";

		[TargetedLocalizedSetting("currentFilesLabel", "Text")]
		private static string lsCurrentFilesLabelText = "Verifying:";

		[TargetedLocalizedSetting("cancelButton", "Text")]
		private static string lsCancelButtonText = "Cancel";

		protected TableLayoutPanel tableLayoutPanel;
		private Label timeElapsedLabel;
		private Label timeElapsedBox;
		private Label currentFilesLabel;
		private Label currentFilesBox;
		private Button cancelButton;

		protected BackupVerificationEngineStatus _status;

		static BackupVerificationStatusDisplay()
		{
			LocalizedSettings.Load(typeof(BackupVerificationStatusDisplay));
		}

		public BackupVerificationStatusDisplay()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(BackupVerificationStatusDisplay));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.timeElapsedLabel = new Label();
			this.timeElapsedBox = new Label();
			this.currentFilesLabel = new Label();
			this.currentFilesBox = new Label();
			this.cancelButton = new Button();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			this.tableLayoutPanel.ColumnCount = 3;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.tableLayoutPanel.RowCount = 4;
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.Controls.Add(this.timeElapsedLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.timeElapsedBox, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.currentFilesLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.currentFilesBox, 1, 1);
			this.tableLayoutPanel.SetColumnSpan(this.currentFilesBox, 2);
			this.tableLayoutPanel.SetRowSpan(this.currentFilesBox, 2);
			this.tableLayoutPanel.Controls.Add(this.cancelButton, 2, 3);
			this.timeElapsedLabel.AutoSize = true;
			this.timeElapsedLabel.Name = "timeElapsedLabel";
			this.timeElapsedLabel.Text = lsTimeElapsedLabelText;
			this.timeElapsedBox.AutoSize = true;
			this.timeElapsedBox.Name = "timeElapsedBox";
			this.currentFilesLabel.AutoSize = true;
			this.currentFilesLabel.Name = "currentFilesLabel";
			this.currentFilesLabel.Text = lsCurrentFilesLabelText;
			this.currentFilesBox.Dock = DockStyle.Fill;
			this.currentFilesBox.AutoEllipsis = true;
			this.currentFilesBox.Name = "currentFilesBox";
			this.cancelButton.AutoSize = true;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = lsCancelButtonText;
			this.cancelButton.Enabled = false;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "BackupVerificationStatusDisplay";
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
				_status = value as BackupVerificationEngineStatus;
				if (_status != null)
				{
					UpdateStatus();
				}
			}
		}

		#endregion

		/// <summary>
		/// Shows the status's figures; a display of a verification engine that reports more extends
		/// it.
		/// </summary>
		protected virtual void UpdateStatus()
		{
			if (_status == null)
			{
				return;
			}
			TimeSpan elapsed = _status.TimeElapsed;
			timeElapsedBox.Text = new TimeSpan(elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds).ToString();
			currentFilesBox.Text = string.Join(Environment.NewLine, _status.CurrentFilePaths);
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
