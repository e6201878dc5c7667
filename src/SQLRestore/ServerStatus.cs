/*
 * Enumerates five server states; Checking is declared first, so it is the default value zero.
 */
namespace SQLRestore
{
    [WelmeVio.Globalization.LocalizedSetting]
    public enum ServerStatus
    {
        Checking,
        Starting,
        Running,
        Stopped,
        Damaged
    }

}
