/*
 * Wraps another command so it can run through an async-result handshake. The constructor builds a
 * CommandAsyncResult keyed by the wrapped command's Guid, and it stores the wrapped type's name as
 * the description. Execute runs the wrapped command and then completes that result, which wakes
 * any callback or waiter.
 */
using System;

namespace WelmeVio.Commands
{
    [Serializable]
    public class CallbackCommand : Command
    {
        private ICommandAsyncResult asyncResult;
        public ICommandAsyncResult AsyncResult
        {
            get { return asyncResult; }
        }

        private string commandDesc;
        public string CommandDesc
        {
            get { return commandDesc; }
        }

        private ICommand commandToCall;

        public CallbackCommand(ICommand commandToCall, AsyncCallback asyncCallback, object asyncState)
        {
            this.commandToCall = commandToCall;
            commandDesc = commandToCall.GetType().Name;
            this.asyncResult = new CommandAsyncResult(commandToCall.Guid, asyncCallback, asyncState);
        }

        /// <summary>
        /// Either the returned command or the caught exception completes the result, always flagged
        /// as not synchronous, so a waiter is released even when the wrapped command fails.
        /// </summary>
        protected override void Execute()
        {
            try
            {
                var cmd = commandToCall.Invoke();
                this.AsyncResult.Complete(cmd, false);
            }
            catch (Exception exception)
            {
                this.AsyncResult.Complete(exception, false);
            }
        }
    }
}
