/*
 * Delegate returning a service object for a given daemon command.
 */
namespace WelmeVio.Daemons
{
    public delegate object GetServiceAction(IDaemonCommand daemonCommand);
}
