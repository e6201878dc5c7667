/*
 * Handler taking a Command, the same shape as RequestCommandEventHandler.
 */
namespace WelmeVio.Commands
{
    public delegate void CopyOfRequestCommandEventHandler(Command command);
}
