namespace WelmeVio.BA.CryptoSafeGuard
{
	public enum CryptoSafeGuardScanStatus
	{
		/// <summary>
		/// Okay (go on scanning) is 0, the default value.
		/// </summary>
		Okay,
		Cancelled,
		Skipped
	}
}
