using System;

using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.WebAPI;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.PrineRex.Services
{
    /// <summary>
    /// The BA daemon in the service: the job service with its scheduler, the activities,
    /// notifications and history, offered on the BA service's IPC channel and through the Web API.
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

            // The Web API (on the WebApiPort setting) answers over the daemon's jobs and activities.
            WebAPIService.Instance.Start();
        }

        partial void EndBADaemon()
        {
            WebAPIService.Instance.Stop();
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
