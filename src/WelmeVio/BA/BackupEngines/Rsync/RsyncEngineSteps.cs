/*
 * Holds the localizable display names for each rsync engine step. The static constructor passes
 * the type to LocalizedSettings.Load before any step name is first read. BackupVolume is a format
 * string with a single placeholder, which its verification attribute checks with the count 1.
 */
using System;

using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	[Serializable]
	public class RsyncEngineSteps
	{
		[LocalizedSetting]
		public static string FindLinkDest = "Find basis directory";

		[LocalizedSetting]
		public static string CreateDestinationDirectory = "Prepare destination directory";
		
		[LocalizedSetting]
		public static string VSS = "Perform VSS snapshot";

		[LocalizedSetting]
		public static string ExchangeConsistencyCheck = "Perform Exchange consistency check";
		
		[LocalizedSetting]
		public static string VSSMetadata = "Back up VSS metadata";

		[LocalizedSetting]
		public static string BackupFileCatalogue = "Back up file catalogue";

		[LocalizedSetting]
		[ LocalizedSettingVerification( 1 ) ]
		public static string BackupVolume = "Back up volume {0}";

		[LocalizedSetting]
		public static string CacheStartupCheck = "Check previous backups";

		static RsyncEngineSteps()
		{
			WelmeVio.Globalization.LocalizedSettings.Load( typeof( RsyncEngineSteps ) );
		}
	}
}
