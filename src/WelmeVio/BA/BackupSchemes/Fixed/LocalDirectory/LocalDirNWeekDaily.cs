using System; 

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory
{
	/** <summary>Selectable number of weeks dailies without archive jobs or named backup sets</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirNWeekDaily : FixedNWeekDaily, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirNWeekDaily(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirNWeekDaily(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Binds each daily slot of the N-week rotation to a local directory.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The engine's extension is appended to the user path, for example "Week1Mon" becomes
			// "Week1Mon.bak" with ".bak". It is appended again on every call.
			si.BackupPath = si.BackupPath + this.engineCapabilities.BackupFileExtension;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
