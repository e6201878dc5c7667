/*
 * Points scheduled directory backups at a local directory. Its one override gives each schedule
 * instance a new LocalDirectoryLocation and leaves BackupPath as the base class set it, unlike the
 * file-based local directory schemes here, which append the engine's backup file extension.
 */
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
	/** <summary>Fixed None designed for running backups</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirBasicForDirectory : FixedBasicForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirBasicForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirBasicForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// A new location object is made on every call, so no two schedule instances share one.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
