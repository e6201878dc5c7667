using System;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// A licence held for a product: what it grants, for which product suite, until when.
	/// </summary>
	public interface ILicenseCode
	{
		bool IsExpired { get; }
		bool IsWarningPeriod { get; }
		int NumDaysLeft { get; }
		DateTime ExpirationDateTime { get; }
		uint Capabilities { get; }
		ProductSuite ProductSuite { get; }
		bool HasCapability(ProductSuite productSuite, uint capability);
	}
}
