/*
 * Sets the handler signature for events that pass a sender and SourceUnavailableEventArgs.
 */
namespace WelmeVio.BA.Restore.Sources
{
    public delegate void SourceUnavailableEventHandler(object sender, SourceUnavailableEventArgs args);
}
