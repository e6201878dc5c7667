/*
 * Makes the FixedIntermediate scheme write to an ISCSILocation. The override links each schedule
 * instance to a new ISCSILocation and appends the engine's backup file extension to its path. It
 * does not call the base customisation, and the backup path stays customisable.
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
	/// Summary description for ISCSIIntermediate.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIIntermediate : FixedIntermediate, IISCSIScheme
	{
		//****************************************************
		public ISCSIIntermediate(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIIntermediate(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			si.LinkedGenericMedium = iscsiLoc;
			// Appends to the existing path: "Day2" with ".bak" gives "Day2.bak".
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
