/*
 * Event delegate taking SubscriptionEventArgs, whose handlers return a bool to the raiser.
 */
using WelmeVio.Settings;
using WelmeVio.Security.Cryptography;

namespace WelmeVio.Activities
{
	public delegate bool SubscriptionEventHandler(object sender, SubscriptionEventArgs args);
}
