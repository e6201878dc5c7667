/*
 * Async result tied to the thread that runs a command, able to stop that thread and record a
 * timeout on the command.
 */
using System;
using System.Threading;

namespace WelmeVio.Commands
{

    /// <summary>
    /// Summary description for DelegateCommandAsyncResult.
    /// </summary>
    [Serializable]
    public class DelegateCommandAsyncResult : CommandAsyncResult
    {
        private Thread thread;

        public DelegateCommandAsyncResult(Command asyncCommand, Thread thread, object asyncState)
            : base(asyncCommand, asyncState)
        {
            this.thread = thread;
        }

        public void SetTimedOut()
        {
            // Any exception from Abort is swallowed, so the timeout is still recorded on the
            // command even if the thread cannot be aborted.
            try { thread.Abort(); } catch {}
            AsyncCommand.SetCommandException(new TimeoutException(String.Format("Command '{0}' timed out internally and has been killed.", this.AsyncCommand)));
        }
    }
}
