/*
 * Standard sender-plus-arguments handler carrying WaitingForReturnEventArgs.
 */
namespace WelmeVio.Commands
{
    public delegate void WaitingForReturnEventHandler(object sender, WaitingForReturnEventArgs e);
}
