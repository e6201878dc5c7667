/*
 * Delegate types for daemon connection-error and content-updated events, each with its own args
 * type.
 */
namespace WelmeVio.BA.Daemons.Core
{
    public delegate void BADaemonConnectionErrorEventHandler(object sender, BADaemonConnectionErrorEventArgs e);

    public delegate void ContentUpdatedEventHandler(object sender, ContentUpdatedEventArgs e);
}
