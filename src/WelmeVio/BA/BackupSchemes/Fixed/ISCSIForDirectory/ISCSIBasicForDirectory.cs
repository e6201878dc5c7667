/*
 * Links each schedule instance of the FixedBasicForDirectory scheme to a new ISCSILocation.
 * Nothing else is overridden: the base customisation is not called and the path is left as it
 * stands. Both constructors only defer to the base.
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
	/// Summary description for ISCSIBasicForDirectory.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIBasicForDirectory : FixedBasicForDirectory
	{
		//****************************************************
		public ISCSIBasicForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIBasicForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		#region Overrides 
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Only the medium changes; this override appends no file extension, unlike the
			// file-based ISCSI schemes.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion
	}
}
