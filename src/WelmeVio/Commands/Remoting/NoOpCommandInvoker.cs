/*
 * Invoker that never runs commands: each command is returned through a result that is already
 * complete.
 */
using System;

namespace WelmeVio.Commands.Remoting
{

	[Serializable]
	public class NoOpCommandInvoker : ICommandInvoker
	{
		public ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, object asyncState)
		{
			ICommandAsyncResult asyncResult = new CommandAsyncResult(command.Guid, commandAsyncCallback, asyncState);
			// Completing before returning means EndInvoke gives back the same command without
			// blocking.
			asyncResult.Complete(command, false);
			return asyncResult;
		}
		public ICommand EndInvoke(ICommandAsyncResult result)
		{
			return result.EndInvoke();
		}
	}
}
