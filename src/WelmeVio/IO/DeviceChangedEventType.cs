/*
 * Kinds of device-change events, with All as value zero.
 */
namespace WelmeVio.IO
{
    public enum DeviceChangedEventType
    {
        All,
        ConfigurationChanged,
        DeviceArrival,
        DeviceRemoval,
        Docking
    }
}
