/*
 * Exposes VolumeRemotableCommandInvoker through .NET Remoting under a configurable URI. The static
 * constructor loads static settings before any static member runs, so registration and instance
 * creation all use the loaded ServiceUri. Servers register the type once as single-call; clients
 * either register it against a base URL or get an instance from a connection specification.
 */
using System;
using System.Runtime.Remoting;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.IO.Remoting
{
    [Serializable]
    public class VolumeRemotableCommandInvoker : RemotableCommandInvoker
    {
        [WelmeVio.Settings.StaticSetting]
        public static string ServiceUri = "volumeremotablecommandinvoker";

        static VolumeRemotableCommandInvoker()
        {
            WelmeVio.Settings.StaticSettings.Load(typeof(VolumeRemotableCommandInvoker));
        }

        public static void RegisterRemotingService()
        {
            // SingleCall creates a new server object for every call, so no state survives between
            // calls.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(VolumeRemotableCommandInvoker),
                ServiceUri, WellKnownObjectMode.SingleCall);
        }

        public static void RegisterRemotingClient(string baseUrl)
        {
            // Repeated calls leave an existing client registration in place.
            if (RemotingConfiguration.IsWellKnownClientType(
                typeof(VolumeRemotableCommandInvoker)) == null)
            {
                // No separator is added, so baseUrl must already end with one.
                RemotingConfiguration.RegisterWellKnownClientType(typeof(VolumeRemotableCommandInvoker),
                    baseUrl + ServiceUri);
            }
        }

        public static VolumeRemotableCommandInvoker CreateInstance(IRemoteConnectionSpecification connection)
        {
            return (VolumeRemotableCommandInvoker)
                connection.CreateRemoteInstance(typeof(VolumeRemotableCommandInvoker), ServiceUri);
        }

        #region instance code

        public VolumeRemotableCommandInvoker()
            : base()
        {

        }

        #endregion


    }
}
