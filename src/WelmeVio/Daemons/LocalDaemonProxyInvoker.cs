/*
 * Runs daemon commands on a CommandDaemon in this process. It attaches the daemon to each command
 * and skips the daemon when the command reports that no execution is needed.
 */
using System;

//WelmeVio
using WelmeVio.Commands;
using WelmeVio.Daemons;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// Summary description for LocalDaemonProxyInvoker.
	/// </summary>
	[Serializable]
	public class LocalDaemonProxyInvoker : IDaemonProxyInvoker
	{
		private CommandDaemon
			commandDaemon;

		public LocalDaemonProxyInvoker(CommandDaemon commandDaemon)
		{
			this.commandDaemon = commandDaemon;
		}

		public ICommandAsyncResult BeginInvoke(DaemonCommand command, TriState blocksAtServerOverride, CommandAsyncCallback commandAsyncCallback, object asyncState)
		{
			command.CommandDaemon = commandDaemon;
			
			if (command.IsExecuteNecessary)
			{
				return commandDaemon.Request(command, blocksAtServerOverride, commandAsyncCallback, asyncState);
			}

			// Returned without calling the daemon, and the caller's callback is not used on this
			// path.
			return new FakedCommandAsyncResult(command, asyncState);
		}
	}
}
