/*
 * Categories a user can pick when asking a query, each with a display description, localized as a
 * setting with context text and an image.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Diagnostics
{
	[LocalizedSetting]
	[SettingContext("Type of query that is being asked", "mc_sup_query.jpg")]
	public enum SendInfoQueryCategory
	{
		[Description("How do I?")]
		HowDoI,
		[Description("Does/will PrineRex support?")]
		DoesPrineRexSupport,
		[Description("Why is it like that?")]
		WhyIsItLikeThat,
		[Description("No category")]
		NoCategoryQuery
	}
}
