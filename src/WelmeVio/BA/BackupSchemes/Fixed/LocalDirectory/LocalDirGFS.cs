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
	/** <summary>Selectable Daily, Weekly, Monthl, Quarterly and Yearly incremental backups ahdering to GFS rotation practices</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirGFS : FixedGFS, ILocalDirScheme
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirGFS(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirGFS(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each slot of the daily, weekly, monthly, quarterly and yearly rotation is bound to a
			// local directory.
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// The engine's extension is appended to the user path. For example, with ".bak",
			// "Monthly" becomes "Monthly.bak". Repeat calls append it again.
			si.BackupPath = si.BackupPath + this.engineCapabilities.BackupFileExtension;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }
	}
}
