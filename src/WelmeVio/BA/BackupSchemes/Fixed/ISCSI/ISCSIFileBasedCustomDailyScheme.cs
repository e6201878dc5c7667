/*
 * Points the fixed file-based custom daily scheme at an ISCSILocation. Both constructors defer to
 * the base. The only behaviour added is linking a new ISCSILocation to each schedule instance
 * before the base customisation runs, plus allowing the backup path to be customised.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSI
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
	/// Summary description for ISCSIFileBasedCustomDailyScheme.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIFileBasedCustomDailyScheme : FixedFileBasedCustomDailyScheme, IISCSIScheme
	{
		#region Constructors

		#region Open
		//****************************************************
		public ISCSIFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		//****************************************************
		public ISCSIFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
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
			// Linked before the base call, so the base step runs with the medium already set, and
			// any medium the base assigns would replace this one. No extension is appended in this
			// class.
			si.LinkedGenericMedium = new ISCSILocation();
			base.CustomiseScheduleInstance(si, mediumLabel);
		}
		#endregion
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
