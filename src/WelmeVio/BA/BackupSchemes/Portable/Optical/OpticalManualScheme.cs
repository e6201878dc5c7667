using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes;

namespace WelmeVio.BA.BackupSchemes.Portable.Optical
{
	/// <summary>
	/// OpticalManual
	/// </summary>
	[Serializable]
	[Settings.ClassSetting( Settings.ClassSectionType.ApplicationAndUserSettings )]
	[Settings.SettingContext("Defaults for running a manual optical drive backup", "")]
	public class OpticalManualScheme : ManualBackupScheme
	{
		#region localisation string
		[LocalizedSetting]
		public static string lsMediaLabel = "Disc label";
		#endregion localisation string

		#region constructors
		/// <summary>new</summary>
		public OpticalManualScheme(EngineCapabilities engineCapabilities)
			:base(true, engineCapabilities)
		{
		}

		/// <summary>deserialize</summary>
		public OpticalManualScheme(SerializationInfo info, StreamingContext context) : base(info,context){}

		static OpticalManualScheme()
		{
			LocalizedSettings.Load(typeof(OpticalManualScheme));
		}
		#endregion constructors

		#region methods
		//
		// 3 methods that control how the controls behave:
		//
		// - AllowCustomiseBackupPath	is false for archive drive file based because they have to use the disc label as the directory name
		// - BackupPathDescription		is the "Backup Path" word with a bit of an explanation of how it gets customised
		// - MediaLabelDescription		is only used for archive drive so that the user can hit the "advanced" button and specify the label from his end
		//
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			OpticalDisc dest =  new OpticalDisc(mediumLabel);
			// The cache is cleared because the disc label is only known once the backup has been
			// attempted.
			dest.SetCache(null); // not cached because the label is unknown until after backup is attempted
			dest.IsArchive = true; // this is for archiving
			// The disc type is unknown here, so it is marked as an archive and as write-once.
			dest.IsWriteOnce = true; // we don't know if it's write-once or not
			dest.IsOnsite = false;
			// Both location flags are cleared, so a manual disc counts as neither onsite nor
			// offsite.
			dest.IsOffsite = false; // only one enum value can be set per backup
			si.LinkedGenericMedium = dest;
		}
		public override String BackupPathDescription{get{return ManualBackupScheme.lsDefaultBackupPath;}}
		public override String MediaLabelDescription{get{return OpticalManualScheme.lsMediaLabel;}}
		/// <summary>
		/// Manual backups allow a custom path, unlike the scheduled optical schemes, which return
		/// false.
		/// </summary>
		public override bool AllowCustomiseBackupPath{get{return true;}}
		#endregion methods
	}
}
