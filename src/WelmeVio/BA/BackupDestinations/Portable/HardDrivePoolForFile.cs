/*
 * Sets up a hard drive pool as a destination for file-based backups. It holds an optional local
 * BackupCache with an on/off flag, builds the settings controls for the UI, and offers backup
 * schemes that depend on whether the engine supports incremental backup. Initialize puts an inner
 * CActions in place after the base setup. That action object reports media usage for
 * DestinationPath: disk capacity, used space, backup files and warnings. CreateTestGenericMedium
 * returns a hard drive labelled "TEST" with its own cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using WelmeVio.BA.Help.Keys;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;

using Manage = WelmeVio.BA.Help.Keys.Manage;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Controls;
using GP = WelmeVio.BA.Properties.Resources;

namespace WelmeVio.BA.BackupDestinations.Portable
{
  /// <summary>
  /// Represents a hard drive pool destination for file-based backups, which can
  /// optionally use a local <see cref="BackupCache"/>.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.DestinationBackup)]
  public class HardDrivePoolForFile : HardDrivePool
  , ILocalBackupCache
  {
    #region Construction

    /// <summary>
    /// Creates an instance of <see cref="HardDrivePoolForFile"/> with a new local cache
    /// that is disabled by default.
    /// </summary>
    public HardDrivePoolForFile( EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions )
      : base( engineCapabilities, howToTestOptions )
    {
      // After this constructor LocalCache is never null, even while HasLocalCache is false. The
      // deserialization constructor below assigns neither field itself.
      localCache = new BackupCache();
      hasLocalCache = false;
    }


    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    public HardDrivePoolForFile( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    /// <summary>
    /// Runs once for the type, before the first instance is created or a static member is used, and
    /// loads the type-level settings through StaticSettings.
    /// </summary>
    static HardDrivePoolForFile()
    {
      Settings.StaticSettings.Load( typeof( HardDrivePoolForFile ) );
    }

    #endregion

    #region ILocalBackupCache Members

    [Setting]
    private bool hasLocalCache;
    /// <summary>
    /// Gets or sets a flag indicating if this destination has a local cache for optimization purposes or not. 
    /// <br />Default False
    /// </summary>
    public bool HasLocalCache
    {
      get { return hasLocalCache; }
      set { hasLocalCache = value; }
    }

    [Setting]
    private BackupCache localCache;
    /// <summary>
    /// Gets the <see cref="BackupCache"/> object used locally in cases when HasLocalCache is
    /// set to true.
    /// </summary>
    public BackupCache LocalCache
    {
      get { return localCache; }
      set { localCache = value; }
    }

    /// <summary>
    /// Always false, so the cache is optional for this destination and is switched through
    /// HasLocalCache.
    /// </summary>
    public bool MustHaveLocalCache
    {
      get { return false; }
    }


    #endregion

    #region IBackupDestination Members

    /// <summary>
    /// Builds the controls in a fixed order. The pool options control always comes first, then
    /// media check and local cache only in a Backup context. All three use the same help entry, but
    /// LocalBackupCacheControl takes it in its constructor instead of through ToExpandableControl.
    /// </summary>
    protected internal override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UIGetDestinationControls( GetDestinationControlsOptions options )
    {
      List<WelmeVio.Windows.Forms.Components.ExpandableSettingControl> result = new List<WelmeVio.Windows.Forms.Components.ExpandableSettingControl>();
      result.Add( new HardDrivePoolOptionsControl( this ).ToExpandableControl( WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );
      // In any context other than Backup, the array holds only the pool options control.
      if ( options.DestinationUIContextKind == DestinationUIContextKind.Backup )
      {
        result.Add( new MediaCheckOptionsControlNew( MediaCheckOptions ).ToExpandableControl( WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );

        result.Add( new LocalBackupCacheControl( this, WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );
      }
      return result.ToArray();
    }


    /// <summary>
    /// With incremental support the list has eight schemes. Without it there are six, because
    /// DiskFullPlusIncrementalsForFile and MonthBasedArchiveForFile are left out. Every scheme is
    /// built with the same engineCapabilities.
    /// </summary>
    public override BackupScheme[] GetBackupSchemes()
    {
      BackupScheme[] result;
      if ( engineCapabilities.SupportsIncrementalBackup )
      {
        result = new BackupScheme[]
        {
          new BackupSchemes.Portable.Disk.DailyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyWeeklyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyWeeklyMonthlyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DiskFullPlusIncrementalsForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyBackupWeeklyRotatingForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.MonthBasedArchiveForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DiskFileBasedCustomDailyScheme(engineCapabilities),
          new BackupSchemes.Portable.Disk.DiskManualScheme(engineCapabilities),
        };
      }
      else
      {
        result = new BackupScheme[]
        {
          new BackupSchemes.Portable.Disk.DailyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyWeeklyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyWeeklyMonthlyRotatingFullForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DailyBackupWeeklyRotatingForFile(engineCapabilities),
          new BackupSchemes.Portable.Disk.DiskFileBasedCustomDailyScheme( engineCapabilities ),
          new BackupSchemes.Portable.Disk.DiskManualScheme(engineCapabilities),
        };
      }

      // Whichever list was chosen, each scheme is marked with the hard drive icon before it is
      // returned.
      foreach ( BackupScheme scheme in result )
        scheme.UI_MediaIconEnum = WelmeVio.BA.Images.MediaImagesType.hardDrive;
      return result;
    }

    /// <summary>
    /// myActions is assigned after base.Initialize, so this CActions replaces any action object the
    /// base set during the same call.
    /// </summary>
    protected override void Initialize( bool deserializing )
    {
      base.Initialize( deserializing );
      myActions = new CActions( this );
    }

    #endregion

    /// <summary>
    /// Creates a test medium for testing operations. Might not
    /// be supported by all mediums, and if so would return null.
    /// </summary>
    public override GenericMedium CreateTestGenericMedium()
    {
      // A non-null HardDrive is always returned here. It gets a fresh cache whose type is set to
      // DeleteAsNecessary after SetCache attaches it, since the type is read back through
      // result.Cache.
      var result = new HardDrive( "TEST" );
      result.SetCache( new BackupCache() );
      result.Cache.Type = BackupCacheType.DeleteAsNecessary;
      return result;
    }

      #region inner class CActions

      /// <summary>
      /// Keeps a typed reference to the owning pool so that MediaUsage can read its path, warning
      /// threshold and engine capabilities.
      /// </summary>
      [Serializable]
      protected class CActions : HardDrivePool.CActions
      {
        private HardDrivePoolForFile dest;

        public CActions( HardDrivePoolForFile dest )
          : base( dest )
        {
          this.dest = dest;
        }

        /// <summary>
        /// Always true, so media usage is reported for this destination.
        /// </summary>
        public override bool SupportsMediaUsage
        {
          get { return true; }
        }

        /// <summary>
        /// Fills the section in steps: threshold, header, then Capacity and Used from the disk
        /// holding DestinationPath. Next come the content for files with the engine's backup
        /// extension and the Success status. The warning helper runs last, after all of these
        /// values are in the section.
        /// </summary>
        public override BackupReporting.MediaUsageSection MediaUsage( GenericMedium medium, ulong bytesReportedByEngine )
        {
          BackupReporting.MediaUsageSection result = new BackupReporting.MediaUsageSection();
          result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;

          result.Header = string.Format( BackupReporting.MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath );

          result.Capacity = WelmeVio.IO.Drive.GetDiskTotalSpace( dest.DestinationPath );

          result.Used = WelmeVio.IO.Drive.GetDiskUsedSpace( dest.DestinationPath );

          Helper_AddMediaUsageContent( result, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension );

          result.Status = BackupReporting.BackupReportStatus.Success;

          Helper_AddMediaUsageWarning( result, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension );

          return result;
        }
      }

      #endregion
  }
}
