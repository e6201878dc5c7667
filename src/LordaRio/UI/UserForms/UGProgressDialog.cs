using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// The progress of the current operation (opening, searching, saving): its status text and
	/// details, how far it is and how long it has run, and Cancel, which asks the main window to
	/// cancel it (CancelCurrentOperation). While IsHidden is set (the user turned the dialog off)
	/// it is not shown. Closing it by hand only hides it; at the end of an operation it fades out.
	/// </summary>
	public class UGProgressDialog : Form
	{
		private const double FadeStep = 0.1;

		public UGController mPublisher;

		private readonly Label _status = new Label();
		private readonly Label _details = new Label();
		private readonly Label _time = new Label();
		private readonly ProgressBar _progress = new ProgressBar();
		private readonly Button _btCancel = new Button();
		private readonly Timer _fadeTimer = new Timer();
		private bool _isHidden;

		public UGProgressDialog(UGController controller, Icon icon)
		{
			mPublisher = controller;
			Icon = icon;
			InitializeComponent();
			Text = GetString("Caption");
			_btCancel.Text = GetString("Cancel");
		}

		/// <summary>
		/// Set, the dialog hides and stays hidden when shown.
		/// </summary>
		public bool IsHidden
		{
			get { return _isHidden; }
			set
			{
				_isHidden = value;
				if (value && Visible)
				{
					Hide();
				}
			}
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(10) };
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			_status.Name = "Status";
			_status.AutoEllipsis = true;
			_status.Dock = DockStyle.Fill;
			_details.Name = "Details";
			_details.AutoEllipsis = true;
			_details.Dock = DockStyle.Fill;
			_time.Name = "Time";
			_time.AutoSize = true;
			_time.Anchor = AnchorStyles.Right;
			_progress.Name = "Progress";
			_progress.Dock = DockStyle.Fill;
			_progress.Maximum = 1000;
			_btCancel.Anchor = AnchorStyles.Right;
			_btCancel.Click += btCancel_Click;

			layout.Controls.Add(_status, 0, 0);
			layout.Controls.Add(_time, 1, 0);
			layout.Controls.Add(_details, 0, 1);
			layout.SetColumnSpan(_details, 2);
			layout.Controls.Add(_progress, 0, 2);
			layout.SetColumnSpan(_progress, 2);
			layout.Controls.Add(_btCancel, 1, 3);
			Controls.Add(layout);

			_fadeTimer.Interval = 30;
			_fadeTimer.Tick += FadeTimerOnTick;

			ClientSize = new Size(420, 130);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			BackColor = Colors.FormBackColor;
			ForeColor = Colors.FontColor;
			Font = new Font(Font.FontFamily, LordaRio.Resources.Common.FontSize);
			ResumeLayout(true);
		}

		private static string GetString(string name)
		{
			return ProductManager.ReadResource(string.Format("App/Strings/UGProgressDialog/{0}", name));
		}

		protected override void SetVisibleCore(bool value)
		{
			if (value)
			{
				_fadeTimer.Stop();
				Opacity = 1;
			}
			base.SetVisibleCore(value && !_isHidden);
		}

		/// <summary>
		/// The operation's text, its details (of an extended status) and how far it is; an unknown
		/// length shows a moving bar.
		/// </summary>
		public void SetStatus(UGStatusInfo info)
		{
			UGStatusInfoEx infoEx = info as UGStatusInfoEx;
			_status.Text = info.Text;
			_details.Text = infoEx != null ? infoEx.Details : string.Empty;
			if (info.Total > 0)
			{
				_progress.Style = ProgressBarStyle.Continuous;
				_progress.Value = (int)(Math.Min(info.Progress, info.Total) * 1000 / info.Total);
			}
			else
			{
				_progress.Style = ProgressBarStyle.Marquee;
			}
		}

		public void UpdateTime(TimeSpan time)
		{
			_time.Text = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
		}

		/// <summary>
		/// The operation is starting: its length is not known yet.
		/// </summary>
		public void SetInitializingStatus()
		{
			SetStatus(new UGStatusInfo(GetString("Initializing")));
			UpdateTime(TimeSpan.Zero);
		}

		public void StartCloseAnimation()
		{
			if (Visible)
			{
				_fadeTimer.Start();
			}
		}

		private void FadeTimerOnTick(object sender, EventArgs e)
		{
			if (Opacity > FadeStep)
			{
				Opacity -= FadeStep;
				return;
			}

			_fadeTimer.Stop();
			Hide();
			Opacity = 1;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			try
			{
				mPublisher.Notify(UGCommand.CancelCurrentOperation, null);
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "[UGProgressDialog]btCancel_Click Error: " + ex.Message + " " + ex.StackTrace);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_fadeTimer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
