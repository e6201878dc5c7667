/*
 * Mirror scheme for a local directory: each schedule instance is linked to a new
 * LocalDirectoryLocation and has its backup path blanked. AllowCustomiseBackupPath returns false,
 * so the user cannot enter a path.
 */
using System; 

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory
{
	/** <summary>Selectable mirror backup scheme</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class LocalDirMirrorForDirectory : FixedMirrorForDirectory
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public LocalDirMirrorForDirectory(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>De-serialiser</summary>
		public LocalDirMirrorForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>Customise the instance depending on the type of desination</summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			si.LinkedGenericMedium = new LocalDirectoryLocation();
			// Overwrites whatever path the instance already carried, so every mirror instance ends
			// up with String.Empty rather than a label or an extension-based name.
			si.BackupPath = String.Empty;
		}

		/// <summary>Allow user to enter backup path?</summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }
	}
}
