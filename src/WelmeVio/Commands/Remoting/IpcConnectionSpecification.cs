/*
 * The override only defers to the base, so this specification also creates the invoker in-process
 * through Activator and ignores the service URI.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class IpcConnectionSpecification : ActivatorInstanceConnectionSpecification
	{
		public IpcConnectionSpecification()
		{
		}

		public override IRemotableCommandInvoker CreateRemoteInstance(Type type, string serviceUri)
		{
			return base.CreateRemoteInstance(type, serviceUri);
		}
	}
}
