using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.IO.Remoting;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Software;
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;

namespace WelmeVio.Daemons
{
    [Serializable]
    public class WelmeVioDaemonRemotingConfiguration
    {
        /// <summary>
        /// Versioned pipe name for the core service. If reading it from Software.Instance throws,
        /// the message is logged and a fixed base name is versioned instead.
        /// </summary>
        private static String CortexCoreService
        {
            get
            {
                try
                {
                    return WelmeVioDaemonRemotingConfiguration.FormatPipeName(Software.Software.Instance.PipeNameCoreService);
                }
                catch (Exception ex)
                {
                    EventLog.LogDebug("WelmeVioDaemonRemotingConfiguration", "Exception calling Software.Instance", ex.Message);
                    return WelmeVioDaemonRemotingConfiguration.FormatPipeName("welmeviocoreservice");
                }
            }
        }

        /* The pipe name will be modified depending on the version of the current assembly */

        public static String FormatPipeName(String baseName)
        {
            // The result is the base name, "_v", then the full assembly version. Server and client
            // both derive the pipe name this way, so they connect only when their assembly
            // versions match.
            var cortexAssembly = typeof(WelmeVioDaemonRemotingConfiguration).Assembly;
            if (cortexAssembly != null)
            {
                return String.Format(@"{0}_v{1}", baseName, cortexAssembly.GetName().Version.ToString());
            }
            return baseName;
        }

        /// <summary>
        /// Opens the IPC server channels on the versioned core-service pipe, then registers the
        /// logging, settings and volume services on them. The channels are set up before any
        /// registration.
        /// </summary>
        public static void SetupRemotingAsServer()
        {
            // set up the standard WelmeVio remoting channels
            RemotingConfigurationEx.SetupRemotingServerIpcChannels(WelmeVioDaemonRemotingConfiguration.CortexCoreService);

            StandardLoggingDaemonInvoker.RegisterRemotingService();
            SettingsDaemonInvoker.RegisterRemotingService();
            VolumeRemotableCommandInvoker.RegisterRemotingService();
        }

        /// <summary>
        /// Creates client IPC channels for the same pipe and uses the returned base URL to register
        /// the three client endpoints. The URL is returned so callers can reuse it.
        /// </summary>
        public static String SetupRemotingAsClientWithChannels()
        {
            var baseServerUrl = RemotingConfigurationEx.SetupRemotingClientIpcChannels(WelmeVioDaemonRemotingConfiguration.CortexCoreService);
            SetupRemotingAsClient(baseServerUrl);
            return baseServerUrl;
        }

        /// <summary>
        /// Registers clients against an already-known base URL without creating channels. The
        /// caller must have set up the channels first.
        /// </summary>
        public static void SetupRemotingAsClient(String baseServerUrl)
        {
            StandardLoggingDaemonInvoker.RegisterRemotingClient(baseServerUrl);
            SettingsDaemonInvoker.RegisterRemotingClient(baseServerUrl);
            VolumeRemotableCommandInvoker.RegisterRemotingClient(baseServerUrl);
        }
    }
}
