/*
 * Holds the activity names the monitor shows while a zip job runs, as static strings with English
 * defaults. The static constructor has LocalizedSettings load the fields marked LocalizedSetting
 * before any is first read.
 */
using System;

using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Zip
{
  [Serializable]
  [SettingContext("Activity descriptions, shown in the monitor when running an ntbackup job", "MC_tm_mo_ntrun_w_sql.jpg")]
  public class ZipEngineSteps
  {
    static ZipEngineSteps()
    {
      LocalizedSettings.Load(typeof(ZipEngineSteps));
    }

    [LocalizedSetting]
    public static string ZIP = "ZIP files";


    [LocalizedSetting]
    public static string RSM = "Prepare for tape backup";
    [LocalizedSetting]
    public static string Retension = "Retension tape";
    [LocalizedSetting]
    public static string VSS = "Perform VSS snapshot";
		[LocalizedSetting]
		public static string ExchangeConsistencyCheck = "Perform Exchange consistency check";
	}
}
