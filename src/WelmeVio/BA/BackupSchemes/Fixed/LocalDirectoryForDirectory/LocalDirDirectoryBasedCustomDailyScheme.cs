using System; 
using System.Runtime.Serialization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Windows.Forms;

#region Localisation

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory 
{
	/** <summary>Custom and Daily without archive jobs or named backup sets designed for file based backups USING DIRECTORY to DIRECTORY</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirDirectoryBasedCustomDailyScheme : FixedDirectoryBasedCustomDailyScheme, IDirectoryBasedScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirDirectoryBasedCustomDailyScheme(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// The local directory is assigned before the base directory-based customisation runs,
			// so the base call sees the final medium.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The base plan forms the directory paths. This override only fixes the destination
			// type.
			base.CustomiseScheduleInstance (si, mediumLabel);
		}
	}
}
