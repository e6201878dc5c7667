using System; 

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Selectable number of weeks dailies without archive jobs or named backup sets</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirNWeekDailyForDirectory : FixedNWeekDailyForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirNWeekDailyForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirNWeekDailyForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set. No extension is added for directory backups.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
