using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.Daemons
{
    /// <summary>
    /// The command of a FlexibleDaemonProxy: its two delegates say, where it runs, which daemon
    /// runs it and which object serves the call.
    /// </summary>
    [Serializable]
    public class FlexibleParameterizedDaemonCommand : ParameterizedDaemonCommand
    {
        private GetServiceAction getServiceAction;
        private GetCommandDaemonAction getCommandDaemonAction;

        public FlexibleParameterizedDaemonCommand(GetServiceAction getServiceAction, GetCommandDaemonAction getCommandDaemonAction, String serviceCommandName, params CommandParameter[] parameters)
            : base(serviceCommandName, parameters)
        {
            this.getServiceAction = getServiceAction;
            this.getCommandDaemonAction = getCommandDaemonAction;
        }

        protected override CommandDaemon DefaultDaemon
        {
            get { return getCommandDaemonAction == null ? null : getCommandDaemonAction(); }
        }

        public override object GetService()
        {
            if (getServiceAction == null)
                throw new NotSupportedException("Cannot run a FlexibleParameterizedDaemonCommand without a getServiceAction");
            return getServiceAction(this);
        }
    }
}
