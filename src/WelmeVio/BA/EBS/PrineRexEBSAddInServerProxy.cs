/*
 * Sends client registration, lockdown and enable-state changes through the inherited Invoke as
 * named ParameterizedEBSAddInServerCommand objects, each carrying its arguments as
 * CommandParameter name/value pairs. After each call returns, the proxy makes the affected local
 * components reload. Registration changes reload both PrineRexEBSAddInServer and
 * EBSRemotingAuthorizer, the lockdown flag reloads only EBSRemotingAuthorizer, and instance enable
 * states reload only PrineRexEBSAddInServer. SetInstance installs a shared instance that
 * GetInstance() requires, while GetInstance(ICommandInvoker) returns a new instance that is not
 * stored.
 */
using System;
using System.Net;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.EBS
{
	[Serializable]
    public class PrineRexEBSAddInServerProxy : CommandService
	{
	   /// <summary>
	   /// Shared by GetInstance and SetInstance; it stays null until SetInstance has run.
	   /// </summary>
	   private static PrineRexEBSAddInServerProxy StaticInstance;

       public static PrineRexEBSAddInServerProxy GetInstance()
        {
            return GetInstance(false);
        }

	    /// <summary>
	    /// Locks on the type, like SetInstance, so the null check and return see a consistent
	    /// field. With true it returns null instead of throwing when nothing has been set.
	    /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static PrineRexEBSAddInServerProxy GetInstance(bool dontCauseException)
        {
            if (StaticInstance == null)
            {
                if (dontCauseException)
                {
                    return null;
                }
                else
                {
                    throw new InvalidOperationException( "Please call SetInstance before calling GetInstance" );
                }
            }
            return StaticInstance;
        }

        /// <summary>
        /// Leaves StaticInstance untouched, so the caller gets an instance bound to the given
        /// invoker while the shared one stays as it is.
        /// </summary>
        public static PrineRexEBSAddInServerProxy GetInstance( ICommandInvoker commandInvoker )
        {
            return new PrineRexEBSAddInServerProxy(commandInvoker);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetInstance( ICommandInvoker commandInvoker)
        {

            // Each call replaces the stored instance, and callers already holding the previous one
            // keep it.
            StaticInstance = new PrineRexEBSAddInServerProxy(commandInvoker); 
            
        }

        private PrineRexEBSAddInServerProxy( ICommandInvoker commandInvoker) : base(commandInvoker)
		{
		}




        /// <summary>
        /// Because of params, calling with no addresses sends an empty array, while an explicit
        /// null argument is sent as null.
        /// </summary>
        public void RegisterEBSClient(Guid clientGuid, string clientDescription, params IPAddress[] clientAddresses)
        {
            // The command name and parameter names are plain strings that are not checked here, so
            // a misspelling is not caught at compile time.
            ParameterizedEBSAddInServerCommand command = new ParameterizedEBSAddInServerCommand("Register",
                                                                                                new CommandParameter(
                                                                                                    "clientGuid",
                                                                                                    clientGuid),
                                                                                                new CommandParameter(
                                                                                                    "clientDescription",
                                                                                                    clientDescription),
                                                                                                new CommandParameter(
                                                                                                    "clientAddresses",
                                                                                                    clientAddresses));
            command = (ParameterizedEBSAddInServerCommand)this.Invoke(command);
            // Both reloads run only when Invoke returns without throwing, and the server reload
            // comes before the authorizer reload.
            PrineRexEBSAddInServer.Instance.ReloadSettings();
            EBSRemotingAuthorizer.Instance.ReloadSettings();
        }

        public void DeregisterEBSClient(Guid clientGuid)
        {
            ParameterizedEBSAddInServerCommand command = new ParameterizedEBSAddInServerCommand("Deregister",
                                                                                                new CommandParameter(
                                                                                                    "clientGuid",
                                                                                                    clientGuid));
            command = (ParameterizedEBSAddInServerCommand)this.Invoke(command);
            PrineRexEBSAddInServer.Instance.ReloadSettings();
            EBSRemotingAuthorizer.Instance.ReloadSettings();
        }

        /// <summary>
        /// Unlike registration, only EBSRemotingAuthorizer is reloaded after this command.
        /// </summary>
        public void SetLockDownTo(bool restrictToWhiteListedAddresses)
        {
            ParameterizedEBSAddInServerCommand command = new ParameterizedEBSAddInServerCommand("SetLockDownTo", new CommandParameter("restrictToWhiteListedAddresses", restrictToWhiteListedAddresses ) );
            command = (ParameterizedEBSAddInServerCommand)this.Invoke(command);
            EBSRemotingAuthorizer.Instance.ReloadSettings();

        }

        /// <summary>
        /// The whole array travels as a single parameter named "instances", and only
        /// PrineRexEBSAddInServer is reloaded afterwards.
        /// </summary>
        public void UpdateIsEnabledOnRegisteredInstances(EBSServerInstance[] instances)
        {
            ParameterizedEBSAddInServerCommand command =
                new ParameterizedEBSAddInServerCommand("UpdateIsEnabledOnRegisteredInstances",
                                                       new CommandParameter("instances", instances));
            command = (ParameterizedEBSAddInServerCommand)this.Invoke(command);
            PrineRexEBSAddInServer.Instance.ReloadSettings();

        }
    }

}
