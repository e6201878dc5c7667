using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Manual backup scheme that customises scheduled backups into manual ones for use with a Local Directory</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirManualSchemeForDirectory : FixedManualForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirManualSchemeForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirManualSchemeForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the backup instance depending on the type of desination</summary>
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			// Manual directory runs only fix the destination. The path entered for the run is kept
			// as it is.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}
	}
}
