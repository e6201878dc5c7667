using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;
using System.Windows.Forms;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	/** <summary>Custom and Daily without archive jobs or named backup sets designed for Imaging</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class NASBasicForImaging : FixedBasic, INASSchemeForImaging
	{
		#region - Contructors -
		
		/// <summary>Constructor</summary>
		public NASBasicForImaging(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public NASBasicForImaging(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static NASBasicForImaging()
		{
			// Loads this class's localised settings once, when the type is first used.
			LocalizedSettings.Load(typeof(NASBasicForImaging));
		}

		#endregion

		#region - Localized fields -

		/// <summary>
		/// The initial value is used when no localised value is loaded.
		/// </summary>
		[LocalizedSetting]
		static string lsName = "One week daily";

		[LocalizedSetting]
		static string lsDescription = "Stores one weeks worth of daily backups";

		[LocalizedSetting]
		static string lsRecommendedFor = "Keeps one week of backups.";

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Only the NAS destination is set. The user-entered path is kept with no extension
			// appended, unlike the local file-based plans.
			si.LinkedGenericMedium = new NASLocation();
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }

		/// <summary>Does this scheme require you to use a Backup Path rather than customer label</summary>
		public bool UseBackupPath { get { return true; } }

		/// <summary>Return the settings control</summary>
		public override Control UI_GetViewControl()
		{
			// This plan shows the basic settings panel, not the daily imaging panel used by the
			// other NAS imaging plans.
			return new WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedBasic();
		}

		/// <summary>Recommended for</summary>
		public override string UI_RecommendedFor { get { return lsRecommendedFor; } }

		/// <summary>Name of the scheme</summary>
		public override string UI_Name { get { return lsName; } }

		/// <summary>Brief Description</summary>
		public override string UI_BriefDescription { get { return lsDescription; } }
	}
}
