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
	/** <summary>Custom and Daily without archive jobs or named backup sets designed for file based backups USING NAS</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class NASFileBasedCustomDailyScheme : FixedFileBasedCustomDailyScheme, INASScheme
	{
		#region - Contructors -
		
		/// <summary>Constructor</summary>
		public NASFileBasedCustomDailyScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public NASFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// The NAS medium is set first so that the base file-based customisation works against
			// it.
			si.LinkedGenericMedium = new NASLocation();
			// The base plan forms the path and file name.
			base.CustomiseScheduleInstance (si, mediumLabel);
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
