/*
 * Links each schedule instance of the FixedDailyNWeeklyforDirectory scheme to a new ISCSILocation.
 * The override neither calls the base customisation nor touches the path. Both constructors defer
 * to the base, and deserialization restores state there.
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
	/// Summary description for ISCSIDailyNWeeklyForDirectory.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIDailyNWeeklyForDirectory : FixedDailyNWeeklyforDirectory
	{
		//****************************************************
		public ISCSIDailyNWeeklyForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIDailyNWeeklyForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Only the medium is set; unlike ISCSIDailyNWeekly, no file extension is appended to
			// the path.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion
	}
}
