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
        private DateTime lastActionTime = DateTimeEx.Now;
        private string lastCommandChecked = string.Empty;

        protected CommandDaemon(string name)
            : base(name)
        {
        }

        /// <summary>When the daemon last went round its loop or took up a command; a daemon stuck in a command stops moving it.</summary>
        public DateTime LastActionTime
        {
            get { return lastActionTime; }
        }

        /// <summary>The command the daemon took up last.</summary>
        public string LastCommandChecked
        {
            get { return lastCommandChecked; }
        }

        /// <summary>The daemon's state in words, for the log.</summary>
        public string GetStatus()
        {
            return String.Format("{0}: {1}, last action {2:u}, last command '{3}'", Name, EndLoop ? "ending" : "running", lastActionTime, lastCommandChecked);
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
            lastActionTime = DateTimeEx.Now;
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
            CallbackCommand callback = command as CallbackCommand;
            lastCommandChecked = callback != null ? callback.CommandDesc : command.GetType().Name;
            lastActionTime = DateTimeEx.Now;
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
