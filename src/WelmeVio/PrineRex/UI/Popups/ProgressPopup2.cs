using System;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Popups;

namespace WelmeVio.PrineRex.UI.Popups
{
	/// <summary>
	/// A progress popup shown as a dialog that runs MethodToRun (a delegate taking no arguments)
	/// on a worker thread once it is on screen, and closes itself when the method returns: with OK
	/// and the method's return value in Result, or with Abort and the exception in Error.
	/// </summary>
	public class ProgressPopup2 : ProgressPopup
	{
		public Delegate MethodToRun { get; set; }

		/// <summary>
		/// Whether the popup offers Cancel; a cancel also cancels CancellationTokenSource, where given.
		/// </summary>
		public bool CancelEnabled
		{
			get { return ProgressState.CancelEnabled; }
			set { ProgressState.CancelEnabled = value; }
		}

		public CancellationTokenSource CancellationTokenSource { get; set; }

		public ProgressBarStyle ProgressBarStyle { get; set; } = ProgressBarStyle.Blocks;

		/// <summary>
		/// What the method threw, or null.
		/// </summary>
		public Exception LastError => Error;

		private object argument;

		/// <summary>
		/// Shows the popup and runs MethodToRun with the argument given (where the method takes one).
		/// </summary>
		public DialogResult ShowDialog(IWin32Window owner, object argument)
		{
			this.argument = argument;
			return ShowDialog(owner);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			foreach (Control bar in Controls.Find("progressBar", true))
				((ProgressBar)bar).Style = ProgressBarStyle;
			System.Windows.Forms.Timer cancelWatch = new System.Windows.Forms.Timer { Interval = 150 };
			cancelWatch.Tick += (sender, args) =>
			{
				if (ProgressState.Cancelled && CancellationTokenSource != null && !CancellationTokenSource.IsCancellationRequested)
					CancellationTokenSource.Cancel();
			};
			FormClosed += (sender, args) => cancelWatch.Dispose();
			cancelWatch.Start();
			Delegate method = MethodToRun;
			object[] arguments = method != null && method.Method.GetParameters().Length == 1 ? new[] { argument } : null;
			Thread worker = new Thread(() =>
			{
				DialogResult outcome = DialogResult.OK;
				try
				{
					Result = method == null ? null : method.DynamicInvoke(arguments);
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					Error = ex.InnerException ?? ex;
					outcome = DialogResult.Abort;
				}
				BeginInvoke((MethodInvoker)delegate
				{
					DialogResult = outcome;
					Close();
				});
			});
			worker.IsBackground = true;
			worker.Start();
		}
	}
}
