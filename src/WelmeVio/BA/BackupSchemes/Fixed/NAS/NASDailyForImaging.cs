using System; 
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	/** <summary>Custom and Daily with locked backup sets</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class NASDailyForImaging : FixedBasic, INASSchemeForImaging
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public NASDailyForImaging(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public NASDailyForImaging(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static NASDailyForImaging()
		{
			// Loads the localised display strings for this plan once, when the type is first used.
			LocalizedSettings.Load(typeof(NASDailyForImaging));
		}

		#endregion

		#region - Localized fields -

		/// <summary>
		/// The initial value is the fallback when no localised name is loaded.
		/// </summary>
		[LocalizedSetting]
		static string lsName = "Single daily";

		[LocalizedSetting]
		static string lsDescription = "Stores only one backup at a time, updated daily.";

		/// <summary>
		/// Only one backup is kept at a time, so the text warns against using this plan for primary
		/// jobs.
		/// </summary>
		[LocalizedSetting]
		static string lsRecommendedFor = "Not recommended for primary backup jobs.  Keeps only the most recent backup.";

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each schedule instance writes to a NAS location.
			si.LinkedGenericMedium = new NASLocation();
			// The path is always the backup label, so the user cannot choose one. This matches
			// both AllowCustomiseBackupPath and UseBackupPath returning false.
			si.BackupPath = si.BackupLabel;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }

		/// <summary>Return the settings control</summary>
		public override Control UI_GetViewControl()
		{
			// Passes true to the daily imaging panel. The local and DC variants pass false.
			return new WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedDailyForImaging(true);
		}

		/// <summary>Does this scheme require you to use a Backup Path rather than customer label</summary>
		public bool UseBackupPath { get { return false; } }

		/// <summary>Recommended for</summary>
		public override string UI_RecommendedFor { get { return lsRecommendedFor; } }

		/// <summary>Name of the scheme</summary>
		public override string UI_Name { get { return lsName; } }

		/// <summary>Brief Description</summary>
		public override string UI_BriefDescription { get { return lsDescription; } }
	}
}
