using WelmeVio.Globalization;

namespace WelmeVio.BA.Licensing {
	[LocalizedSetting]
	public enum BAProductType {
		/// <summary>
		/// PrineRex is ordinal 0, so it is the default product type.
		/// </summary>
		PrineRex,
		OpenFiles,
		SQL,
		ExchangeMailbox,
		/// <summary>
		/// Only the members with a Description attribute get a localized name of their own.
		/// </summary>
		[Description("Evaluation")]
		Trial,
		[Description("PrineRex for Rsync")]
		RSync,
		[Description("PrineRex for Zip-to-Tape")]
		ZipToTape,
		[Description("PrineRex Hyper-V Granular Restore Add-on")]
		HyperVRestoreConsole,
		[Description("Exchange Granular Add-On")]
		ExchangeGranularAddOn,
		[Description("MultiSite Manager")]
		MultiSiteManager,
	}
}
