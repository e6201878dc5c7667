/*
 * Sends the lockdown flag and instance enable states through the inherited Invoke as
 * ParameterizedEBSAddInServerProxyCommand objects. It uses the same command and parameter names as
 * the server proxy but a different command type. After Invoke returns, SetLockDownTo reloads
 * EBSRemotingAuthorizer and UpdateIsEnabledOnRegisteredInstances reloads PrineRexEBSAddInServer.
 * SetInstance must run before GetInstance(), and GetInstance(ICommandInvoker) returns an instance
 * that is not stored.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.EBS
{
	[Serializable]
	public class RemoteEBSAddInServerProxy : CommandService
	{
	   private static RemoteEBSAddInServerProxy StaticInstance;

       public static RemoteEBSAddInServerProxy GetInstance()
        {
            return GetInstance(false);
        }

	    /// <summary>
	    /// Locks on the type, like SetInstance. With true it returns null instead of throwing when
	    /// nothing has been set.
	    /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static RemoteEBSAddInServerProxy GetInstance(bool dontCauseException)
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

        public static RemoteEBSAddInServerProxy GetInstance( ICommandInvoker commandInvoker )
        {
            return new RemoteEBSAddInServerProxy(commandInvoker);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetInstance( ICommandInvoker commandInvoker)
        {

            // Each call replaces the stored instance, and callers already holding the previous one
            // keep it.
            StaticInstance = new RemoteEBSAddInServerProxy(commandInvoker); 
            
        }

        private RemoteEBSAddInServerProxy( ICommandInvoker commandInvoker) : base(commandInvoker)
		{
		}



        public void SetLockDownTo(bool restrictToWhiteListedAddresses)
        {
            ParameterizedEBSAddInServerProxyCommand command = new ParameterizedEBSAddInServerProxyCommand("SetLockDownTo", new CommandParameter("restrictToWhiteListedAddresses", restrictToWhiteListedAddresses ) );
            // The cast expects Invoke to hand back a ParameterizedEBSAddInServerProxyCommand; any
            // other type throws InvalidCastException before the reload.
            command = (ParameterizedEBSAddInServerProxyCommand)this.Invoke(command);
            EBSRemotingAuthorizer.Instance.ReloadSettings();
        }

        public void UpdateIsEnabledOnRegisteredInstances( EBSServerInstance[] instances)
        {
            ParameterizedEBSAddInServerProxyCommand command =
                new ParameterizedEBSAddInServerProxyCommand("UpdateIsEnabledOnRegisteredInstances",
                                                            new CommandParameter("instances", instances));
            command = (ParameterizedEBSAddInServerProxyCommand)this.Invoke(command);
            // The local PrineRexEBSAddInServer is reloaded, and only when Invoke returned without
            // throwing.
            PrineRexEBSAddInServer.Instance.ReloadSettings();

        }
    }

}
