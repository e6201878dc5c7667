/*
 * Links each schedule instance of the FixedNWeekDailyForDirectory scheme to a new ISCSILocation.
 * The override neither calls the base customisation nor changes the path. Both constructors only
 * defer to the base.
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
	/// Summary description for ISCSINWeekDailyForDirectory.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSINWeekDailyForDirectory : FixedNWeekDailyForDirectory
	{
		//****************************************************
		public ISCSINWeekDailyForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSINWeekDailyForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Only the medium changes; unlike ISCSINWeekDaily, no file extension is appended to
			// the path.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion
	}
}
