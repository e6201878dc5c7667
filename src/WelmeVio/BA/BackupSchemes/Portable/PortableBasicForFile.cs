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
	/// Provides a Level 0 Full Archive.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableBasicForFile : GenericBasic, IFileBasedScheme, ICacheScheme
	{
        /// <summary>
        /// Stores the defined backup cache settings.
        /// </summary>
        [Setting(null)]
        protected BackupCache cache;

        /// <summary>
        /// Stores the filename for which the archive will be called.
        /// </summary>
        [Setting("")]
        protected string backupFilename;

        /// <summary>
        /// Initiates a new instance of this scheme.
        /// </summary>
        /// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
        public PortableBasicForFile( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
        {
            // Create Destination Archival Type Cache
            cache = new BackupCache();
            // File archives default to deleting old backups as needed, unlike the directory form.
            cache.Type = BackupCacheType.DeleteAsNecessary;
            // The extension is fixed into the stored name at creation.
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }


		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableBasicForFile( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }


		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
        public override ExpandableSettingControl[] UI_GetDestinationControls( WelmeVio.BA.BackupDestinations.BackupDestination backupDestination )
		{
            // Storage first, then naming, both bound to this scheme.
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        #region IFileBasedScheme Member
        /// <summary>
        /// Gets or sets the file that the backups will be stored within, this may be relative.
        /// </summary>
        public string BackupFilename
        {
            // Tokens expanded on read only.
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
            // Never null after construction, since file schemes have no mirror mode.
            return cache;
        }
        #endregion
    }
}
