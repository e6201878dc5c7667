/*
 * Categories a user can pick when sending feedback, each with a display description, localized as
 * a setting with context text and an image.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Diagnostics
{
	[LocalizedSetting]
	[SettingContext("Type of feedback that is being reported", "mc_sup_feed.jpg")]
	public enum SendInfoFeedbackCategory
	{
		[Description("I like...")]
		Like,
		[Description("I have a suggestion...")]
		Suggestion,
		[Description("I don't like...")]
		DontLike,
		[Description("This could be done better...")]
		NotHappy,
		[Description("No category")]
		NoCategoryFeedback
	}
}
