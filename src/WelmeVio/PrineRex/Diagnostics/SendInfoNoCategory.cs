/*
 * Single-value category meaning no feedback, localized like the other send-info categories.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Diagnostics
{
	[SettingContext("None, as in \"no feedback\"", "")]
	[LocalizedSetting]
	public enum SendInfoNoCategory
	{
		[Description("None")]
		None
	}
}
