/*
 * Links each schedule instance of the FixedMirrorForDirectory scheme to a new ISCSILocation and
 * clears its backup path. Because the path is always emptied, AllowCustomiseBackupPath reports
 * false. The base customisation is not called, and both constructors only defer to the base.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSIForDirectory
{
	using BA.BackupDestinations.Fixed;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	//******************************************************************************
	/// <summary>
	/// Summary description for ISCSIMirrorForDirectory.
	/// </summary>
	[Serializable()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIMirrorForDirectory : FixedMirrorForDirectory
	{
		//****************************************************
		//****************************************************
		public ISCSIMirrorForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		//****************************************************
		public ISCSIMirrorForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			si.LinkedGenericMedium = iscsiLoc;
			// Clears whatever path was set before, so a path such as "Backups" becomes empty, and
			// no extension is added.
			si.BackupPath = string.Empty;
		}

		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				// Fixed at false, since the override above discards any path a user might enter.
				return false;
			}
		}
		#endregion
	}
}
