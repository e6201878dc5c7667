/*
 * Async result for a command, keyed by the command's Guid; it can optionally hold the thread
 * running the command so a timeout can abort it.
 */
using System;
using System.Threading;

namespace WelmeVio.Commands
{
	public class CommandAsyncResult : AsyncResult<ICommand>, ICommandAsyncResult
	{
		private Thread thread;

		public CommandAsyncResult(Guid id, AsyncCallback callback, object asyncState)
			: base(callback, asyncState)
		{
			this.id = id;
		}

		public CommandAsyncResult(Guid id, Thread thread, AsyncCallback callback, object asyncState)
			: this(id, callback, asyncState)
		{
			this.thread = thread;
		}

		/// <summary>
		/// With the thread-less constructor this does nothing; any exception raised by Abort is
		/// ignored.
		/// </summary>
		public void SetTimedOut()
		{
			try
			{
				if (thread != null)
                    thread.Abort();
			}
			catch
			{
			}
		}

	}

}
