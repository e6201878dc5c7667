using System;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.Settings;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.BA.Daemons
{
    /// <summary>
    /// The BA service's TCP remoting for other machines, served from an app domain of its own:
    /// the remote side answers daemon commands on its TCP channel and passes them on to the BA
    /// service over its IPC channel, mirroring the service's activities unless told not to.
    /// </summary>
    [Serializable]
    public abstract class BARemoteTcpRemotingConfiguration : RemoteTcpRemotingConfiguration
    {
        private bool subscribeToActivityService = true;

        /// <summary>
        /// Turns the activity subscription off for the remote side set up next and returns this
        /// configuration.
        /// </summary>
        public BARemoteTcpRemotingConfiguration WithNoActivityServiceSubscriptionProxy
        {
            get
            {
                subscribeToActivityService = false;
                return this;
            }
        }

        /// <summary>
        /// Hands the remote side the subscription choice; the next set-up subscribes again.
        /// </summary>
        protected override void PrepareRemoteInstance(RemoteTcpRemotingClass remoteInstance)
        {
            ((BARemoteTcpRemotingClass)remoteInstance).SubscribeToActivityService = subscribeToActivityService;
            subscribeToActivityService = true;
        }

        /// <summary>
        /// An invoker of the immediate execution daemon on the TCP channel of the named machine
        /// (an empty name is this machine).
        /// </summary>
        public ICommandInvoker GetPreferredCommandInvoker(string serverName)
        {
            return new ImmediateExecutionDaemonCommandInvoker(new TcpConnectionSpecification(serverName, TcpChannelPort));
        }

        [Serializable]
        public abstract class BARemoteTcpRemotingClass : RemoteTcpRemotingClass
        {
            private bool subscribeToActivityService;

            public bool SubscribeToActivityService
            {
                get { return subscribeToActivityService; }
                set { subscribeToActivityService = value; }
            }

            protected override void RegisterRemoteInvokers()
            {
                ImmediateExecutionDaemonInvoker.RegisterRemotingService();
            }

            protected override void SetupDaemonProxies()
            {
                BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
                FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
                if (subscribeToActivityService)
                {
                    ActivityServiceSubscriptionProxy subscription = ActivityServiceSubscriptionProxy.Instance;
                }
            }
        }
    }
}
