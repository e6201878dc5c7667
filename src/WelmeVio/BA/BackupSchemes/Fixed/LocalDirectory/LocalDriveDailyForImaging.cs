using System; 
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Custom and Daily with locked backup sets</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDriveDailyForImaging : FixedBasic, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDriveDailyForImaging(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDriveDailyForImaging(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static LocalDriveDailyForImaging()
		{
			// Loads the localised values for lsName, lsDescription and lsRecommendedFor. These are
			// also used by LocalDirCustomDailyImagingScheme.
			LocalizedSettings.Load(typeof(LocalDriveDailyForImaging));
		}

		#endregion

		#region - Localized fields -

		/// <summary>
		/// The initial value is the fallback when no localised value is loaded for the current
		/// culture.
		/// </summary>
		[LocalizedSetting]
		static string lsName = "Daily";

		[LocalizedSetting]
		static string lsDescription = "Daily backups";

		[LocalizedSetting]
		static string lsRecommendedFor = "Recommended for most organizations";

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each schedule instance writes to a local directory.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The image path always equals the backup label, so a path entered by the user would
			// be overwritten. This matches AllowCustomiseBackupPath returning false.
			si.BackupPath = si.BackupLabel;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }

		/// <summary>Return the settings control</summary>
		public override Control UI_GetViewControl()
		{
			// The constructor argument is false here. The NAS daily imaging plan passes true to
			// the same control, so the panel differs by destination.
			return new WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedDailyForImaging(false);
		}

		/// <summary>Recommended for</summary>
		public override string UI_RecommendedFor { get { return lsRecommendedFor; } }

		/// <summary>Name of the scheme</summary>
		public override string UI_Name { get { return lsName; } }

		/// <summary>Brief Description</summary>
		public override string UI_BriefDescription { get { return lsDescription; } }
	}
}
