using System;
using System.Threading;

namespace WelmeVio.Commands.Remoting
{
	/// <summary>
	/// Sends remotable commands to the invoker that the retriever finds through the connection
	/// (a daemon's invoker in the service, reached over an IPC or TCP channel). The command goes
	/// with its serialized form; the executed command comes back the same way and completes the
	/// local result. The call is made on a pool thread, so BeginInvoke returns at once.
	/// </summary>
	[Serializable]
	public class RemoteCommandInvoker : ICommandInvoker
	{
		private IRemoteConnectionSpecification connection;
		private RemotableCommandInvokerRetriever retriever;

		public RemoteCommandInvoker(IRemoteConnectionSpecification connection, RemotableCommandInvokerRetriever retriever)
		{
			this.connection = connection;
			this.retriever = retriever;
		}

		public IRemoteConnectionSpecification Connection
		{
			get { return connection; }
		}

		public ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, object asyncState)
		{
			IRemotableCommand remotableCommand = command as IRemotableCommand;
			if (remotableCommand == null)
				throw new ArgumentException(String.Format("Command '{0}' cannot be sent to another process", command), "command");

			LocalRemotableCommandAsyncResult result = new LocalRemotableCommandAsyncResult(commandAsyncCallback, asyncState);
			remotableCommand.SetSerializedCommand();

			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					IRemotableCommandInvoker remoteInvoker = retriever(connection);
					ICommandAsyncResult remoteResult = remoteInvoker.BeginInvoke(remotableCommand, null, null);
					IRemotableCommand executed = remoteInvoker.EndInvoke(remoteResult);
					result.Complete(executed, false);
				}
				catch (Exception exception)
				{
					result.Complete(exception, false);
				}
				finally
				{
					remotableCommand.UnsetSerializedCommand();
				}
			});

			return result;
		}

		public ICommand EndInvoke(ICommandAsyncResult result)
		{
			return result.EndInvoke();
		}
	}
}
