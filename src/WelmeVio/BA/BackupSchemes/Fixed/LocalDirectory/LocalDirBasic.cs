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
	public class LocalDirBasic : FixedBasic, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirBasic(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirBasic(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each schedule instance is tied to a fresh local directory location.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The engine's backup file extension is appended to the path the user entered. For
			// example, a path "Backups\Daily" with an extension ".bak" becomes
			// "Backups\Daily.bak". The extension is added on every call, so calling this twice on
			// one instance would add it twice.
			si.BackupPath = si.BackupPath + this.engineCapabilities.BackupFileExtension;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
