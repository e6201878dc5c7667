/*
 * Marshalled by reference, this invoker takes a received command, rebuilds it from its bytes and
 * sponsors its parameters when it reports remote bits. It then starts the command through the
 * overridable BeginRemoteInvoke. The caller gets back a RemoteRemotableCommandAsyncResult, and the
 * completion callback is wrapped so that it receives the same wrapper type.
 */
using System;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Commands.Remoting.Commands;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public abstract class RemotableCommandInvoker : MarshalByRefObject, IRemotableCommandInvoker
	{
		public RemotableCommandInvoker()
		{
		}

		public ICommandAsyncResult BeginInvoke(IRemotableCommand remoteCommand, AsyncCallback asyncCallback, object asyncState)
		{
			IRemotableCommand command = remoteCommand.GetUnSerializedCommandHandler_MustBeStaticMethod.Invoke(remoteCommand);

			if (command.HasRemoteBits)
			{
				command.SponsorParametersBeforeExecution();
			}

			// A null callback makes this wrapper do nothing, so BeginRemoteInvoke always gets a
			// non-null callback.
			AsyncCallback asyncCallbackMarshaller = delegate(IAsyncResult callbackResult)
			{
				if (asyncCallback != null)
				{
					asyncCallback(new RemoteRemotableCommandAsyncResult(callbackResult as ICommandAsyncResult));
				}
			};

			ICommandAsyncResult beginResult = BeginRemoteInvoke(command, asyncCallbackMarshaller, asyncState);
			return new RemoteRemotableCommandAsyncResult(beginResult);
		}

		protected virtual ICommandAsyncResult BeginRemoteInvoke(IRemotableCommand unRemoteCommand, AsyncCallback asyncCallback, Object asyncState)
		{
			return unRemoteCommand.BeginInvoke(asyncCallback, asyncState);
		}

		public IRemotableCommand EndInvoke(ICommandAsyncResult result)
		{
			return (IRemotableCommand)result.EndInvoke();
		}
	}
}
