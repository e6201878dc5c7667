

/*
 * Delegate for events that carry SettingClassSelectedEventArgs from a sender.
 */
namespace WelmeVio.Settings {
public delegate void SettingClassSelectedEventHandler(object sender, SettingClassSelectedEventArgs e);
}
