using System;

using WelmeVio.BA.Daemons.Core;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.PrineRex.Services
{
    /// <summary>
    /// The BA daemon in the service: the job service with its scheduler, the activities,
    /// notifications and history, offered on the BA service's IPC channel.
    /// </summary>
    public partial class PrineRexService
    {
        [NonSerialized]
        private BACommandDaemon baCommandDaemon = null;

        public BACommandDaemon BACommandDaemon
        {
            get { return baCommandDaemon; }
        }

        partial void StartBADaemon()
        {
            RemotingConfigurationEx.SetupRemotingServerIpcChannels(WelmeVioDaemonRemotingConfiguration.FormatPipeName(Software.Software.Instance.PipeNameBAService));
            BADaemonInvoker.RegisterRemotingService();

            baCommandDaemon = BACommandDaemon.CreateInstanceAndStart();
            FlexibleBADaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(baCommandDaemon), false);
        }

        partial void EndBADaemon()
        {
            if (baCommandDaemon != null)
            {
                baCommandDaemon.Kill();
            }
        }

        partial void CheckBADaemonForMissedJobs()
        {
            FlexibleBADaemonProxy.Instance.Jobs.CheckForMissedJobs();
        }
    }
}
