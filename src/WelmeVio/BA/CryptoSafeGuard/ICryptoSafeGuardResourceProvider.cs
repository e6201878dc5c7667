/*
 * Supplies the base SMS texts for blocked and warning CryptoSafeGuard alerts.
 */
namespace WelmeVio.BA.CryptoSafeGuard
{
	public interface ICryptoSafeGuardResourceProvider
	{
		string SmsBaseMessageBlocked { get; }
		string SmsBaseMessageWarning { get; }
	}
}
