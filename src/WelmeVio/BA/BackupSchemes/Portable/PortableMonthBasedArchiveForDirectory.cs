using System;
using WelmeVio.Scheduling;

using WelmeVio.BA.Help;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Full Archive based on the day within each month.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
    public abstract class PortableMonthBasedArchiveForDirectory : GenericMonthBasedArchive, IDirectoryBasedScheme, ICacheScheme
    {
		/// <summary>
		/// An empty directory means mirror mode, so the setting default of "" makes a reloaded
		/// scheme with no stored value a mirror scheme.
		/// </summary>
		[Setting( "" )]
		protected string backupDirectory;
        
		/// <summary>
		/// Created in the constructor; a stored null is left to the class-level auto-create rules.
		/// </summary>
		[Setting( null )]
        protected BackupCache cache;
        
        /// <summary>
        /// Defaults to true both as a setting and as a field initialiser, so new and reloaded
        /// schemes agree.
        /// </summary>
        [Setting(true)]
        private bool useHardLinks = true;

        
		/// <summary>
		/// Initiates a new instance of this scheme, with no filters, and 0 copies of a Monthly, Weekly and Daily backup.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		public PortableMonthBasedArchiveForDirectory( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			// Create Destination Archival Type Cache
			cache = new BackupCache();
            // A non-empty default keeps a new scheme out of mirror mode; the token is expanded
            // when read through BackupDirectory.
            backupDirectory = "%FILE_DATE%";
        }


		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableMonthBasedArchiveForDirectory( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }


        /// <summary>
        /// Extension to the base method to provide the wizard's top-level UI for the BackupScheme Directory setting.
        /// </summary>
        /// <returns>ExpandableSettingControl which provides the UI for the wizard.</returns>
        public override SettingContainer UI_GetWizardControl()
        {
            // The wizard only offers the replication mode choice; this scheme has no pool size to
            // set.
            return new ReplicationModeControlForWizard(this);
        }


		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Directory setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{
            // The same cache instance is handed to the control, so edits there change what
            // GetBackupCache returns.
            return new ExpandableSettingControl[] { new ReplicationModeControl(cache, this) };
		}

        /// <summary>
        /// Gets and sets whether or not mirrored copies of the data archives should use hard links or, where appropriate, dedicated copies of the files.
        /// </summary>
        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }


        #region IDirectoryBasedScheme Member
		/// <summary>
		/// /Gets or sets the directory that the backups will take place within, this may be relative.
		/// </summary>
		public string BackupDirectory
		{
            // Reads translate the stored value; writes store it raw, so tokens survive a save and
            // reload.
            get { return RequestTranslate(backupDirectory); }
            set { backupDirectory = value; }
		}

        /// <summary>
        /// Gets a bool stating whether or not this scheme is in Mirror mode based on the BackupDirectory.
        /// </summary>
        public bool IsMirrorMode
        {
            // Tests the raw field, not the translated path, so a token that translates to empty
            // still counts as archive mode.
            get { return String.IsNullOrEmpty(backupDirectory); }
        }

        #endregion

        #region ICacheScheme Member
		/// <summary>
		/// Returns the BackupCache containing the archival management settings for this scheme.
		/// </summary>
		/// <returns></returns>
		public BackupCache GetBackupCache()
		{
		    // Mirror mode has no archive files to manage, so callers get null instead of the cache
		    // and must handle it.
		    if(IsMirrorMode) return null;
		    return cache;
		}
		#endregion
	}
}
