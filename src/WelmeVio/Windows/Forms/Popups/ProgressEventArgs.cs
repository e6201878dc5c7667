/*
 * Carries a progress percentage and message to ProgressEventHandler receivers, with a Cancelled
 * flag that starts false and that any holder of the args can set.
 */
namespace WelmeVio.Windows.Forms.Popups
{
	using System;
	
	public class ProgressEventArgs : EventArgs
	{
		private bool cancelled;
		private int progressPercent;
		private string progressString;
				
		public ProgressEventArgs(int progressPercent, string progressString)
		{
			// Stored unchecked: the percent is not clamped here and the string may be null.
			this.progressPercent = progressPercent;
			this.progressString  = progressString;
		}
		
		public int ProgressPercent
		{
			get {return this.progressPercent;}
		}
		public string ProgressString
		{
			get {return this.progressString;}
		}
		/// <summary>
	    /// Indicates that the operation was cancelled. 
	    /// </summary>
		public bool Cancelled
		{
			get { return this.cancelled; }
			set { this.cancelled = value; }
		}
	}
}
