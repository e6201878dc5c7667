/*
 * Parameterized remotable command whose service target is the event logger of the shared
 * StandardLoggingCommandDaemon instance. Name and parameters pass to the base unchanged.
 */
using WelmeVio.Commands.Remoting;
using System;

namespace WelmeVio.Daemons.StandardLogging
{
    [Serializable]
    public class ParameterizedStandardLoggingDaemonCommand : ParameterizedRemotableCommand
    {
        public override object GetService()
        {
            return StandardLoggingCommandDaemon.GetInstance().EventLogger;
        }

        public ParameterizedStandardLoggingDaemonCommand(
            String serviceCommandName, 
            params CommandParameter[] parameters) 
            : base(serviceCommandName, parameters)
        {
        }
    }
}
