/*
 * Adapts the fixed custom daily scheme to ISCSI imaging. Each schedule instance gets a new
 * ISCSILocation and its path is set to its label, without the base customisation, so path
 * customising is turned off. The scheme also exposes UseBackupPath as true, AllowFileNaming as
 * false, and a BackupFilename setting that is read through RequestTranslate.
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
	/// Summary description for ISCSIImagingCustomDailyScheme.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIImagingCustomDailyScheme : FixedCustomDailyScheme, IISCSIScheme
	{


		#region Constructors

		#region Open
		//****************************************************
		public ISCSIImagingCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}

		//****************************************************
		public ISCSIImagingCustomDailyScheme(SerializationInfo info, StreamingContext context)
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
			si.LinkedGenericMedium = new ISCSILocation();
			// Replaces any earlier path with the label, so the label "Tuesday" yields the path
			// "Tuesday".
			si.BackupPath = si.BackupLabel;
		}
		#endregion


		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region IISCSIScheme Members

		//****************************************************
		public bool UseBackupPath
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The Setting attribute sits on this raw field; the property below translates the value
		/// when it is read.
		/// </summary>
		[SettingAttribute()]
		protected string backupFilename;
		//****************************************************
		public string BackupFilename
		{
			// The stored text is returned through RequestTranslate, so a read may differ from what
			// was set.
			get { return RequestTranslate(backupFilename); }
			set { backupFilename = value; }
		}

		public bool AllowFileNaming
		{
			get { return false; }
		}

		#endregion
	}
}
