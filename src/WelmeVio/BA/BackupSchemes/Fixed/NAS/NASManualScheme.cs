using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	/** <summary>Manual backup scheme that customises scheduled backups into manual ones for use with Network Drive</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	[SettingContext("Defaults for running a manual NAS backup")]
	public class NASManualScheme : ManualBackupScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public NASManualScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(false, engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public NASManualScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static NASManualScheme()
		{
			// Loads this class's localised settings once, before first use.
			LocalizedSettings.Load(typeof(NASManualScheme));
		}

		#endregion

		/// <summary>Customise the backup instance depending on the type of desination</summary>
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			// Manual NAS runs only fix the destination. The path entered for the run is kept
			// unchanged.
			si.LinkedGenericMedium = new NASLocation();
		}

		/// <summary>Backup path explanation</summary>
		public override string BackupPathDescription { get { return lsDefaultBackupPath; } }

		/// <summary>Label description</summary>
		public override string MediaLabelDescription { get { return lsDefaultMediaLabel; } }

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
