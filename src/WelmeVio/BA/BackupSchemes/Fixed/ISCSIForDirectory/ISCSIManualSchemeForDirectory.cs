/*
 * Links each manual backup of the FixedManualForDirectory scheme to a new ISCSILocation. Manual
 * schemes customise a BackupInstance rather than a ScheduleInstance. The override neither calls
 * the base customisation nor touches the path, and both constructors only defer to the base.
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
	/// Summary description for ISCSIManualSchemeForDirectory.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIManualSchemeForDirectory : FixedManualForDirectory
	{
		//****************************************************
		public ISCSIManualSchemeForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}

		//****************************************************
		public ISCSIManualSchemeForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		
		#region Internal logic

		#region Overrides
		//****************************************************
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Only the medium is set; the path and label on the instance are left as given.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion

		#endregion
	}
}
