/*
 * Declares the contract a custom build fills in: branding and support strings, three images
 * wrapped in Maybe, a culture string with a HaveCulture flag, and separate visibility settings for
 * unlicensed core and add-on features.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
	/// <summary>
	/// With no explicit values, Show, Disable and Hide get the underlying values 0, 1 and 2, so
	/// reordering these members changes any stored numbers.
	/// </summary>
	public enum FeatureAvailability
	{
		Show,
		Disable,
		Hide
	}

	public interface ICustomBuild
	{
		string						Name						{ get; }
		string						SplashURI					{ get; }
		string						SupportCompany				{ get; }
		string						PurchaseLink				{ get; }
		string						SupportEmailAddress			{ get; }
		string						SupportEmailDescription		{ get; }
		Maybe<Image>				SubSplashImage				{ get; }
		Maybe<Image>				MainLogo					{ get; }
		Maybe<Image>				RestoreConsoleSlpashImage	{ get; }
		string						Culture						{ get; }
		bool						HaveCulture					{ get; }
		FeatureAvailability			UnlicensedCoreFeaturesHandling	{ get; }
		FeatureAvailability			UnlicensedAddOnFeaturesHandling	{ get; }
	}
}
