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
	public abstract class PortableBasicForDirectory : GenericBasic, IDirectoryBasedScheme, ICacheScheme
	{
		/// <summary>
		/// Initiates a new instance of this scheme.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		public PortableBasicForDirectory( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
            // Create Destination Archival Type Cache
            cache = new BackupCache();
            // A dated default keeps a new basic scheme out of mirror mode.
            backupDirectory = "%FILE_DATE%";
        }


		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableBasicForDirectory( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }

        
        #region UI_Get* Methods
        /// <summary>
        /// Extension to the base method to provide the wizard's top-level UI for the BackupScheme Directory setting.
        /// </summary>
        /// <returns>ExpandableSettingControl which provides the UI for the wizard.</returns>
        public override SettingContainer UI_GetWizardControl()
        {
            // The wizard offers only the replication mode choice.
            return new ReplicationModeControlForWizard(this);
        }

		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Directory setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( WelmeVio.BA.BackupDestinations.BackupDestination backupDestination )
		{
            // Shares this scheme's cache so changes there affect GetBackupCache.
            return new ExpandableSettingControl[] { new ReplicationModeControl( cache, this ) };
		}
        #endregion

        #region IDirectoryBasedScheme Member
        /// <summary>
        /// Defaults to true both as a setting and as a field initialiser.
        /// </summary>
        [Setting(true)]
        private bool useHardLinks = true;

        /// <summary>
        /// An empty directory here means mirror mode.
        /// </summary>
        [Setting("")]
        protected string backupDirectory;

        /// <summary>
        /// Assigned in the constructor; a stored null is handled by the class-level auto-create
        /// rules.
        /// </summary>
        [Setting(null)]
        protected BackupCache cache;

        /// <summary>
        /// /Gets or sets the directory that the backups will take place within, this may be relative.
        /// </summary>
        public string BackupDirectory
        {
            // Expands tokens on read; the stored value stays raw.
            get { return RequestTranslate(backupDirectory); }
            set { backupDirectory = value; }
        }


        /// <summary>
        /// Sets or gets whether or not mirrored copies of the archival-mode files should be hard-linked or copied.
        /// </summary>
        public bool UseHardLinks
        {
            // Plain stored flag, persisted as a setting.
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }


        /// <summary>
        /// Returns a bool stating whether or not this backup scheme is operating in mirror mode,
        /// for example, it is overwriting an entire replica each backup date or is continuing to
        /// use archive files.
        /// </summary>
        public bool IsMirrorMode
        {
            // Based on the raw field, not the translated path.
            get { return String.IsNullOrEmpty(backupDirectory); }
        }


        /// <summary>
        /// Returns the BackupCache containing the archival management settings for this scheme.
        /// </summary>
        /// <returns></returns>
        public BackupCache GetBackupCache()
        {
            // Mirror mode returns null; callers must allow for it.
            if (IsMirrorMode)
                return null;
            // Same instance the destination control edits.
            return cache;
        }
        #endregion

    }
}
