using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Manual backup scheme that customises scheduled backups into manual ones for use with a Local Directory</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	[SettingContext("Defaults for running a manual Local Dir backup")]
	public class LocalDirManualScheme : ManualBackupScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirManualScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(false, engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirManualScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static LocalDirManualScheme()
		{
			// Loads this class's localised settings once, the first time the type is used, before
			// any instance exists.
			LocalizedSettings.Load(typeof(LocalDirManualScheme));
		}

		#endregion

		/// <summary>Customise the backup instance depending on the type of desination</summary>
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			// Manual runs use CustomiseBackupInstance rather than the schedule hook. Only the
			// destination is set here, so the path entered by the user is kept unchanged.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
		}

		/// <summary>Backup path explanation</summary>
		public override string BackupPathDescription { get { return lsDefaultBackupPath; } }

		/// <summary>Label description</summary>
		public override string MediaLabelDescription { get { return lsDefaultMediaLabel; } }

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
