/*
 * Standard sender-plus-arguments handler carrying LineReceivedEventArgs.
 */
namespace WelmeVio.IO
{
    public delegate void LineReceivedEventHandler(object sender, LineReceivedEventArgs args);
}
