/*
 * Fixed cloud backup scheme that keeps a count of backups rather than days or years. The count is
 * stored as a setting and clamped to at least 1, while destination name, image and note text are
 * runtime-only and come from the five-argument constructor. Every schedule instance is linked to a
 * new cloud location. The view control shows the destination details when an image was supplied
 * and a plain view otherwise.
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
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;

namespace WelmeVio.BA.CloudCity.Schemes
{
	[Serializable]
	[ClassSetting( ClassSectionType.Section )]
	public class CloudBasic : FixedBasic, IBasicBackupRetentionPolicy, IUniqueLabelBackupRetentionPolicy
	{
		[Setting]
		private uint _maximumNumberOfBackupsToKeep;

		[NonSetting]
		private DestinationType _destinationType;
		[NonSetting]
		private string _destinationName;
		[NonSetting]
		private Image _destinationImage;
		[NonSetting]
		private string _additionalNoteText;
		
		[LocalizedSetting]
		private static string lsRecommendedFor = "Organizations who only need to keep a small number of backups";
		public override string UI_RecommendedFor {
			get { return lsRecommendedFor; }
		}

		/// <summary>
		/// Defaults to keeping 30 backups and allows more than one run per day.
		/// </summary>
		public CloudBasic(EngineCapabilities capabilities) :base(capabilities){
			MaximumNumberOfBackupsToKeep = 30;
			Schedule.IntraDaySchedulingSupported = true;
		}

        public CloudBasic( EngineCapabilities capabilities, Image destinationImage,  DestinationType destinationType, string destinationName, string additionalNoteText )
            : this( capabilities ) {
			_destinationType = destinationType;
			_destinationName = destinationName;
			_destinationImage = destinationImage;
			_additionalNoteText = additionalNoteText;
		}

        /// <summary>
        /// Skips the defaults above; the stored count is used and the getter clamps a stored 0 up
        /// to 1.
        /// </summary>
        public CloudBasic( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		static CloudBasic() {
			LocalizedSettings.Load( typeof( CloudBasic ) );
		}

		/// <override></override>
		public override bool       AllowCustomiseBackupPath    { get { return false; }  }

		/// <override></override>
		public override bool       AllowCustomizeSchemeDetails { get { return false; } }

		/// <summary>
		/// Fixed to count-based retention here; derived schemes such as CloudDaily override it to
		/// make it settable.
		/// </summary>
		public virtual BackupRetentionPolicyKind RetentionPolicyKind { 
			get { return BackupRetentionPolicyKind.PolicyBackups; } 
			set { throw new NotSupportedException(); }
		}
		public uint MaximumNumberOfBackupsToKeep {
			// Clamped at both ends, so assigning 0 stores 1 and reading a stored 0 still returns
			// 1.
			get { return Math.Max( _maximumNumberOfBackupsToKeep, 1u ); }
			set { _maximumNumberOfBackupsToKeep = Math.Max( value, 1u ); }
		}
		public virtual uint MaximumNumberOfDaysToKeep {
			// Days-based retention is unsupported here and both accessors throw unless a derived
			// class overrides them.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		public virtual uint YearsOfBackupsToKeep { 
			get { return 0; } 
			set { throw new NotSupportedException(); }
		}

		protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel ) {
			// The medium label is ignored; each instance gets its own new cloud location.
			si.LinkedGenericMedium = new CloudLocation();
		}

		/// <override></override>
		public override Control UI_GetViewControl() {
			ViewCloudBasic ctrl;
			// The image decides which view is built, so a scheme built without destination
			// details, including a deserialized one, gets the plain view.
			if (_destinationImage != null) {
				 ctrl = new ViewCloudBasic( engineCapabilities.BackupFileExtension, _destinationImage, _destinationType, _destinationName );
			} else {
				 ctrl = new ViewCloudBasic( engineCapabilities.BackupFileExtension);
			}
			ctrl.AdditionalNoteText = _additionalNoteText;
			return ctrl;
		}
	}
}
