using System; 

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Selectable Daily and Weekly incremental backups ahdering to GFS rotation  practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirDailyNWeeklyForDirectory : FixedDailyNWeeklyforDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirDailyNWeeklyForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirDailyNWeeklyForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set. Directory targets take no engine file extension.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
