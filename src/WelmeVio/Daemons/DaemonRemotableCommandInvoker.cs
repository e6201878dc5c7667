using System;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// The invoker a daemon offers to other processes (registered as a well-known remoting
	/// service). A command received here is handed to the daemon and the call returns once the
	/// daemon has run it, so the executed command can go back to the caller.
	/// </summary>
	[Serializable]
	public abstract class DaemonRemotableCommandInvoker : RemotableCommandInvoker
	{
		public abstract CommandDaemon CommandDaemon { get; }

		protected override ICommandAsyncResult BeginRemoteInvoke(IRemotableCommand unRemoteCommand, AsyncCallback asyncCallback, Object asyncState)
		{
			CommandDaemon daemon = CommandDaemon;
			if (daemon == null)
				throw new InvalidOperationException(String.Format("{0} has no running daemon", GetType().Name));

			ICommandAsyncResult result = new SpecificDaemonCommandInvoker(daemon).BeginInvoke(unRemoteCommand, asyncCallback, asyncState);
			result.AsyncWaitHandle.WaitOne();
			return result;
		}
	}
}
