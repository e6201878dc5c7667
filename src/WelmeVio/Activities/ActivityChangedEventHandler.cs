/*
 * Delegate for handlers that receive the sender and an ActivityEventArgs.
 */
namespace WelmeVio.Activities
{
	public delegate void ActivityChangedEventHandler(object sender, ActivityEventArgs args);
}
