using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.BA.Daemons
{
    /// <summary>
    /// The client side of the BA service's remoting: the channels to the BA service pipe that the
    /// service opens in StartBADaemon, and the BA daemon invoker registered against it.
    /// </summary>
    [Serializable]
    public class BADaemonRemotingConfiguration
    {
        private static String BAService
        {
            get { return WelmeVioDaemonRemotingConfiguration.FormatPipeName(Software.Software.Instance.PipeNameBAService); }
        }

        /// <summary>
        /// Returns the base URL so callers can register more clients against the same server.
        /// </summary>
        public static String SetupRemotingAsClientWithChannels()
        {
            var baseServerUrl = RemotingConfigurationEx.SetupRemotingClientIpcChannels(BADaemonRemotingConfiguration.BAService);
            BADaemonInvoker.RegisterRemotingClient(baseServerUrl);
            return baseServerUrl;
        }
    }
}
