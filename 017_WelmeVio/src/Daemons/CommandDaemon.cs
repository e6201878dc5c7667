using System;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Threading;

namespace WelmeVio.Daemons
{
    /// <summary>
    /// A worker thread, named after the daemon, that runs the commands requested of it one after
    /// the other. Each request gets a result that completes when its command has run.
    /// </summary>
    [Serializable]
    public abstract class CommandDaemon : BaseWorkerThread
    {
        protected CommandDaemon(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Queues the command; the result completes with the executed command, or with the
        /// exception it threw. A daemon that has ended (or is ending) completes it at once with an
        /// InvalidOperationException, so nobody waits for a command that will never run.
        /// </summary>
        public virtual ICommandAsyncResult Request(ICommand command, AsyncCallback asyncCallback, Object asyncState)
        {
            CallbackCommand callbackCommand = new CallbackCommand(command, asyncCallback, asyncState);
            ICommandAsyncResult result = callbackCommand.AsyncResult;
            if (EndLoop)
            {
                result.Complete(new InvalidOperationException(String.Format("The daemon '{0}' is not running", Name)), true);
                return result;
            }
            base.Request((object)callbackCommand);
            return result;
        }

        public ICommandAsyncResult Request(ICommand command)
        {
            return Request(command, null, null);
        }

        /// <summary>The invoker through which other processes hand commands to this daemon.</summary>
        public virtual IRemotableCommandInvoker GetRemotableInvoker()
        {
            return new SpecificDaemonRemotableCommandInvoker(this);
        }

        protected override void OnProcessLoop(out bool exitNow)
        {
            ProcessQueue(out exitNow);
        }

        /// <summary>
        /// Runs the queued commands; a daemon overrides it to add its own regular work.
        /// </summary>
        protected virtual void ProcessQueue(out bool exitNow)
        {
            CheckRequestQueue(out exitNow);
        }

        /// <summary>Runs one command on the daemon's thread; a failure is logged and the daemon goes on.</summary>
        protected override void ProcessRequest(object request)
        {
            ICommand command = request as ICommand;
            if (command == null)
                return;
            try
            {
                command.Invoke();
            }
            catch (Exception e)
            {
                LogUnhandledException(LogCategory.ErrorRunningThread, e);
            }
        }
    }
}
