/*
 * Outcomes of submitting a support request, each with a localized description. Success is the only
 * non-failure value. The failures separate a general error, failed compiling, oversized
 * diagnostics and a failed post.
 */
using WelmeVio.Globalization;
using System;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
	[Serializable]
	[LocalizedSetting]
	public enum SendInfoResultType
	{
		[Description("Your support request was submitted successfully")]
		Success,
		[Description("PrineRex was unable to generate and submit this support request")]
		GenericFailure,
		[Description("PrineRex was unable to compile the diagnostics")]
		FailedToCompile,
		[Description("The generated diagnostics are too large to submit through the automatic process")]
		DiagnosticsTooBig,
		[Description("PrineRex was unable to submit this support request")]
		FailedToPost
	}
}
