/*
 * Delegate for handlers given the sender and an ActivityTreeChangedEventArgs, as raised by the
 * remote wrappers.
 */
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	public delegate void ActivityTreeChangedEventHandler(object sender, ActivityTreeChangedEventArgs e);
}
