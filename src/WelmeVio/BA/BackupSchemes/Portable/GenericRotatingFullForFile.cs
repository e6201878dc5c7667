using System;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a rotating Full backup across a pool of portable drives, saved as a file.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class GenericRotatingFullForFile : GenericRotatingFull, IFileBasedScheme, ICacheScheme
	{
        /// <summary>
        /// Stores the defined backup cache settings.
        /// </summary>
        [Setting(null)]
        protected BackupCache cache;

        /// <summary>
        /// Stores the filename that this scheme will save with.
        /// </summary>
        [Setting("")]
        protected string backupFilename;

        /// <summary>
        /// Initiates a new instance of this scheme.
        /// </summary>
        /// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
        /// <param name="hasWeekly">Whether or not the pool offers weekly drives.</param>
        /// <param name="hasMonthly">Whether or not the pool offers monthly drives.</param>
        public GenericRotatingFullForFile( EngineCapabilities engineCapabilities, bool hasWeekly, bool hasMonthly )
            : base( engineCapabilities, hasWeekly, hasMonthly )
        {
            // Create Destination Archival Type Cache
            cache = new BackupCache();
            // Filename default carries the engine's extension, so changing engine later keeps the
            // old extension in this stored name.
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public GenericRotatingFullForFile( SerializationInfo info, StreamingContext context )
            : base(info, context)
		{
		}

		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( WelmeVio.BA.BackupDestinations.BackupDestination backupDestination )
		{
            // Drive counts first, then storage, then naming, matching the order shown on the
            // destination page.
            return new ExpandableSettingControl[] { 
                new DiskQuantitiesControl( poolSize, this, true ).ToExpandableControl( backupDestination.EngineCapabilities ),
                new BackupStorageControl( cache, backupDestination ),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
		}

        #region BackupInstance UI Descriptors
        /// <summary>
        /// Returns whether or not the user is allowed to modify the path of a backup instance, for example; the 
        /// BackupPath of Manual Backups is fixed as the device with the lowest sequence.  This is an important feature
        /// as some engines cannot have the destination of a backup changed, it allows enginesto stay compatible
        /// with multiple medium types whilst at the same time taking advantage of unique features, such as span
        /// backup volumes where supported.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        { get { return false; } }


        /// <summary>
        /// Extension to the base method to provide the wizard's top-level UI for the BackupScheme Directory setting.
        /// </summary>
        /// <returns>ExpandableSettingControl which provides the UI for the wizard.</returns>
        public override SettingContainer UI_GetWizardControl()
        {
            // The wizard asks only for pool sizes; the filename keeps its default until set on the
            // destination page.
            return new DiskQuantitiesControl(poolSize, this, true);
        }
        #endregion 

		#region IFileBasedScheme Member
        /// <summary>
        /// Returns the BackupCache setup for this backup.
        /// </summary>
        /// <returns></returns>
		public BackupCache GetBackupCache()
		{
			// File schemes have no mirror mode, so the cache is always returned.
			return cache;
		}

        /// <summary>
        /// A filename that tells the engine what filename to save this backup's output under.  This filename may itself
        /// be relative or embed date/times or media label tokens.
        /// </summary>
		public string BackupFilename
		{
			// Tokens stay raw in storage and are expanded on read.
			get { return RequestTranslate(backupFilename); }
			set { backupFilename = value; }
		}

        /// <summary>
        /// Returns true, this scheme allows filename specifications.
        /// </summary>
        public bool AllowFileNaming
        {
            // Always true, keeping the filename control editable.
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Creates the default schedule, backing up into the scheme's filename.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // Each drive instance gets the raw filename with tokens unexpanded.
            CreateDefaultSchedule(backupFilename);
        }
    }
}
