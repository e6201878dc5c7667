using System;

namespace WelmeVio.Commands
{
	/// <summary>
	/// A unit of work. Execute does the work; Invoke runs it and returns the command, which then
	/// carries its outcome. BeginInvoke runs it on the calling thread and hands back a completed
	/// result, so whoever wants it elsewhere (a daemon, a remote process) queues or sends the
	/// command instead.
	/// </summary>
	[Serializable]
	public abstract class Command : ICommand
	{
		/// <summary>
		/// Identifies this process to the daemons it subscribes with (one value per process), so a
		/// daemon keeps each client's subscriptions apart.
		/// </summary>
		public static readonly Guid StaticClientID = Guid.NewGuid();

		private Guid guid = Guid.NewGuid();
		private PriorityType priority = PriorityType.Medium;

		public Guid Guid
		{
			get { return guid; }
		}

		public PriorityType Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		private Exception commandException;

		/// <summary>
		/// The exception Execute ended with; null while it has not failed.
		/// </summary>
		public Exception CommandException
		{
			get { return commandException; }
		}

		public bool CommandSuccessful
		{
			get { return commandException == null; }
		}

		protected abstract void Execute();

		public virtual ICommand Invoke()
		{
			try
			{
				Execute();
			}
			catch (Exception exception)
			{
				commandException = exception;
				throw;
			}
			return this;
		}

		/// <summary>
		/// An exception from Execute is kept in the result and thrown again by EndInvoke.
		/// </summary>
		public virtual ICommandAsyncResult BeginInvoke(AsyncCallback commandAsyncCallback, object asyncState)
		{
			ICommandAsyncResult result = new CommandAsyncResult(Guid, commandAsyncCallback, asyncState);
			ICommand executed;
			try
			{
				executed = Invoke();
			}
			catch (Exception exception)
			{
				result.Complete(exception, true);
				return result;
			}
			result.Complete(executed, true);
			return result;
		}

		public virtual ICommand EndInvoke(ICommandAsyncResult result)
		{
			return result.EndInvoke();
		}

		public override string ToString()
		{
			return String.Format("{0} {1}", GetType().Name, guid);
		}
	}
}
