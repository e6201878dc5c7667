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

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Delegate method = MethodToRun;
			Thread worker = new Thread(() =>
			{
				DialogResult outcome = DialogResult.OK;
				try
				{
					Result = method == null ? null : method.DynamicInvoke();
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
