#region Using Directives

using System; 

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Custom and Daily without locked backup sets designed for Imaging</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirCustomDailyImagingScheme : FixedCustomDailyScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirCustomDailyImagingScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirCustomDailyImagingScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static LocalDirCustomDailyImagingScheme()
		{
			// Loads the localised settings declared on LocalDriveDailyForImaging, not on this
			// class. This class declares no localised fields of its own.
			LocalizedSettings.Load(typeof(LocalDriveDailyForImaging));
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Every schedule instance of this plan writes to a local directory. The medium is set
			// on each call, so any medium already on the instance is replaced.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The path is taken from the backup label, dropping any path already on the instance.
			// This is why AllowCustomiseBackupPath returns false: a path entered by the user would
			// be overwritten here.
			si.BackupPath = si.BackupLabel;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }
	}
}
