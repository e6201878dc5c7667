/*
 * Executing it does nothing; only the round trip to the daemon matters.
 */
using System;

namespace WelmeVio.BA.Daemons.Core.Commands {
    [Serializable]
    public class CheckIsAliveCommand : BADaemonCommand {
        public CheckIsAliveCommand() { }
        protected override void Execute() {}
    }
}
