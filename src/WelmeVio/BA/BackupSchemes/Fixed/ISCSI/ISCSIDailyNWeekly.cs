/*
 * Makes the FixedDailyNWeekly scheme write to an ISCSILocation. The override links each schedule
 * instance to a new ISCSILocation and adds the engine's backup file extension to its path. It does
 * not call the base customisation, and users may still customise the path.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSI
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
	/// Summary description for ISCSIDailyNWeekly.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIDailyNWeekly : FixedDailyNWeekly, IISCSIScheme
	{
		//****************************************************
		public ISCSIDailyNWeekly(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIDailyNWeekly(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			si.LinkedGenericMedium = iscsiLoc;
			// The extension is appended to the existing path: "Week1" with ".bak" gives
			// "Week1.bak". engineCapabilities comes from the base.
			si.BackupPath = si.BackupPath + engineCapabilities.BackupFileExtension;
		}
		#endregion

		#region IFileBasedScheme Members

		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
