using System;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Manual Scheme for directory-based portable backups.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableManualForDirectory : ManualBackupScheme, IDirectoryBasedScheme
	{
		/// <summary>
		/// Initiates a new instance of this scheme.
		/// </summary>
		public PortableManualForDirectory( EngineCapabilities engineCapabilities ) : base( true, engineCapabilities )
		{
            // Empty path, matching AllowCustomiseBackupPath being false: the path is fixed by the
            // medium, not the user.
            TemplateInstance.BackupPath = string.Empty;
		}

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableManualForDirectory( SerializationInfo info, StreamingContext context ) : base( info, context )
		{}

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
		/// Returns the description for the form setting on the BackupInstance Environment tab.
		/// </summary>
		public override string BackupPathDescription
		{ get { return lsDefaultBackupPath; } }

		/// <summary>
		/// Returns the description for the policy setting on the BackupInstance Environment tab.
		/// </summary>
		public override string MediaLabelDescription
		{ get { return lsDefaultMediaLabel; } }

        /// <summary>
        /// Portable manual backups never use hard links.
        /// </summary>
        public bool UseHardLinks
        {
            // Fixed false; the setter ignores writes so UI bindings can assign without effect.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Always mirror mode.
        /// </summary>
        public bool IsMirrorMode { get { return true; } }

        /// <summary>
        /// Portable manual backups do not use a dated directory.
        /// </summary>
	    public string BackupDirectory
	    {
	        // Always empty, which is consistent with IsMirrorMode always being true.
	        get { return string.Empty; }
            set { }
	    }
        #endregion
    }
}
