/*
 * Fixed grandfather-father-son cloud scheme whose retention is expressed in years of backups kept.
 * Its settings stay fixed: the path and scheme details can't be customised. Runtime-only
 * destination details come from the five-argument constructor and select the view that is shown.
 * Schedule instances link to a new cloud location, and yearly instances can switch to
 * week-numbered identifiers through configuration.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed;
using WelmeVio.BA.CloudCity.Controls;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.CloudCity.Schemes {
	[Serializable]
	[ClassSetting( ClassSectionType.Section )]
	public class CloudGFS : FixedGFS, IUniqueLabelBackupRetentionPolicy
	{
		[ObsoleteSetting]
		private uint _maximumNumberOfBackupsToKeep;

		[Setting]
		private uint _yearsOfBackupsToKeep;
		
		
		[NonSetting]
		private DestinationType _destinationType;
		[NonSetting]
		private string _destinationName;
		[NonSetting]
		private Image _destinationImage;
		[NonSetting]
		private string _additionalNoteText;

		public CloudGFS(EngineCapabilities capabilities) :base(capabilities){}

	    public CloudGFS( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		public CloudGFS( EngineCapabilities capabilities, Image destinationImage, DestinationType destinationType, string destinationName,string additionalNoteText )
			: this( capabilities ) {
			_destinationType = destinationType;
			_destinationName = destinationName;
			_destinationImage = destinationImage;
			_additionalNoteText = additionalNoteText;
		}

		/// <override></override>
		public override bool       AllowCustomiseBackupPath    { get { return false; }  }

		/// <override></override>
		public override bool       AllowCustomizeSchemeDetails { get { return false; } }

		public uint YearsOfBackupsToKeep {
			// Not clamped, so 0 is kept as is, unlike the count and day limits in the other cloud
			// schemes.
			get { return _yearsOfBackupsToKeep; }
			set { _yearsOfBackupsToKeep = value; }
		}

		/// <override></override>
		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination ) {
			// Built without a destination notifier, unlike CloudDaily, so the destination is not
			// cast or used.
			return new[] { new CloudBackupRetentionPolicyControl( this ).ToExpandableControl() };  }

		public override SettingContainer UI_GetWizardControl( BackupDestination backupDestination ) {
			return new CloudBackupRetentionPolicyControl( this );
		}

		protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel ) {
			si.LinkedGenericMedium = new CloudLocation();

			// The config flag is read with true as its default argument; when it is true, yearly
			// instances are identified by week number.
			if( si.FrequencyType == FrequencyType.Yearly && 
				ConfigHelper.GetPropertyAsBool(String.Empty,"CCUseNumberedYearInGFS",true)){
				si.MajorId = ScheduleInstanceMajorType.WeekNumbered;
			}
		}

		/// <override></override>
		public override Control UI_GetViewControl() {
			ViewCloudGFS ctrl;
			if (_destinationImage != null) {
				ctrl = new ViewCloudGFS( engineCapabilities.BackupFileExtension, _destinationImage, _destinationType, _destinationName );
			} else {
				ctrl = new ViewCloudGFS( engineCapabilities.BackupFileExtension );
			}
			ctrl.AdditionalNoteText = _additionalNoteText;
			return ctrl;
		}
	}
}
