/*
 * Makes the FixedDailyNWeekly scheme write to a NASLocation. The override links each schedule
 * instance to a new NASLocation and appends the engine's backup file extension to its path. It
 * does not call the base customisation, and the backup path stays customisable.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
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
	/// Summary description for NASDailyNWeekly.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class NASDailyNWeekly : FixedDailyNWeekly, INASScheme
	{
		//****************************************************
		public NASDailyNWeekly(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public NASDailyNWeekly(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			NASLocation dest = new NASLocation();
			si.LinkedGenericMedium = dest;
			// Appends to the existing path: "Week2" with ".bak" gives "Week2.bak".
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
