//WelmeVio
using WelmeVio.Commands;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// Begins the execution of a daemon command, locally or on a remote server
	/// </summary>
	public interface IDaemonProxyInvoker
	{
		/// <summary>
		/// Implemented for in-process and server execution. DaemonProxy.ExecuteCommandSync returns
		/// null when this returns null.
		/// </summary>
		ICommandAsyncResult BeginInvoke(DaemonCommand command, TriState blocksAtServerOverride, CommandAsyncCallback commandAsyncCallback, object asyncState);
	}
}
