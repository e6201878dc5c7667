/*
 * Keeps the localizable activity names shown while a standalone Exmerge job runs. The static
 * constructor loads any localized overrides the first time the class is used, replacing these
 * defaults.
 */
using System;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[SettingContext("Activity descriptions, displayed in the monitor when running a standalone exmerge job","MC_tm_mo_exchrun.jpg")]
	[IgnoreLocalizedSettings]
	public class ExmergeEngineSteps
	{
		[LocalizedSetting] public static string CheckDestination = "Check export destination";
		
		/// <summary>
		/// Entries marked with LocalizedSettingVerification(1) each contain a single {0}
		/// placeholder, unlike the plain entries.
		/// </summary>
		[LocalizedSettingVerification(1)]
		[LocalizedSetting] public static string ExportingEmails = "Export emails from {0}";

		[LocalizedSetting] public static string BuildingMailboxList = "Build mailbox list";

		[LocalizedSettingVerification(1)]
        [LocalizedSetting] public static string PerformingExmerge = "Export mailboxes ({0})";
		
		[LocalizedSettingVerification(1)]
		[LocalizedSetting] public static string Performing2Exmerge = "Export other items ({0})";
		
		static ExmergeEngineSteps()
		{
			LocalizedSettings.Load(typeof(ExmergeEngineSteps));
		}
	}
}
