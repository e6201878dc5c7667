

/*
 * Delegate for events that carry InstallUIEventArgs from a sender.
 */
namespace WelmeVio.Setup {
public delegate void InstallUIEventHandler(object sender, InstallUIEventArgs args);
}
