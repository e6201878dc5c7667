/*
 * Async command result that can be completed with a command or with an exception, and ended
 * through EndInvoke.
 */
using System;
using WelmeVio.Commands;

namespace WelmeVio
{
	public interface ICommandAsyncResult : IAsyncResult<ICommand>
	{
		ICommand EndInvoke();
		bool Complete(ICommand unRemoteCommand, bool completedSynchronously);
		bool Complete(Exception e, bool completedSynchronously);

	}
}
