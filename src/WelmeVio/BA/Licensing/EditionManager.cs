using WelmeVio.Custom;
using WelmeVio.Globalization;
using WelmeVio.Software;

namespace WelmeVio.BA
{
	/// <summary>
	/// Which edition this installation runs as, from the installed software and the build: the
	/// classic edition has no edition name; the desktop and working-from-home editions are
	/// alternate editions whose features the build decides.
	/// </summary>
	public static class EditionManager
	{
		[LocalizedSetting]
		private static string lsBackupCareSubscription = "BackupCare subscription";

		static EditionManager()
		{
			LocalizedSettings.Load(typeof(EditionManager));
		}

		public static bool IsWorkingFromHome
		{
			get { return Software.Software.Instance is PrineRexWorkingFromHomeSoftware; }
		}

		/// <summary>
		/// The working-from-home rules apply only where the build applies that edition.
		/// </summary>
		public static bool ActAsWorkingFromHome
		{
			get { return IsWorkingFromHome && CustomBuild.Instance.ApplyWorkingFromHomeEdition; }
		}

		public static bool IsAlternateEdition
		{
			get { return !string.IsNullOrEmpty(Software.Software.Instance.Edition); }
		}

		public static bool ActAsSpecificEdition
		{
			get { return IsAlternateEdition; }
		}

		/// <summary>
		/// Network paths can be chosen outside the alternate editions, and in them where the build
		/// keeps remote functions.
		/// </summary>
		public static bool NetworkSelectionsEnabled
		{
			get { return !IsAlternateEdition || CustomBuild.Instance.IsRemoteEnabledInDesktopEdition; }
		}

		/// <summary>
		/// Application (VSS writer) selections belong to the server editions.
		/// </summary>
		public static bool VssEnabled
		{
			get { return !IsAlternateEdition; }
		}

		public static bool IsWebDAVEnabled
		{
			get { return !IsAlternateEdition || CustomBuild.Instance.IsWebDAVEnabledInDesktopEdition; }
		}

		public static string BackupCareSubscriptionDescription
		{
			get { return lsBackupCareSubscription; }
		}
	}
}
