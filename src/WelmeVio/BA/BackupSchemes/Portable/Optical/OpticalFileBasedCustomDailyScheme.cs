using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.Scheduling.Occurrences.Simple;


namespace WelmeVio.BA.BackupSchemes.Portable.Optical
{
	/// <summary>
	/// FileBasedCustomDailyScheme but with things specific to optical media, like the 'optical properties'
	/// ask the user before running the job
	/// </summary>
	[Serializable]
	[Settings.ClassSetting( Settings.ClassSectionType.ApplicationAndUserSettings )]
	public class OpticalFileBasedCustomDailyScheme : PortableFileBasedCustomDailyScheme, IOpticalScheme
	{
		public OpticalFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
			:base(engineCapabilities)
		{
		}
		public OpticalFileBasedCustomDailyScheme(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context){}

		// we don't allow user to customise path becasue they already have to create archives which are clearly named
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				return false;
			}
		}

		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Each instance gets a disc named by its medium label before the base customisation
			// runs.
			OpticalDisc dest =  new OpticalDisc(mediumLabel);
			// all optical discs are stored in the same place
			si.LinkedGenericMedium = dest;

			// The base call comes after the disc is linked, so it sees the optical disc already in
			// place.
			base.CustomiseScheduleInstance(si, mediumLabel);
		}
		/// <summary>
		/// An empty array rather than null is returned, so callers can iterate over it without a
		/// null check.
		/// </summary>
		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			// no destinaton controls because they're specified with each instance
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[0];
		}

		// no wizard for this control
		public override WelmeVio.Windows.Forms.Components.SettingContainer UI_GetWizardControl()
		{
			// Null is returned here; callers must handle having no wizard page.
			return null;
		}
	}
}
