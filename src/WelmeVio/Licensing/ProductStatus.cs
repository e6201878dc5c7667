using System;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// A product's licence state; Product.IsAvailable tests it as flags.
	/// </summary>
	[Flags]
	public enum ProductStatus
	{
		None = 0,
		NoWarning = 1,
		InWarningPeriod = 2,
		Expired = 4,
		InTrialAndAvailableWarning = 8
	}
}
