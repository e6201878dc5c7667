using System;

namespace WelmeVio.Activities
{
	/// <summary>
	/// Progress shared between a piece of work and whoever shows it (a progress popup): the work
	/// sets Progress (out of MaxProgress) and Message and reads Cancelled; the display reads them
	/// and sets Cancelled. The work sets CancelAcknowledged once it has stopped on a cancel.
	/// Progress and cancelling are shown only once enabled; setting a progress enables it.
	/// </summary>
	[Serializable]
	public class ProgressState : ICancelProperty
	{
		private volatile int progress;
		private volatile int maxProgress = 100;
		private volatile string message;
		private volatile bool cancelled;
		private volatile bool cancelAcknowledged;
		private volatile bool cancelEnabled;
		private volatile bool progressEnabled;

		/// <summary>Raised each time the work sets Progress.</summary>
		[field: NonSerialized]
		public event ProgressEventHandler ProgressUpdated;

		/// <summary>Never more than MaxProgress.</summary>
		public int Progress
		{
			get { return progress; }
			set
			{
				progress = value > maxProgress ? maxProgress : value;
				progressEnabled = true;
				ProgressEventHandler handler = ProgressUpdated;
				if (handler != null)
					handler(this, new ProgressEventArgs(progress, message));
			}
		}

		/// <summary>
		/// Back to the start for another run: no progress, message or cancel.
		/// </summary>
		public void Reset()
		{
			progress = 0;
			message = null;
			cancelled = false;
			cancelAcknowledged = false;
		}

		public int MaxProgress
		{
			get { return maxProgress; }
			set { maxProgress = value; }
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public bool Cancelled
		{
			get { return cancelled; }
			set { cancelled = value; }
		}

		public bool CancelAcknowledged
		{
			get { return cancelAcknowledged; }
			set { cancelAcknowledged = value; }
		}

		/// <summary>Whether the work can be cancelled from the display.</summary>
		public bool CancelEnabled
		{
			get { return cancelEnabled; }
			set { cancelEnabled = value; }
		}

		/// <summary>Whether the work reports how far it has got.</summary>
		public bool ProgressEnabled
		{
			get { return progressEnabled; }
			set { progressEnabled = value; }
		}
	}
}
