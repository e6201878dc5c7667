/*
 * Resolves an IRemotableCommandInvoker for a given remote connection specification.
 */
namespace WelmeVio.Commands.Remoting
{
    public delegate IRemotableCommandInvoker RemotableCommandInvokerRetriever(IRemoteConnectionSpecification connection);
}
