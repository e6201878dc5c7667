/*
 * Points the FixedDirectoryBasedCustomDailyScheme at an ISCSILocation. Both constructors defer to
 * the base. The one override links a new ISCSILocation to each schedule instance and then hands
 * the rest of the customisation to the base, so the base's path handling is kept.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSIForDirectory
{
	using WelmeVio.BA.BackupDestinations.Fixed;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	//******************************************************************************
	/// <summary>
	/// Summary description for ISCSIDirectoryBasedCustomDailyScheme.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIDirectoryBasedCustomDailyScheme : FixedDirectoryBasedCustomDailyScheme
	{
		#region Constructors

		#region Open
		//****************************************************
		public ISCSIDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}

		//****************************************************
		public ISCSIDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#endregion

		#region Scheme Members

		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Set before the base call, so the base step runs with the medium already linked, and
			// any medium the base assigns would replace this one.
			si.LinkedGenericMedium = new ISCSILocation();
			base.CustomiseScheduleInstance(si, mediumLabel);
		}
		#endregion
		#endregion
	}
}
