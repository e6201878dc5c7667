/*
 * Parameterless void handler, for execution notifications without event data.
 */
namespace WelmeVio.Commands
{
    public delegate void ExecuteEventHandler();
}
