/*
 * Delegate that returns a CommandDaemon when invoked.
 */
namespace WelmeVio.Daemons
{
    public delegate CommandDaemon GetCommandDaemonAction();
}
