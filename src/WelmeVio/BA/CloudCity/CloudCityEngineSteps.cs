/*
 * Holds the display names of the cloud backup steps and of the cloud activity as English defaults
 * marked for localization. The static constructor hands the type to LocalizedSettings.Load, and
 * because the class declares one, that call runs after the field initializers and before any field
 * is first read.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.CloudCity
{
	internal static class CloudCityEngineSteps
	{
		[LocalizedSetting]
		public static string CheckDestination = "Check destination";

		[LocalizedSetting]
		public static string PrepareDestination = "Prepare destination container";

		[LocalizedSetting]
		public static string VSS = "Perform VSS snapshot";

		[LocalizedSetting]
		public static string ExchangeConsistencyCheck = "Perform Exchange consistency check";

		[LocalizedSetting]
		public static string BackupMetadataFiles = "Back up metadata files";

		[LocalizedSetting]
		public static string GenerateCatalogue = "Generate catalogue";

		[LocalizedSetting]
		public static string BackupFileCatalogue = "Back up file catalogue";

		[LocalizedSetting]
		public static string FinalizeBackup = "Finalize backup";

		[LocalizedSetting]
		public static string PerformCleanup = "Perform cleanup";

		[LocalizedSetting]
		public static string CacheStartupCheck = "Check previous backups";

		[LocalizedSetting]
		public static string SourceBackupCheck = "Check the source backup";

		#region Cloud Backup Activity strings
		/// <summary>
		/// Name and short description of the cloud backup activity itself, as opposed to its
		/// individual steps.
		/// </summary>
		[LocalizedSetting]
		internal static string lsName = "Cloud";
		[LocalizedSetting]
		internal static string lsShortDescription = "Cloud backup";
		#endregion
		static CloudCityEngineSteps()
		{
			LocalizedSettings.Load(typeof(CloudCityEngineSteps));
		}
	}
}
