/*
 * Supplies the EBS values that the base TCP remoting setup needs: the nested remoting class type,
 * the app domain name, the channel name and port 8107. It uses the EBSRemotingAuthorizer singleton
 * for both server-side and client-side authorization. When the base prepares the remote instance,
 * the daemon it exposes is registered for sponsorship and wrapped in an invoker, which becomes the
 * FlexibleEBSAddInProxy instance. Client setup and the nested class's channel setup both hook the
 * authorizer's rejection events before running the base setup, so rejected end points and
 * identities are written to the "Authorization" alternate log.
 */
using System;
using WelmeVio.Daemons;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public class EBSRemoteTcpRemotingConfiguration : WelmeVio.BA.Daemons.BARemoteTcpRemotingConfiguration
    {
        private static EBSRemoteTcpRemotingConfiguration instance;

        /// <summary>
        /// Created on first access and reused afterwards; no locking is done.
        /// </summary>
        public static EBSRemoteTcpRemotingConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EBSRemoteTcpRemotingConfiguration();
                }
                return instance;
            }
        }

        public override Type RemoteTcpRemotingType
        {
            get { return typeof(EBSRemoteTcpRemotingClass); }
        }

        public override string AppDomainName
        {
            get { return "remoteebsdomain"; }
        }

        public override string TcpChannelName
        {
            get { return "remoteebschannel"; }
        }

        /// <summary>
        /// This is the remoting channel port, separate from the 8108 port used by
        /// ManagementServerDetector.
        /// </summary>
        public override int TcpChannelPort
        {
            get { return 8107; }
        }
        
        public override IAuthorizeRemotingConnectionWithCredentials ServerTcpAuthorizationModule
        {
            get { return EBSRemotingAuthorizer.Instance; }
        }

        public override IAuthorizeRemotingConnectionWithCredentials ClientTcpAuthorizationModule
        {
            get { return EBSRemotingAuthorizer.Instance; }
        }

        protected override void PrepareRemoteInstance(RemoteTcpRemotingConfiguration.RemoteTcpRemotingClass remoteInstance)
        {
            base.PrepareRemoteInstance(remoteInstance);
            // The base must pass an instance of RemoteTcpRemotingType; any other type makes
            // wrapperObject null and the next line throws.
            EBSRemoteTcpRemotingClass wrapperObject = remoteInstance as EBSRemoteTcpRemotingClass;
            CommandDaemon daemon = wrapperObject.GetDaemon();
            SponsorshipManager.RegisterIfClientCares(daemon);

            // Wraps the immediate-execution daemon so FlexibleEBSAddInProxy calls go to it
            // directly, in this process.
            SpecificDaemonCommandInvoker local = new SpecificDaemonCommandInvoker(daemon);
            FlexibleEBSAddInProxy.SetInstance(local, false);
        }

        /// <summary>
        /// The handlers are attached before base setup, so rejections that happen during setup are
        /// logged too. Each call adds another subscription, so calling it twice logs every
        /// rejection twice.
        /// </summary>
        public override void SetupRemotingAsClient()
        {            
            //setup events here
            EBSRemotingAuthorizer.Instance.EndPointRejected += new EndPointEventHandler(authInstance_EndPointRejected);
            EBSRemotingAuthorizer.Instance.IdentityRejected += new IdentityEventHandler(authInstance_IdentityRejected);

            base.SetupRemotingAsClient();            
        }

        /// <summary>
        /// Static so that the nested remoting class can subscribe the same handler. A Windows
        /// identity is logged by its name, and anything else by the identity object's text.
        /// </summary>
        private static void authInstance_IdentityRejected(object sender, IdentityEventArgs args)
        {
            string desc;
            if (args.IsWindowsIdentity)
            {
                desc = string.Format("Windows identity rejected: {0}", args.WindowsIdentityName);
            }
            else
            {
                desc = string.Format("Unknown identity rejected: {0}", args.Identity);
            }
            EventLog.AlternateLog("Authorization", desc);
        }

        /// <summary>
        /// IP end points are logged by address, and other end point kinds by the end point's text.
        /// </summary>
        private static void authInstance_EndPointRejected(object sender, EndPointEventArgs args)
        {
            string desc;
            if (args.IsIPEndPoint)
            {
                desc = string.Format("IP address rejected: {0}", args.IPAddress);            
            }
            else
            {
                desc = string.Format("Unknown end point rejected: {0}", args.EndPoint);
            }
            EventLog.AlternateLog("Authorization", desc);
        }

        #region Serializable Nested Class
        [Serializable]
        public class EBSRemoteTcpRemotingClass : WelmeVio.BA.Daemons.BARemoteTcpRemotingConfiguration.BARemoteTcpRemotingClass
        {
            /// <summary>
            /// Does the same event hookup as SetupRemotingAsClient, for the remote side, before its
            /// channels are created.
            /// </summary>
            protected override void SetupTcpChannels()
            {
                //setup events here
                EBSRemotingAuthorizer.Instance.EndPointRejected += new EndPointEventHandler(EBSRemoteTcpRemotingConfiguration.authInstance_EndPointRejected);
                EBSRemotingAuthorizer.Instance.IdentityRejected += new IdentityEventHandler(EBSRemoteTcpRemotingConfiguration.authInstance_IdentityRejected);

                base.SetupTcpChannels();
            }

            /// <summary>
            /// Always hands out the ImmediateExecutionCommandDaemon singleton, which
            /// PrepareRemoteInstance then registers and wraps.
            /// </summary>
            public CommandDaemon GetDaemon()
            {
                return ImmediateExecutionCommandDaemon.Instance;
            }
        }
        #endregion
    }
}
