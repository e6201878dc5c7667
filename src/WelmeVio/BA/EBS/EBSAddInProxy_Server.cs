/*
 * Forwards changes to the EBS add-in server (registering and deregistering clients, switching
 * address lock-down, and updating which registered instances are enabled) as named commands
 * through Invoke. Afterwards it reloads the locally cached settings of the add-in server
 * singleton, the remoting authorizer, or both. Each reload sits in a finally block, so it runs
 * even when the invoked command throws; the exception still reaches the caller.
 */
using System;
using System.Net;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public class EBSAddInProxy_Server : EBSAddInProxy_Base
    {
        public EBSAddInProxy_Server(EBSAddInProxy_Base source) : base(source) { }

        /// <summary>
        /// Picks where commands go: when the base's redirected flag is set, the server behind
        /// FlexibleEBSAddInProxy without sponsorship, otherwise the in-process
        /// PrineRexEBSAddInServer singleton.
        /// </summary>
        public override object GetService(IDaemonCommand daemonCommand)
        {
            if (redirected)
            {
                return FlexibleEBSAddInProxy.Instance.Server.WithNoSponsorship;
            }
            return PrineRexEBSAddInServer.Instance;
        }

        /// <summary>
        /// A registration changes both the server's client list and what the authorizer accepts, so
        /// both settings sets are reloaded.
        /// </summary>
        public void Register(Guid clientGuid, string clientDescription, params IPAddress[] clientAddresses)
        {
            try
            {
                Invoke("Register",
                    new CommandParameter("clientGuid", clientGuid),
                    new CommandParameter("clientDescription", clientDescription),
                    new CommandParameter("clientAddresses", clientAddresses)
                );
            }
            finally
            {
                PrineRexEBSAddInServer.Instance.ReloadSettings();
                EBSRemotingAuthorizer.Instance.ReloadSettings();
            }
        }
        public void Deregister(Guid clientGuid)
        {
            try
            {
                Invoke("Deregister", new CommandParameter("clientGuid", clientGuid));
            }
            finally
            {
                PrineRexEBSAddInServer.Instance.ReloadSettings();
                EBSRemotingAuthorizer.Instance.ReloadSettings();
            }
        }
        public void SetLockDownTo(bool restrictToWhiteListedAddresses)
        {
            try
            {
                Invoke("SetLockDownTo", new CommandParameter("restrictToWhiteListedAddresses", restrictToWhiteListedAddresses));
            }
            finally
            {
                EBSRemotingAuthorizer.Instance.ReloadSettings();
            }
        }
        /// <summary>
        /// Only the add-in server's cached settings are reloaded here; the authorizer keeps its
        /// current settings.
        /// </summary>
        public void UpdateIsEnabledOnRegisteredInstances(EBSServerInstance[] instances)
        {
            try
            {
                Invoke("UpdateIsEnabledOnRegisteredInstances", new CommandParameter("instances", instances));
            }
            finally
            {
                PrineRexEBSAddInServer.Instance.ReloadSettings();
            }
        }
    }
}
