using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Custom and Daily without archive jobs or named backup sets designed for file based backups USING LOCAL DIRECTORY</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirFileBasedCustomDailyScheme : FixedFileBasedCustomDailyScheme, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirFileBasedCustomDailyScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// The medium is assigned before the base call. Anything the base customisation reads
			// or sets on the instance then works against a local directory location.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// Path and file naming are left to the file-based base plan. This override only adds
			// the destination type.
			base.CustomiseScheduleInstance (si, mediumLabel);
		}
	}
}
