/*
 * Holds mutable state for a cancellable progress display: whether progress and cancelling are
 * enabled, whether the work was cancelled, and a percentage. Setting Progress also switches
 * progress reporting on.
 */
namespace WelmeVio.Windows.Forms.Popups
{
	using System;
	using WelmeVio.Activities;
	
	public class ProgressState : ICancelProperty, IGetCancelProperty, ISetCancelProperty
	{
		private bool progressEnabled;
		private bool cancelEnabled;
		private bool cancelled;
		
		private int progress;
		
		public ProgressState()
		{
		}
		
		// Methods used for reporting the progress
		#region ReportProgress
		
		public bool ProgressEnabled
		{
			get { return progressEnabled;}
			set { progressEnabled = value;}
		}
		
		
		#endregion
		
		// Methods used for cancelation
		#region Cancelation
		
		public bool CancelEnabled
		{
			get { return cancelEnabled;}
			set { cancelEnabled = value;}
		}
		
		public bool Cancelled
		{
			get { return this.cancelled; }
			set { this.cancelled = value; }
		}
		
		#endregion
		
		#region Progress
		public int Progress
		{
			get {return this.progress;}
			set
			{
				// Caps values above 100, so 150 stores 100; negative values pass through
				// unchanged.
				this.progress = value > 100 ? 100 : value;
				this.progressEnabled = true;
			}
		}
		#endregion
		
	}
}
