/*
 * Delegate for handlers that receive the sender and an ActivitiesChangedEventArgs.
 */
using WelmeVio.Settings;
using WelmeVio.Security.Cryptography;

namespace WelmeVio.Activities
{
	public delegate void ActivitiesChangedEventHandler(object sender, ActivitiesChangedEventArgs e);
}
