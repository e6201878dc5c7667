using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	/** <summary>Custom and Daily without archive jobs or named backup sets, but file naming designed for file based backups USING NAS</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class NASImagingCustomDailyScheme : FixedCustomDailyScheme, INASSchemeForImaging
	{
		#region - Contructors -
		
		/// <summary>Constructor</summary>
		public NASImagingCustomDailyScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public NASImagingCustomDailyScheme(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each schedule instance writes to a NAS location.
			si.LinkedGenericMedium = new NASLocation();
			// The path is replaced by the backup label even though AllowCustomiseBackupPath
			// returns true, so a path the user enters does not survive this call.
			si.BackupPath = si.BackupLabel;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }

		/// <summary>Does this scheme require you to use a Backup Path rather than customer label</summary>
		public bool UseBackupPath { get { return true; } }

		/// <summary>The file name that backups will be saved with</summary>
		[Setting]
		protected string backupFilename;
		/// <summary>
		/// The stored name is kept untranslated. Reads pass through RequestTranslate, so the value
		/// read back may differ from the value set.
		/// </summary>
		public string BackupFilename
		{
			get { return RequestTranslate(backupFilename); }
			set { backupFilename = value; }
		}

		/// <summary>Does this scheme let you modify the file name?</summary>
		public bool AllowFileNaming { get { return false; } }
	}
}
