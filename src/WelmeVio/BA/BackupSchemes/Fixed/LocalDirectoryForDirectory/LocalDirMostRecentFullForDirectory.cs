using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Selectable Custom, Daily, Weekly, Monthly, Quarterly and Yearly incremental backups adhereing to a most recent full backup rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirMostRecentFullForDirectory : FixedMostRecentFullForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirMostRecentFullForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirMostRecentFullForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set. The directory paths of the most-recent-full rotation
			// come from the base plan.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
