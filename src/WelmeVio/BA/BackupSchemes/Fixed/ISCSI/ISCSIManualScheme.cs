/*
 * Supplies the defaults for a manual backup to an ISCSILocation. The first constructor passes
 * false, with the engine capabilities, to ManualBackupScheme, and the static constructor loads
 * localized settings for this type before first use. Manual schemes customise a BackupInstance
 * rather than a ScheduleInstance; here each one is linked to a new ISCSILocation with no other
 * change. The path and media label descriptions shown in the UI are the inherited default texts,
 * and the path may be customised.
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
	/// Summary description for ISCSIManualScheme.
	/// </summary>
	[Serializable()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	[SettingContext("Defaults for running a manual ISCSI backup", "")]
	public class ISCSIManualScheme : ManualBackupScheme
	{
		#region Constructors

		//****************************************************
		//*	CTOR
		//****************************************************
		public ISCSIManualScheme(EngineCapabilities engineCapabilities)
			: base(false, engineCapabilities)
		{
		}

		//****************************************************
		//*	CTOR
		//****************************************************
		public ISCSIManualScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		//****************************************************
		static ISCSIManualScheme()
		{
			// Runs once, before the type is first used.
			LocalizedSettings.Load(typeof(ISCSIManualScheme));
		}
		#endregion

		#region Internal logic

		#region Overrides
		//****************************************************
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// The base customisation is not called, and the path and label are left as given.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion

		#endregion

		#region GUI Stuff
		//****************************************************
		public override string BackupPathDescription
		{
			// lsDefaultBackupPath is inherited, not declared in this class.
			get { return lsDefaultBackupPath; }
		}

		//****************************************************
		public override string MediaLabelDescription
		{
			get { return lsDefaultMediaLabel; }
		}

		//****************************************************
		//*
		//*	Whether the backup path 
		//*	property can be modified
		//*	from the default value
		//*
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
