/*
 * Links each schedule instance of the FixedMostRecentFull scheme to a new ISCSILocation. The
 * override does not call the base customisation and leaves the path unchanged. Whether the path
 * may be customised is left to the base.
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
	/// Summary description for ISCSIMostRecentFull.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIMostRecentFull : FixedMostRecentFull, IISCSIScheme
	{
		//****************************************************
		public ISCSIMostRecentFull(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIMostRecentFull(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Unlike ISCSIIntermediate and similar schemes here, no extension is appended to the
			// path.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion
	}
}
