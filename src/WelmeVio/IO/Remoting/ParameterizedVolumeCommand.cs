/*
 * A serializable named command with parameters, bound to the Volume service by its static type
 * rather than by an instance.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.IO.Remoting
{
    [Serializable]
    public class ParameterizedVolumeCommand : ParameterizedRemotableCommand
    {
        public override object GetService()
        {
            return null;
        }

        public override Type GetServiceStaticType()
        {
            // Names Volume as the service type, while GetService supplies no instance.
            return typeof(Volume);
        }
        public ParameterizedVolumeCommand(string serviceCommandName, params CommandParameter[] parameters)
            : base(serviceCommandName, parameters)
        {
        }
    }
}
