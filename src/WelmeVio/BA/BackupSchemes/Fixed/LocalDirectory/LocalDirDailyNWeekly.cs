using System; 

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Selectable Daily and Weekly incremental backups ahdering to GFS rotation  practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirDailyNWeekly : FixedDailyNWeekly, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirDailyNWeekly(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirDailyNWeekly(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each schedule instance of the daily and weekly rotation writes to a local directory.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The engine's file extension is appended to the user-entered path, so every rotation
			// slot's file gets the engine's extension. The extension is appended on each call, not
			// checked for first.
			si.BackupPath = si.BackupPath + this.engineCapabilities.BackupFileExtension;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
