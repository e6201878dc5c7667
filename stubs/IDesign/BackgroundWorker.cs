// Stand-in for the IDesign threading library (IDesign.Threading): a background worker that runs
// its DoWork handlers on a thread of its own and raises RunWorkerCompleted afterwards, on the
// synchronization context (the UI thread) that started it, with the result, the error thrown
// and whether the work was cancelled, through EventsHelper; and the cancellable event
// arguments it passes.
using System;
using System.Threading;

namespace IDesign.Threading
{
	/// <summary>Event data a handler can set Cancel on.</summary>
	public class CancelEventArgs : EventArgs
	{
		public CancelEventArgs()
		{
		}

		public CancelEventArgs(bool cancel)
		{
			Cancel = cancel;
		}

		public bool Cancel { get; set; }
	}

	/// <summary>What the work gets (Argument) and gives back (Result, Cancel).</summary>
	public class DoWorkEventArgs : CancelEventArgs
	{
		public DoWorkEventArgs(object argument)
		{
			Argument = argument;
		}

		public object Argument { get; private set; }

		public object Result { get; set; }
	}

	/// <summary>How the work ended.</summary>
	public class RunWorkerCompletedEventArgs : EventArgs
	{
		public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled)
		{
			Result = result;
			Error = error;
			Cancelled = cancelled;
		}

		public object Result { get; private set; }

		public Exception Error { get; private set; }

		public bool Cancelled { get; private set; }
	}

	public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);

	public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);

	public class BackgroundWorker
	{
		private volatile bool cancellationPending;
		private volatile bool isBusy;

		public event DoWorkEventHandler DoWork;

		public event RunWorkerCompletedEventHandler RunWorkerCompleted;

		/// <summary>Set by CancelAsync; the work reads it and stops.</summary>
		public bool CancellationPending
		{
			get { return cancellationPending; }
		}

		public bool IsBusy
		{
			get { return isBusy; }
		}

		public void RunWorkerAsync()
		{
			RunWorkerAsync(null);
		}

		public void RunWorkerAsync(object argument)
		{
			if (isBusy)
				throw new InvalidOperationException("The worker is already running.");
			isBusy = true;
			cancellationPending = false;
			SynchronizationContext context = SynchronizationContext.Current;
			Thread thread = new Thread(delegate()
			{
				DoWorkEventArgs args = new DoWorkEventArgs(argument);
				Exception error = null;
				try
				{
					if (DoWork != null)
						DoWork(this, args);
				}
				catch (Exception e)
				{
					error = e;
				}
				RunWorkerCompletedEventArgs completed = new RunWorkerCompletedEventArgs(error == null && !args.Cancel ? args.Result : null, error, args.Cancel);
				if (context != null)
					context.Post(delegate { Complete(completed); }, null);
				else
					Complete(completed);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>Asks the work to stop; it sees CancellationPending and sets Cancel.</summary>
		public void CancelAsync()
		{
			cancellationPending = true;
		}

		/// <summary>
		/// Raised as the library raises events (EventsHelper): what a handler throws stays with
		/// the event instead of ending the thread.
		/// </summary>
		private void Complete(RunWorkerCompletedEventArgs completed)
		{
			isBusy = false;
			IDesign.Helpers.EventsHelper.UnsafeFire(RunWorkerCompleted, this, completed);
		}
	}
}
