/*
 * A two-way choice, KeepNew (0) or DeleteNew (1), for protector filter handling.
 */
namespace WelmeVio.BA.CryptoSafeGuard
{
	public enum ProtectorFilterHandlingPolicy
	{
		KeepNew,
		DeleteNew
	}
}
