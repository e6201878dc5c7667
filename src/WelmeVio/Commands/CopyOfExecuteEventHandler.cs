/*
 * Parameterless void handler, the same shape as ExecuteEventHandler.
 */
namespace WelmeVio.Commands
{
    public delegate void CopyOfExecuteEventHandler();
}
