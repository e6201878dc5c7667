/*
 * Delegate for handlers that receive the sender and a ProgressEventArgs.
 */
namespace WelmeVio.Activities
{
	public delegate void ProgressEventHandler (object sender, ProgressEventArgs args);
}
