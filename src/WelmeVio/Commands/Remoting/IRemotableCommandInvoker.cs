/*
 * Remote counterpart of command invocation, whose EndInvoke yields an IRemotableCommand;
 * IRemoteConnectionSpecification creates such an invoker from a type and service URI.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
    public interface IRemotableCommandInvoker
    {
        ICommandAsyncResult BeginInvoke(IRemotableCommand command, AsyncCallback asyncCallback, object asyncState);
        IRemotableCommand EndInvoke(ICommandAsyncResult asyncResult);
    }

    public interface IRemoteConnectionSpecification
    {
        IRemotableCommandInvoker CreateRemoteInstance(Type type, string serviceUri);
    }
}
