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
	/** <summary>Selectable Custom, Daily, Weekly, Monthly, Quarterly and Yearly incremental backups ahdering to a Intermediate rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirIntermediateForDirectory : FixedIntermediateForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirIntermediateForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirIntermediateForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set. The intermediate directory paths come from the base
			// plan unchanged.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
