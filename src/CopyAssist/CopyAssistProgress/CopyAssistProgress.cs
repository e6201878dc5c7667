using System;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Replicator;

namespace CopyAssist.CopyAssistProgress
{
	/// <summary>
	/// The progress screen of a copy: the volume and file being copied, how many files were
	/// copied or left, the bytes of the current file, and Cancel. The replicator reports from
	/// its own thread; the screen shows it on its own.
	/// </summary>
	public class CopyAssistProgress : Form, IGetCancelProperty
	{
		private Label labelVolume;
		private Label labelFile;
		private Label labelCounts;
		private ProgressBar progressBar;
		private TextBox textLog;
		private Button buttonCancel;

		private volatile bool cancelled;
		private bool cancelEnabled;
		private int filesCopied;
		private int filesNotCopied;
		private ulong bytesCopied;
		private ulong bytesCurrentFile;

		public CopyAssistProgress()
		{
			labelVolume = new Label();
			labelFile = new Label();
			labelCounts = new Label();
			progressBar = new ProgressBar();
			textLog = new TextBox();
			buttonCancel = new Button();

			labelVolume.SetBounds(12, 12, 460, 18);
			labelFile.SetBounds(12, 34, 460, 18);
			labelFile.AutoEllipsis = true;
			labelCounts.SetBounds(12, 56, 460, 18);
			progressBar.SetBounds(12, 80, 460, 18);
			progressBar.Style = ProgressBarStyle.Marquee;
			textLog.SetBounds(12, 106, 460, 120);
			textLog.Multiline = true;
			textLog.ReadOnly = true;
			textLog.ScrollBars = ScrollBars.Vertical;
			buttonCancel.Text = "Cancel";
			buttonCancel.SetBounds(397, 234, 75, 23);
			buttonCancel.Enabled = false;
			buttonCancel.Click += delegate
			{
				if (cancelEnabled)
					cancelled = true;
				else
					Close();
			};

			Text = "Copying";
			ClientSize = new System.Drawing.Size(484, 266);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Controls.AddRange(new Control[] { labelVolume, labelFile, labelCounts, progressBar, textLog, buttonCancel });
		}

		public bool CancelEnabled
		{
			set
			{
				cancelEnabled = value;
				Show(delegate { buttonCancel.Enabled = value || cancelled; });
			}
		}

		public bool Cancelled
		{
			get { return cancelled; }
		}

		/// <summary>
		/// Set by the replicator once it has taken the cancel: there is nothing left to cancel until
		/// the end makes the button Close.
		/// </summary>
		public bool CancelAcknowledged
		{
			set
			{
				if (value)
					Show(delegate { buttonCancel.Enabled = false; });
			}
		}

		public int FilesCopied
		{
			get { return filesCopied; }
		}

		public int FilesNotCopied
		{
			get { return filesNotCopied; }
		}

		public ulong BytesCopied
		{
			get { return bytesCopied + bytesCurrentFile; }
		}

		public void UpdateFileCopied(object sender, FileEventArgs e)
		{
			filesCopied++;
			bytesCopied += bytesCurrentFile;
			bytesCurrentFile = 0;
			ShowCounts();
		}

		public void UpdateFileNotCopied(object sender, FileNotCopiedEventArgs e)
		{
			filesNotCopied++;
			bytesCurrentFile = 0;
			ShowCounts();
		}

		public void UpdateBytesCopiedCurrentFile(ulong bytes)
		{
			bytesCurrentFile = bytes;
		}

		public void StartVolume(Activity activity, string volume)
		{
			activity.Start();
			Show(delegate { labelVolume.Text = activity.Description; labelFile.Text = volume; });
		}

		public void Progress(Activity activity, string file)
		{
			Show(delegate { labelFile.Text = file; });
		}

		public void Cancel(Activity activity)
		{
			if (!activity.HasEnded)
				activity.End(ActivityStatus.Cancelled);
			Show(delegate { labelVolume.Text = activity.Description + ": " + ActivityStatus.Cancelled; });
		}

		public void Finish(Activity activity)
		{
			Show(delegate { labelVolume.Text = activity.Description + ": " + activity.Status; });
		}

		/// <summary>
		/// The end of the copy: how it went and its log; Cancel becomes Close.
		/// </summary>
		public void Completed(ActivityCollection activities, string log)
		{
			Show(delegate
			{
				Text = activities.Description + ": " + activities.Status;
				labelVolume.Text = activities.Description + ": " + activities.Status;
				labelFile.Text = String.Empty;
				progressBar.Style = ProgressBarStyle.Continuous;
				progressBar.Value = progressBar.Maximum;
				textLog.Text = log;
				buttonCancel.Text = "Close";
				buttonCancel.Enabled = true;
			});
		}

		private void ShowCounts()
		{
			string text = String.Format("{0} files copied, {1} not copied, {2} bytes", filesCopied, filesNotCopied, BytesCopied);
			Show(delegate { labelCounts.Text = text; });
		}

		private void Show(MethodInvoker update)
		{
			if (!IsHandleCreated || IsDisposed)
				update();
			else if (InvokeRequired)
				BeginInvoke(update);
			else
				update();
		}
	}
}
