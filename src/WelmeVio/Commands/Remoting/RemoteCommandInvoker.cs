using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Channels.Ipc;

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
					result.Complete(ToServerException(exception), false);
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

		/// <summary>
		/// A failure to talk to the other process (channel, socket, or a server shutting down or
		/// starting up) becomes a RemotingServerException that says which; a failure of the
		/// command itself comes back as it is.
		/// </summary>
		private static Exception ToServerException(Exception exception)
		{
			if (exception is ObjectDisposedException)
				return new RemotingServerException(RemotingServerDiagnosis.ShuttingDown, exception);
			if (exception is RemoteRequestException)
				return new RemotingServerException(RemotingServerDiagnosis.StartingUpOrCorrupt, exception);
			if (exception is RemotingException || exception is IpcRemotingException || exception is SocketException)
				return new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, exception);
			return exception;
		}
	}
}
