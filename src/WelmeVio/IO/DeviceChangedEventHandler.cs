/*
 * Standard sender-plus-arguments handler carrying DeviceChangedEventArgs.
 */
namespace WelmeVio.IO
{
    public delegate void DeviceChangedEventHandler(object sender, DeviceChangedEventArgs e);
}
