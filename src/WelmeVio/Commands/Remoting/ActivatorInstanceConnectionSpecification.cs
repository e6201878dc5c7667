/*
 * Creates the invoker in-process through Activator, ignoring the service URI; subclasses may
 * connect remotely instead.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class ActivatorInstanceConnectionSpecification : IRemoteConnectionSpecification
	{
		public virtual IRemotableCommandInvoker CreateRemoteInstance(Type type, string serviceUri)
		{
			return (IRemotableCommandInvoker)Activator.CreateInstance(type);
		}
	}
}
