/*
 * Singleton daemon named "immediate" whose Request does not queue anything. It wraps the command
 * in a CallbackCommand and invokes it straight away on the calling thread. The async result it
 * hands back refers to that already-started invocation.
 */
using WelmeVio.Commands;
using System;

namespace WelmeVio.Daemons
{
    [Serializable]
    public class ImmediateExecutionCommandDaemon : CommandDaemon
    {
        /// <summary>
        /// Created lazily on the first Instance access and shared from then on.
        /// </summary>
        private static ImmediateExecutionCommandDaemon instance;

        public static ImmediateExecutionCommandDaemon Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ImmediateExecutionCommandDaemon();
                }

                return instance;
            }
        }

        private ImmediateExecutionCommandDaemon()
            : base("immediate")
        {
        }

        protected override void Run()
        {
            base.Run();
        }

        public override ICommandAsyncResult Request(ICommand command, AsyncCallback asyncCallback, Object asyncState)
        {
            var c = new CallbackCommand(command, asyncCallback, asyncState);

            // The async result is captured before Invoke so the caller gets the same object the
            // callback command completes.
            var result = c.AsyncResult;
            c.Invoke();

            return result;
        }
    }
}
