/*
 * Handler receiving the Command that is passed with a request notification.
 */
namespace WelmeVio.Commands
{
    public delegate void RequestCommandEventHandler(Command command);
}
