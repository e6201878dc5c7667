using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Selectable Custom, Daily, Weekly, Monthly, Quarterly and Yearly incremental backups adhereing to a most recent full backup rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirMostRecentFull : FixedMostRecentFull, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirMostRecentFull(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirMostRecentFull(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the destination is set here. The path keeps whatever the base plan produced,
			// with no engine extension appended, unlike most file-based local plans.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
