using System;

namespace WelmeVio.Commands.Remoting
{
	/// <summary>
	/// Base of the proxies: every call is a command handed to the invoker, which runs it here, on
	/// a daemon or in another process, and the command that comes back carries the answer.
	/// </summary>
	[Serializable]
	public class CommandService
	{
		private ICommandInvoker invoker;

		public CommandService(ICommandInvoker commandInvoker)
		{
			this.invoker = commandInvoker;
		}

		public ICommandInvoker Invoker
		{
			get { return invoker; }
		}

		/// <summary>
		/// Runs the command through the invoker and waits for it; returns the executed command,
		/// which may be another instance than the one passed in.
		/// </summary>
		public virtual ICommand Invoke(ICommand command)
		{
			return EndInvoke(BeginInvoke(command, null, null));
		}

		/// <summary>As Invoke, but gives up with a TimeoutException after the timeout.</summary>
		public virtual ICommand Invoke(ICommand command, TimeSpan timeout)
		{
			ICommandAsyncResult result = BeginInvoke(command, null, null);
			if (!result.IsCompleted && !result.AsyncWaitHandle.WaitOne(timeout))
				throw new TimeoutException(String.Format("Command '{0}' did not complete within {1}", command, timeout));
			return EndInvoke(result);
		}

		public TCommand Invoke<TCommand>(TCommand command) where TCommand : ICommand
		{
			return (TCommand)Invoke((ICommand)command);
		}

		public virtual ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, object asyncState)
		{
			return invoker.BeginInvoke(command, commandAsyncCallback, asyncState);
		}

		public virtual ICommand EndInvoke(ICommandAsyncResult result)
		{
			return invoker.EndInvoke(result);
		}

		/// <summary>True when a command gets through to the other side and back.</summary>
		public virtual bool CheckIsAlive()
		{
			try
			{
				Invoke(new Commands.CheckIsAliveCommand());
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
