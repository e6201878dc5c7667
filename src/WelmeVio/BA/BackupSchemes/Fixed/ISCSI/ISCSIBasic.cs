/*
 * Makes the fixed basic scheme write to an ISCSILocation. Its only override links each schedule
 * instance to a new ISCSILocation and appends the engine's backup file extension to the path. It
 * does not call the base customisation, and users may still customise the backup path.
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
	/// Summary description for ISCSIBasic.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIBasic : FixedBasic, IISCSIScheme
	{
		//****************************************************
		public ISCSIBasic(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIBasic(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		#region Overrides 
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			si.LinkedGenericMedium = iscsiLoc;
			// Appends to whatever path is already set: "Weekly" with ".bak" becomes "Weekly.bak".
			// engineCapabilities comes from the base.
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
