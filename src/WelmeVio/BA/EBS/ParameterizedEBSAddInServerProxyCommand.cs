/*
 * A serializable remotable command hands its service command name and parameters to the base
 * class, and gets its target from PrineRexEBSAddInServerProxy.GetInstance each time GetService is
 * called.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public class ParameterizedEBSAddInServerProxyCommand : ParameterizedRemotableCommand
    {
        public ParameterizedEBSAddInServerProxyCommand(string serviceCommandName, params CommandParameter[] parameters) : base(serviceCommandName, parameters)
        {
        }

        public override object GetService()
        {
            return PrineRexEBSAddInServerProxy.GetInstance();
        }
    }
}
