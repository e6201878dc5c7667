using WelmeVio.Preferences;

namespace WelmeVio.BA
{
	/// <summary>
	/// Facts about the installed product that its web queries send.
	/// </summary>
	public static class CoreInfo
	{
		/// <summary>The installed product's version number.</summary>
		public static string GetVersion()
		{
			return BasicPreferences.GetInstance().VersionNumber;
		}
	}
}
