namespace WelmeVio.BA.CryptoSafeGuard
{
	public enum CryptoSafeGuardScanStatus
	{
		/// <summary>
		/// Unknown is 0, the default value.
		/// </summary>
		Unknown,
		Cancelled,
		Skipped
	}
}
