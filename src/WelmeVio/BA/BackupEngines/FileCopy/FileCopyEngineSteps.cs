/*
 * Holds the localized step names for a File Copy run; the static constructor loads them via
 * LocalizedSettings before any field is first read, and BackupVolume is a format string taking one
 * argument.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// The Steps for running the File Copy engine.
	/// </summary>
	[Serializable]
	public class FileCopyEngineSteps {
		[LocalizedSetting] public static string VSS = "Perform VSS snapshot";
		[LocalizedSetting] public static string ExchangeConsistencyCheck = "Perform Exchange consistency check";
		[LocalizedSetting, LocalizedSettingVerification( 1, new string[] { } )] public static string BackupVolume = "Back up {0}";
		[LocalizedSetting] public static string CacheStartupCheck = "Check previous backups";

		static FileCopyEngineSteps() {
			LocalizedSettings.Load( typeof(FileCopyEngineSteps) );
		}
	}
}
