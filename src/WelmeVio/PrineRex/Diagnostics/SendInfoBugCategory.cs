using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Diagnostics
{
	[LocalizedSetting]
	[SettingContext("Kind of bug that is being reported", "mc_sup_bug.jpg")]
	public enum SendInfoBugCategory
	{
		[Description("Backup")]
		Backup,
		[Description("Restore")]
		Restore,
		[Description("User interface")]
		UserInterface,
		[Description("No category")]
		NoCategoryBug
	}
}
