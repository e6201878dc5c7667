/*
 * Callback signature that receives the ICommandAsyncResult of a command run asynchronously.
 */
namespace WelmeVio.Commands
{
    public delegate void CommandAsyncCallback(ICommandAsyncResult result);
}
