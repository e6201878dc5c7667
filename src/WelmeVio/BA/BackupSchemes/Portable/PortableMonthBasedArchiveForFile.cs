using System;
using WelmeVio.Scheduling;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Full Archive based on the day within each month.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableMonthBasedArchiveForFile : GenericMonthBasedArchive, IFileBasedScheme, ICacheScheme
	{
		/// <summary>
		/// Unlike the directory form, an empty filename has no mirror meaning here; the constructor
		/// always supplies a name.
		/// </summary>
		[Setting( "" )]
		protected string backupFilename;

		[Setting( null )]
		protected BackupCache cache;


		/// <summary>
		/// Initiates a new instance of this scheme, with no filters, and 0 copies of a Monthly, Weekly and Daily backup.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		public PortableMonthBasedArchiveForFile( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			// Create Destination Archival Type Cache
			cache = new BackupCache();
			// File archives default to deleting old backups as needed, whereas the directory form
			// keeps the cache defaults.
			cache.Type = BackupCacheType.DeleteAsNecessary;

			// Setup the default
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
		}

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableMonthBasedArchiveForFile( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }

		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{
            // Storage control comes first, then naming; both act on this scheme's own cache and
            // filename.
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
		}


		#region IFileBasedScheme Member
		/// <summary>
		/// /Gets or sets the name that the backups will be saved with, this may be relative.
		/// </summary>
		public string BackupFilename
		{
			// Tokens such as %FILE_DATE% are kept in the stored value and only expanded on read.
			get { return RequestTranslate( backupFilename ); }
			set { backupFilename = value; }
		}

        /// <summary>
        /// Always true, so the filename control is always editable for this scheme.
        /// </summary>
        public bool AllowFileNaming
        {
            get { return true; }
        }

		#endregion

		#region ICacheScheme Member
		/// <summary>
		/// Returns the BackupCache containing the archival management settings for this scheme.
		/// </summary>
		/// <returns></returns>
		public BackupCache GetBackupCache()
		{
			// No mirror mode exists for file schemes, so the cache is never withheld.
			return cache;
		}
		#endregion
	}
}
