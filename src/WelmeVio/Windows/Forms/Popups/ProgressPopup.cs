/*
 * Shows a banner dialog with a progress bar, a message line and an optional cancel button while
 * work runs on a background worker. DisplayAndRun starts the work, waits up to WaitInMilliseconds
 * for it, and shows the dialog modally only if the work has not finished by then; Display instead
 * shows the form modelessly. The work and the form share one ProgressState: a 150 ms timer copies
 * its progress and message to the controls, and the cancel button sets its Cancelled flag. On
 * completion the worker records the error, signals a wait handle and calls UnDisplay, which closes
 * the form on the UI thread.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms.Popups
{
	public class ProgressPopup : BannerForm
	{
		#region DoWorky Class

		/// <summary>
		/// Carries the work delegate and its argument onto the background worker, and turns the
		/// worker's completion into a wait handle that DisplayAndRun can poll before deciding
		/// whether to show the dialog.
		/// </summary>
		private class DoWorkyClass : System.ComponentModel.ISynchronizeInvoke
		{
			private ProgressPopup popup;
			private ProgressPopup.functionToPerform function;
			private object args;
			private System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);

			public DoWorkyClass(functionToPerform function, object args)
			{
				this.function = function;
				this.args = args;
			}

			public ProgressPopup Popup
			{
				get { return popup; }
				set { popup = value; }
			}

			private void bg_DoWork(object sender, IDesign.Threading.DoWorkEventArgs e)
			{
				function(args, popup.ProgressState);
			}

			/// <summary>
			/// Error and Cancelled are stored before the handle is set, so a caller released by
			/// Wait already sees them; the |= keeps a cancel made from the button even when the
			/// worker reports none.
			/// </summary>
			private void bg_RunWorkerCompleted(object sender, IDesign.Threading.RunWorkerCompletedEventArgs e)
			{
				popup.Error = e.Error;
				popup.ProgressState.Cancelled |= e.Cancelled;
				mre.Set();
				popup.UnDisplay();
			}

			public void SetupBackgroundWorkerThread(IDesign.Threading.BackgroundWorker bg)
			{
				bg.DoWork += bg_DoWork;
				bg.RunWorkerCompleted += bg_RunWorkerCompleted;
			}

			public bool Wait()
			{
				return mre.WaitOne();
			}

			public bool Wait(int milliseconds)
			{
				return mre.WaitOne(milliseconds, false);
			}

			public System.IAsyncResult BeginInvoke(Delegate method, object[] args)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public object EndInvoke(System.IAsyncResult result)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public object Invoke(Delegate method, object[] args)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool InvokeRequired
			{
				get { return false; }
			}
		}

		#endregion DoWorky Class

		#region UnDisplay Handler

		private delegate void UnDisplayHandler();

		#endregion UnDisplay Handler

		#region Localized Settings

		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Please wait while your request is processed.";

		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "[PRODUCT_NAME]";

		[TargetedLocalizedSetting("cancButton", "Text")]
		private static string lsCancButtonText = "&Cancel";

		[TargetedLocalizedSetting("Title")]
		protected static string lsTitle = "Processing...";

		#endregion Localized Settings

		#region Import Magic

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
		private static readonly IntPtr HWND_TOP = new IntPtr(0);
		private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
		private const UInt32 FLAGS = 0x0002 | 0x0001; // NoMove, NoSize

		#endregion

		private int millisecondWait;
		private System.Windows.Forms.Timer timer;
		private ProgressState progressState = new ProgressState();
		private bool disposed;
		private object result;
		private Exception error;
		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private ProgressBar progressBar;
		private CortexButton cancButton;
		private volatile bool unDisplayCalled = false;
		private string cancelButtonText;
		private Label labelMessage;
		private TextBox processingLabel;

		public ProgressPopup()
		{
			this.InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ProgressPopup));

			Text = lsText.Replace("[PRODUCT_NAME]", WelmeVio.Software.Software.Instance.ProductName);

			// With Step 5 and Maximum 100, one indeterminate sweep takes 21 timer ticks, about
			// three seconds at 150 ms each.
			this.progressBar.Step = 5;
			this.progressBar.Maximum = 100;

			this.timer = new Timer();
			this.timer.Interval = 150; // only show every 0.15 seconds
			this.timer.Tick += timer_Elapsed;
		}

		public ProgressPopup(string titleText) : this()
		{
			Title = titleText;
		}

		/// <summary>
		/// The state shared between the running work and the popup: progress, message and cancellation.
		/// </summary>
		public ProgressState ProgressState
		{
			get { return this.progressState; }
			set { this.progressState = value; }
		}

		public object Result
		{
			get { return result; }
			set { result = value; }
		}

		public Exception Error
		{
			get { return error; }
			internal set { error = value; }
		}

		public int WaitInMilliseconds
		{
			get { return millisecondWait; }
			set { millisecondWait = value; }
		}

		public string CancelButtonText
		{
			get { return cancelButtonText; }
			set
			{
				cancelButtonText = value;
				this.cancButton.Text = cancelButtonText;
			}
		}

		public delegate void functionToPerform(object args, ProgressState progressState);

		public void Display(IWin32Window owner)
		{
			// We DON'T use SetWindowPos because it has been determined that telling a Windows to always be on top doesn't always mean the window actually stay above all of the other windows.

			this.timer.Start();
			// Cancel visibility is read from ProgressState here, so CancelEnabled must be set
			// before the popup is shown.
			this.SetCancelButtonShowing();
			base.Show(owner);

			// After we show the form, nothing can happen until we allow it, and the DoEvents command does this.  The DoEvents process relinquishes control.

			DateTime bailTime = DateTimeEx.SafeAddToNow(TimeSpan.FromMilliseconds(millisecondWait));
			// The caller is held here for WaitInMilliseconds while messages are pumped every 5 ms,
			// so the form paints and the timer ticks; a wait of 0 returns at once.
			while (DateTimeEx.Now < bailTime)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		public void DisplayAndRun(functionToPerform function, object args, IWin32Window owner)
		{
			// We DON'T use SetWindowPos because it has been determined that telling a Windows to always be on top doesn't always mean the window actually stay above all of the other windows.

			IDesign.Threading.BackgroundWorker bg = new IDesign.Threading.BackgroundWorker();
			DoWorkyClass dwc = new DoWorkyClass(function, args);
			dwc.Popup = this;
			dwc.SetupBackgroundWorkerThread(bg);
			bg.RunWorkerAsync();

			// Polls for early completion: with a 1000 ms wait, each of the ten slices waits 100
			// ms; a wait under 10 ms gives 0 ms slices that only check the handle.
			if (millisecondWait > 0)
			{
				// Split the wait into ten slices, so the UI stays responsive while we wait for the work to finish.
				int slicesOfTimeToCheck = 10;
				for (int n = 0; n < slicesOfTimeToCheck; n++)
				{
					Application.DoEvents();

					// If the operation completes before the time limit expires, the popup is never shown.
					if (dwc.Wait(millisecondWait / slicesOfTimeToCheck))
					{
						return;
					}
				}
			}

			// Reached when the wait is 0 or the work outlasted it; this shows the dialog modally
			// and blocks until it is closed.
			DisplayAndBlock(owner);
		}

		public void UnDisplay()
		{
			// The completion handler may call this off the UI thread, so the call is re-sent
			// through Invoke before any control is touched.
			if (this.InvokeRequired)
			{
				Invoke(new UnDisplayHandler(this.UnDisplay));
				return;
			}

			unDisplayCalled = true;

			// A finished, uncancelled run shows a full bar before closing; a cancelled run keeps
			// its last value.
			if (!progressState.Cancelled)
			{
				this.progressBar.Value = 100;
			}
			this.Close();
		}

		private void SetCancelButtonShowing()
		{
			this.cancButton.Visible = ProgressState.CancelEnabled;
		}

		private void DisplayAndBlock(IWin32Window owner)
		{
			if (this.disposed)
				return;

			this.timer.Start();

			// The work may already have finished; in that case don't show the dialog, or it would never be closed.
			if (unDisplayCalled)
				return;

			// If UnDisplay runs after the check above but before ShowDialog, the timer's first
			// tick closes the dialog instead.
			try
			{
				SetCancelButtonShowing();
				ShowDialog(owner);
			}
			catch (Exception)
			{
				//possible ObjectDisposedException if form was closed before ShowDialog
			}
		}

		protected override void Dispose(bool disposing)
		{
			this.disposed = true;
			if (this.timer != null)
				this.timer.Enabled = false;

			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.cancButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelMessage = new System.Windows.Forms.Label();
			this.processingLabel = new System.Windows.Forms.TextBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlContent
			// 
			this.pnlContent.AutoSize = true;
			this.pnlContent.Location = new System.Drawing.Point(0, 33);
			this.pnlContent.Size = new System.Drawing.Size(469, 51);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(3, 3);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(364, 22);
			this.progressBar.TabIndex = 2006;
			// 
			// cancButton
			// 
			this.cancButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
			this.cancButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.cancButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.cancButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cancButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancButton.Location = new System.Drawing.Point(373, 3);
			this.cancButton.Name = "cancButton";
			this.cancButton.Size = new System.Drawing.Size(75, 22);
			this.cancButton.TabIndex = 2008;
			this.cancButton.Text = "&Cancel";
			this.cancButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cancButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cancButton.UseVisualStyleBackColor = true;
			this.cancButton.Visible = false;
			this.cancButton.Click += new System.EventHandler(this.cancButton_Click);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.progressBar, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.cancButton, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.labelMessage, 0, 1);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 42);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(451, 41);
			this.tableLayoutPanel1.TabIndex = 2009;
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.Location = new System.Drawing.Point(3, 28);
			this.labelMessage.MaximumSize = new System.Drawing.Size(440, 0);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(0, 13);
			this.labelMessage.TabIndex = 2009;
			// 
			// processingLabel
			// 
			this.processingLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.processingLabel.BackColor = System.Drawing.Color.White;
			this.processingLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.processingLabel.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.processingLabel.Enabled = false;
			this.processingLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.processingLabel.Location = new System.Drawing.Point(95, 9);
			this.processingLabel.Multiline = true;
			this.processingLabel.Name = "processingLabel";
			this.processingLabel.ReadOnly = true;
			this.processingLabel.Size = new System.Drawing.Size(195, 14);
			this.processingLabel.TabIndex = 2010;
			this.processingLabel.Visible = false;
			// 
			// ProgressPopup
			// 
			this.AutoSize = true;
			this.ButtonsVisible = false;
			this.ClientSize = new System.Drawing.Size(469, 84);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Description = "Please wait while your request is processed.";
			this.Name = "ProgressPopup";
			this.ShowSmallTitlePanel = true;
			this.Text = "[PRODUCT_NAME]";
			this.Title = "Processing...";
			this.Controls.SetChildIndex(this.pnlContent, 0);
			this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void timer_Elapsed(object sender, EventArgs e)
		{
			// Closes a form that was displayed after UnDisplay already ran, and stops further
			// ticks.
			if (unDisplayCalled)
			{
				this.timer.Stop();
				this.Close();
				return;
			}

			if (this.Visible)
			{
				// Without real progress the bar cycles: from 95 one step reaches 100, and on the
				// next tick, since 100 > 95, it resets to 0.
				if (!ProgressState.ProgressEnabled)
				{
					// Wrap around once the bar is full
					if ((this.progressBar.Value > (this.progressBar.Maximum - this.progressBar.Step)))
					{
						this.progressBar.Value = 0;
					}
					else
					{
						this.progressBar.PerformStep();
					}
					this.progressBar.Update();
				}
				else
				{
					this.progressBar.Value = ProgressState.Progress;
				}

				if (!string.IsNullOrWhiteSpace(ProgressState.Message))
				{
					this.labelMessage.Text = ProgressState.Message;
				}
			}
		}

		private void cancButton_Click(object sender, EventArgs e)
		{
			// This only flags the request for the work to see; the dialog stays open until the
			// work ends, unless the work has already ended.
			progressState.Cancelled = true;
			if (unDisplayCalled)
			{
				this.Close();
			}
		}
	}
}
