using System;

namespace WelmeVio.Commands.Remoting
{
    /// <summary>
    /// Lets a command be invoked through an invoker rather than by calling the command's own
    /// Begin/End methods.
    /// </summary>
    public interface ICommandInvoker
    {
        // THIS IS THE MATING ADAPTER TO THE NORMAL BEGIN/END INVOKE METHOD CALLS
        ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, object asyncState);
        /// <summary>
        /// Takes the result from BeginInvoke above and returns the completed command.
        /// </summary>
        ICommand            EndInvoke(ICommandAsyncResult result);
    }
}
