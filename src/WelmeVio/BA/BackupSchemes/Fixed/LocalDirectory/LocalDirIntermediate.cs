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
	/** <summary>Selectable Custom, Daily, Weekly, Monthly, Quarterly and Yearly incremental backups ahdering to a Intermediate rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirIntermediate : FixedIntermediate, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirIntermediate(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirIntermediate(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each slot of the intermediate rotation is bound to a new local directory location.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The engine's backup file extension is appended to the entered path on every call.
			// Nothing checks whether the path already ends with it.
			si.BackupPath = si.BackupPath + this.engineCapabilities.BackupFileExtension;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
