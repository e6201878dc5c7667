using System; 

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Selectable Custom, Daily, Weekly, Monthly, Quarterly and Yearly incremental backups adhereing to a professional archive rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirProfessionalForDirectory : FixedProfessionalForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirProfessionalForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirProfessionalForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set. The professional rotation's directory paths are kept as
			// produced by the base plan.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
