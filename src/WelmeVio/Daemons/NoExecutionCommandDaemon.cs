/*
 * Singleton daemon named "noexecution", created lazily on first access to Instance and shared
 * afterwards. Run only defers to the base CommandDaemon.
 */
using WelmeVio.Commands;
using System;

namespace WelmeVio.Daemons
{
    [Serializable]
    public class NoExecutionCommandDaemon : CommandDaemon
    {
        private static NoExecutionCommandDaemon instance;

        public static NoExecutionCommandDaemon Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NoExecutionCommandDaemon();
                }

                return instance;
            }
        }

        private NoExecutionCommandDaemon()
            : base("noexecution")
        {
        }

        protected override void Run()
        {
            base.Run();
        }

        public override ICommandAsyncResult Request(ICommand command, AsyncCallback asyncCallback, Object asyncState)
        {
            throw new NotImplementedException("not entirely sure this NoExeuctionCommandDaemon is implemented correctly... will the FakedCommandAsyncResult work? what about asyncCallback?");
        }
    }
}
