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
	/// Provides a rotating Full backup across a pool of portable drives, saved into a directory.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class GenericRotatingFullForDirectory : GenericRotatingFull, IDirectoryBasedScheme, ICacheScheme
	{
        /// <summary>
        /// Stores the defined backup cache settings.
        /// </summary>
        [Setting(null)]
        protected BackupCache cache;

        /// <summary>
        /// Should we use hard links?
        /// </summary>
        [Setting(true)]
        private bool useHardLinks = true;

        /// <summary>
        /// An empty directory means mirror mode, which also stops GetBackupCache returning the
        /// cache.
        /// </summary>
        [Setting("")]
        protected string backupDirectory;

		/// <summary>
		/// Initiates a new instance of this scheme.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		/// <param name="hasWeekly">Whether or not the pool offers weekly drives.</param>
		/// <param name="hasMonthly">Whether or not the pool offers monthly drives.</param>
		public GenericRotatingFullForDirectory( EngineCapabilities engineCapabilities, bool hasWeekly, bool hasMonthly ) : base( engineCapabilities, hasWeekly, hasMonthly )
		{
            // Set destination based caching
            cache = new BackupCache();
            // A dated directory default keeps a new scheme in archive mode.
            backupDirectory = "%FILE_DATE%";
        }

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public GenericRotatingFullForDirectory( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }

        /// <summary>
        /// Creates the default schedule, backing up into the scheme's directory.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // Passes the raw, untranslated value so tokens are resolved later per run.
            CreateDefaultSchedule(backupDirectory);
        }

		#region ICacheScheme Interface
		/// <summary>
		/// Ensures that if the scheme needs the Cache as a destination-based policy, that the policy is returned.
		/// </summary>
		public BackupCache GetBackupCache()
		{
            // No archive files in mirror mode, so callers receive null rather than the cache.
            if (IsMirrorMode)
                return null;
			return cache;
		}
		#endregion

        #region IDirectoryBasedScheme Interface
        /// <summary>
        /// Gets or sets whether or not mirrored copies of the underlying archive files get hard-linked.
        /// </summary>
        public bool UseHardLinks
        {
            // Stored even in archive mode; the flag is only read by callers.
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }

        /// <summary>
        /// Returns/sets the filename or directory to backup with this schme, might be relative.
        /// </summary>
        public string BackupDirectory
        {
            // Reads translate tokens; writes keep them raw for saving.
            get { return RequestTranslate(backupDirectory); }
            set { backupDirectory = value; }
        }

        /// <summary>
        /// Returns whether or not this scheme is in mirror mode, which is the case when no backup directory is set.
        /// </summary>
        public bool IsMirrorMode
        {
            // Tests the raw field, so the mode depends on the stored text, not its expansion.
            get { return String.IsNullOrEmpty(backupDirectory); }
        }

        #endregion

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
        /// Extension to the base method to provide the wizard's top-level UI for the BackupScheme Directory and Disk Setting.
        /// </summary>
        /// <returns>ExpandableSettingControl which provides the UI for the wizard.</returns>
        public override SettingContainer UI_GetWizardControl()
        {
            // Both controls share one container so the wizard shows mode and drive counts
            // together.
            FlowSettingContainer con = new FlowSettingContainer();

            // Mode first, then pool sizes; both edit this scheme's own fields.
            con.Add(new ReplicationModeControlForWizard(this),
                new DiskQuantitiesControl(poolSize, this, true)
            );

            // Lets the container grow when the replication control changes its size.
            con.AllowAutoResize = true;

            // Returned as a single SettingContainer to satisfy the wizard contract.
            return con;
        }


        /// <summary>
        /// Extension to the base method to provide UI for the destination-level BackupScheme Directory and Disk setting.
        /// </summary>
        /// <param name="backupDestination">The destination that the UI is being fetched for.</param>
        /// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
        public override ExpandableSettingControl[] UI_GetDestinationControls(WelmeVio.BA.BackupDestinations.BackupDestination backupDestination)
        {
            // Pool sizes are converted to an expandable control using the destination's engine
            // capabilities.
            return new ExpandableSettingControl[] {
				(new DiskQuantitiesControl(poolSize, this, true)).ToExpandableControl(backupDestination.EngineCapabilities),
                new ReplicationModeControl(cache, this)
            };
        }
        #endregion
    }
}
