/*
 * Two serializable remotable commands hand a service command name and its parameters to the base
 * class, and differ only in which object GetService returns: the add-in client's Instance or the
 * add-in server's Instance.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.EBS
{
	[Serializable]
    public class ParameterizedEBSAddInClientCommand : ParameterizedRemotableCommand
    {
        public ParameterizedEBSAddInClientCommand(string serviceCommandName, params CommandParameter[] parameters) : base(serviceCommandName, parameters)
        {
        }

        public override object GetService()
        {
			// The target is read on each call instead of being kept in a field of this class.
			return PrineRexEBSAddInClient.Instance;
        }
    }

	[Serializable]
	public class ParameterizedEBSAddInServerCommand : ParameterizedRemotableCommand
	{
		public ParameterizedEBSAddInServerCommand(string serviceCommandName, params CommandParameter[] parameters) : base(serviceCommandName, parameters)
		{
		}

		public override object GetService()
		{
			return PrineRexEBSAddInServer.Instance;
		}
	}
}
