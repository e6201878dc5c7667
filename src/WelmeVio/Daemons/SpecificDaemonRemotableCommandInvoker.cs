using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using System;

namespace WelmeVio.Daemons
{
    /// <summary>
    /// Remotable invoker fixed to the daemon given at construction, which CommandDaemon returns
    /// unchanged. Unlike SpecificDaemonCommandInvoker, its daemon field is serialized.
    /// </summary>
    [Serializable]
    public class SpecificDaemonRemotableCommandInvoker : DaemonRemotableCommandInvoker
    {
        private CommandDaemon commandDaemon;

        public SpecificDaemonRemotableCommandInvoker(CommandDaemon commandDaemon)
        {
            this.commandDaemon = commandDaemon;
        }

        public override CommandDaemon CommandDaemon
        {
            get
            {
                return commandDaemon;
            }
        }
    }
}
