/*
 * Command bound to a settable CommandDaemon that reports whether execution is necessary.
 */
using WelmeVio.Commands;

namespace WelmeVio.Daemons
{
    public interface IDaemonCommand
    {
        CommandDaemon CommandDaemon { get; set; }
        bool IsExecuteNecessary { get; }
    }
}
