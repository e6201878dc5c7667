/*
 * Lets the client side ask for registration or deregistration by name. Each call builds a
 * parameterless ParameterizedEBSAddInClientCommand and passes it to the inherited Invoke. It then
 * reads a bool from the returned command and makes EBSRemotingAuthorizer and
 * PrineRexEBSAddInClient reload their settings. SetInstance must install the shared instance
 * before GetInstance() is called, while GetInstance(ICommandInvoker) builds a separate instance
 * that is never stored.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.EBS
{
	[Serializable]
	public class PrineRexEBSAddInClientProxy : CommandService
	{
	   /// <summary>
	   /// Shared by GetInstance and SetInstance; it stays null until SetInstance has run.
	   /// </summary>
	   private static PrineRexEBSAddInClientProxy StaticInstance;

       public static PrineRexEBSAddInClientProxy GetInstance()
        {
            return GetInstance(false);
        }

	    /// <summary>
	    /// Synchronized on a static method locks on the type, so this read cannot interleave with
	    /// SetInstance. Passing true turns the missing-instance case into a null return instead of
	    /// an InvalidOperationException.
	    /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static PrineRexEBSAddInClientProxy GetInstance(bool dontCauseException)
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

        public static PrineRexEBSAddInClientProxy GetInstance( ICommandInvoker commandInvoker )
        {
            return new PrineRexEBSAddInClientProxy(commandInvoker);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetInstance( ICommandInvoker commandInvoker)
        {

            // Each call replaces the stored instance, and callers already holding the previous one
            // keep it.
            StaticInstance = new PrineRexEBSAddInClientProxy(commandInvoker); 
            
        }

        private PrineRexEBSAddInClientProxy( ICommandInvoker commandInvoker) : base(commandInvoker)
		{
		}

        public bool RegisterWithServer()
        {
            ParameterizedEBSAddInClientCommand command = new ParameterizedEBSAddInClientCommand("RegisterWithServer");
            command = (ParameterizedEBSAddInClientCommand)this.Invoke(command);
            // Unboxing throws if the returned command carries null or a non-bool value, and then
            // neither reload below runs.
            bool returnValue = (bool)command.ReturnValue;

            // The reloads run only after Invoke has returned and the result has been read.
            EBSRemotingAuthorizer.Instance.ReloadSettings();
            PrineRexEBSAddInClient.Instance.ReloadSettings();
            
            return returnValue;
        }

        public bool DeregisterWithServer()
        {
            ParameterizedEBSAddInClientCommand command = new ParameterizedEBSAddInClientCommand("DeregisterWithServer");
            command = (ParameterizedEBSAddInClientCommand)this.Invoke(command);
            bool returnValue = (bool)command.ReturnValue;
            EBSRemotingAuthorizer.Instance.ReloadSettings();
            PrineRexEBSAddInClient.Instance.ReloadSettings();
            return returnValue;
        }
    }

}
