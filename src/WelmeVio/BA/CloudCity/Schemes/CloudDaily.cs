/*
 * Daily cloud scheme that keeps count-based retention from CloudBasic and adds a choice of
 * retention kind and a days limit. Unlike CloudBasic, the backup path and scheme details can be
 * customised. Both retention settings are edited through a retention policy control that is wired
 * to the destination's change notifications. A days limit missing after deserialization is
 * restored to 90.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CloudCity.Controls;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;

namespace WelmeVio.BA.CloudCity.Schemes
{
	[Serializable]
	[ClassSetting( ClassSectionType.Section )]
	public class CloudDaily : CloudBasic
	{
		[Setting]
		private BackupRetentionPolicyKind _backupRetentionPolicyKind; // uninitialised setting => 0 => BackupRetentionPolicyKind.PolicyBackups
		[Setting]
		private uint _maximumNumberOfDaysToKeep;
		[LocalizedSetting]
		private static string lsName        = "Daily";

		[LocalizedSetting]
		private static string lsDescription = "Daily backups";

		[LocalizedSetting]
		private static string lsRecommendedFor = "Recommended for most organizations";
		
		public CloudDaily( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		public CloudDaily( EngineCapabilities capabilities, Image destinationImage, DestinationType destinationType, string destinationName, string additionalNoteText )
			: base( capabilities, destinationImage, destinationType, destinationName, additionalNoteText ) {
				_backupRetentionPolicyKind = BackupRetentionPolicyKind.PolicyBackups;
				// Goes through the setter, so the 1-day floor applies; the base constructor has
				// already set 30 backups and intra-day scheduling.
				MaximumNumberOfDaysToKeep = 90;
		}

		static CloudDaily() {
			LocalizedSettings.Load( typeof( CloudDaily ) );
		}

		/// <override></override>
		public override bool       AllowCustomiseBackupPath    { get { return true; } }

		/// <override></override>
		public override bool       AllowCustomizeSchemeDetails { get { return true; } }

		public override BackupRetentionPolicyKind RetentionPolicyKind {
			get { return _backupRetentionPolicyKind; }
			set { _backupRetentionPolicyKind = value; }
		}
		public override uint MaximumNumberOfDaysToKeep {
			// Never below 1: assigning 0 stores 1, and a stored 0 reads as 1.
			get { return Math.Max( _maximumNumberOfDaysToKeep, 1u ); }
			set { _maximumNumberOfDaysToKeep = Math.Max( value, 1u ); }
		}
		
		public override string UI_RecommendedFor {
			get { return lsRecommendedFor; }
		}

		public override string UI_Name {
			get { return lsName; }
		}

		public override string UI_BriefDescription {
			get { return lsDescription; }
		}

		/// <override></override>
		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination ) {
			// The destination must implement INotifyUIControlChanged, or the cast throws
			// InvalidCastException.
			return new[] { new CloudBackupRetentionPolicyControl( this, (INotifyUIControlChanged)backupDestination ).ToExpandableControl() };  }

		public override SettingContainer UI_GetWizardControl( BackupDestination backupDestination ) {
			return new CloudBackupRetentionPolicyControl( this, (INotifyUIControlChanged)backupDestination );
		}

		public override void OnDeserialization( object sender ) {
			base.OnDeserialization( sender );
			// Tests the raw field, because the getter would report 1 for an unset value.
			if( _maximumNumberOfDaysToKeep == 0 ) {
				// If MaximumNumberOfDaysToKeep was not previously set it will be 0 so set to 90 days now
				MaximumNumberOfDaysToKeep = 90;
			}
		}
	}
}
