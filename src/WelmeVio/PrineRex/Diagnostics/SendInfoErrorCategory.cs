/*
 * Single-value category for reported exceptions, with setting context text and an image for
 * localized display.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Diagnostics
{
	[SettingContext("Level of exception that is being reported", "exception.jpg")]
	[LocalizedSetting]
	public enum SendInfoErrorCategory
	{
		[Description("Exception")]
		Exception
	}
}
