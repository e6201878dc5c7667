/*
 * Display modes are bit sets: each mode adds its own bit to a base bit, Available (0x01),
 * WarningMessage (0x02) or Hidden (0x04), so NotPartOfProduct is 0x0C and passes a Hidden test.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.Licensing {
	[LocalizedSetting]
	public enum LicenseDisplayMode {
		[Description("")]
		Available = 0x01,
		[Description("")]
		WarningMessage = 0x02,
		[Description("")]
		Hidden = 0x04,
		[Description("")]
		NotPartOfProduct = 0x08 | Hidden,
		[Description("")]
		LicensedNoMessage = 0x10 | Available,
		[Description("Not available with PrineRex Desktop")]
		NotAvailableInDesktop     = 0x20 | WarningMessage,
		[Description("Requires an additional purchase")]
		RequiresAdditionalLicense = 0x40 | WarningMessage,
		/// <summary>
		/// This is 0x83 and AdditionalMonthlyCharge is 0x103, each carrying both Available and
		/// WarningMessage bits.
		/// </summary>
		[Description("Requires an additional purchase")]
		RequiresAdditionalLicenseAfterTrial = 0x0080 | Available | WarningMessage,
		[Description("Additional monthly charge")]
		AdditionalMonthlyCharge   = 0x0100 | Available | WarningMessage,
		
		[Description("Requires an additional subscription")]
		RequiresAdditionalSubscription = 0x0200 | WarningMessage,
	}
}
