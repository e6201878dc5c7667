/*
 * Sets the handler signature for events that pass a sender and CheckFailedEventArgs.
 */
namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
    public delegate void CheckFailedEventHandler(object sender, CheckFailedEventArgs args);
}
