/*
 * Holds the localisable step names the monitor shows while an NTBackup job runs. The static
 * constructor assigns English defaults to each one, then asks LocalizedSettings to load
 * replacements for the type.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	[Serializable()]
	[SettingContext("Activity descriptions, shown in the monitor when running an ntbackup job", "MC_tm_mo_ntrun_w_sql.jpg")]
	public class NTBackupEngineSteps
	{
		[LocalizedSetting]
		public static string ASR;
		[LocalizedSetting]
		public static string PhaseOne;
		[LocalizedSetting]
		public static string PhaseTwo;
		[LocalizedSetting]
		public static string OpenFileCopy;
		[LocalizedSetting]
		public static string OpenFileCopyPurge;
		[LocalizedSetting]
		public static string Compress;
		[LocalizedSetting]
		public static string RSM;
		[LocalizedSetting]
		public static string Retension;
		static NTBackupEngineSteps()
		{
			NTBackupEngineSteps.ASR = "ASR backup";
			NTBackupEngineSteps.PhaseOne = "Phase one backup";
			NTBackupEngineSteps.PhaseTwo = "Phase two backup";
			NTBackupEngineSteps.OpenFileCopy = "Copy open files";
			NTBackupEngineSteps.OpenFileCopyPurge = "Remove open file copies";
			NTBackupEngineSteps.Compress = "Compress backup file";
			NTBackupEngineSteps.RSM = "Prepare for tape backup";
			NTBackupEngineSteps.Retension = "Retension tape";
			// Must come after the defaults; if it ran first, the assignments above would overwrite
			// whatever it loaded.
			LocalizedSettings.Load(typeof(NTBackupEngineSteps));
		}
	}
}
