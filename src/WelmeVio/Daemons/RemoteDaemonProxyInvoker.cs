/*
 * Sends daemon commands to a named server by wrapping them in a RemoteCommand; the stored server
 * name reaches the command's GetInvoker.
 */
using System;
using WelmeVio.Commands;
using WelmeVio.Daemons;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// Summary description for RemoteDaemonProxyInvoker.
	/// </summary>
	[Serializable]
	public class RemoteDaemonProxyInvoker : IDaemonProxyInvoker
	{
		private string
			server;

		public RemoteDaemonProxyInvoker(string server)
		{
			this.server = server;
		}

		public ICommandAsyncResult BeginInvoke(DaemonCommand command, TriState blocksAtServerOverride, CommandAsyncCallback commandAsyncCallback, object asyncState)
		{
			// Returns the RemoteCommand's result, so DaemonProxy.EndInvoke reaches
			// RemoteCommand.EndInvoke.
			return RemoteCommand.BeginInvoke(command, blocksAtServerOverride, server, commandAsyncCallback, asyncState);
		}
	}
}
