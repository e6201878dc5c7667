/*
 * Runs commands directly by forwarding BeginInvoke to the command and EndInvoke to its async
 * result, with no queuing or marshalling of its own.
 */
using System;
using WelmeVio.Commands;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class ImmediateCommandInvoker : ICommandInvoker
	{
		public ImmediateCommandInvoker()
		{
		}

		public ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, Object asyncState)
		{
			return command.BeginInvoke(commandAsyncCallback, asyncState);
		}

		public ICommand EndInvoke(ICommandAsyncResult result)
		{
			return result.EndInvoke();
		}
	}
}
