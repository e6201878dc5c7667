using System;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Daily and optional Weekly (overwrite or cycle) and optional Monthly (as a full backup, with optional daily/weekly differentials) Scheme.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableDailyNWeeklyForFile : GenericDailyNWeekly, IFileBasedScheme, ICacheScheme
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
		public PortableDailyNWeeklyForFile( EngineCapabilities engineCapabilities )
            : base(engineCapabilities)
		{
			// Create Destination Archival Type Cache
			cache = new BackupCache();
			// File schemes default to deleting old backups as needed.
			cache.Type = BackupCacheType.DeleteAsNecessary;

			// Setup the default
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
		}

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableDailyNWeeklyForFile( SerializationInfo info, StreamingContext context )
            : base(info, context)
		{
		}

        #region UI_Get* Methods
        /// <summary>
        /// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
        /// </summary>
        /// <param name="backupDestination">The destination that the UI is being fetched for.</param>
        /// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
        public override ExpandableSettingControl[] UI_GetDestinationControls(WelmeVio.BA.BackupDestinations.BackupDestination backupDestination)
        {
            // Storage then naming, both bound to this scheme's fields.
            return new ExpandableSettingControl[] { new BackupStorageControl(cache, backupDestination), new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination) };
        }
        #endregion

		#region IFileBasedScheme Member
		/// <summary>
		/// /Gets or sets the file that the backups are saved as, this may be relative.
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
            // Always true, so naming is always allowed.
            get { return true; }
        }

        /// <summary>
        /// Returns the BackupCache containing the archival management settings for this scheme.
        /// </summary>
        /// <returns></returns>
		public BackupCache GetBackupCache()
		{
			// Never withheld; file schemes have no mirror mode.
			return cache;
		}

		#endregion
	}
}
