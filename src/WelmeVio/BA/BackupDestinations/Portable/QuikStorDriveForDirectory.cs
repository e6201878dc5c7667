/*
 * Sets up a QuikStor drive as a destination for directory-based backups. It builds the UI
 * controls, offers a fixed list of thirteen QuikStor directory schemes with the QuikStor icon, and
 * reports that NTFS compression is not allowed. Initialize installs an inner CActions after the
 * base setup. Its MediaUsage picks the section type and content from the current scheme's hard
 * link and mirror settings. The static constructor loads the type's settings once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using WelmeVio.BA.Help.Keys;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;

using Manage = WelmeVio.BA.Help.Keys.Manage;
using System.Security.Cryptography;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupReporting;
using GP = WelmeVio.BA.Properties.Resources;

namespace WelmeVio.BA.BackupDestinations.Portable
{
  /// <summary>
  /// Represents a QuikStor drive destination for directory-based backup schemes.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.DestinationBackup)]
  public class QuikStorDriveForDirectory : QuikStorDrive
  {
    #region Construction

    /// <summary>
    /// Creates an instance of <see cref="QuikStorDriveForDirectory"/>.
    /// </summary>
    public QuikStorDriveForDirectory( EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions )
      : base( engineCapabilities, howToTestOptions )
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    public QuikStorDriveForDirectory( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    /// <summary>
    /// Runs once for the type, before first use, and loads its static settings.
    /// </summary>
    static QuikStorDriveForDirectory()
    {
      Settings.StaticSettings.Load( typeof( QuikStorDriveForDirectory ) );
    }

    #endregion

    #region IBackupDestination Members

    /// <summary>
    /// The options control is wrapped through ExpandableSettingControl.Create with lsOptionsTitle
    /// and normal position priority. Media check is added only in a Backup context, and this
    /// destination adds no local cache control.
    /// </summary>
    protected internal override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UIGetDestinationControls( GetDestinationControlsOptions options )
    {
      List<WelmeVio.Windows.Forms.Components.ExpandableSettingControl> result = new List<WelmeVio.Windows.Forms.Components.ExpandableSettingControl>();

      result.Add( WelmeVio.Windows.Forms.Components.ExpandableSettingControl.Create( new RemovableDiskDriveOptionsControl( this ),
         lsOptionsTitle,
         true,
         WelmeVio.Windows.Forms.Components.PositionPriority.Normal, WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );

      if ( options.DestinationUIContextKind == DestinationUIContextKind.Backup )
      {
        result.Add( new MediaCheckOptionsControlNew( MediaCheckOptions ).ToExpandableControl( WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );
      }

      return result.ToArray();
    }

    /// <summary>
    /// Unlike the hard drive pool, this list does not depend on engine capabilities. The same
    /// thirteen schemes are always returned, each built with engineCapabilities.
    /// </summary>
    public override BackupScheme[] GetBackupSchemes()
    {
      BackupScheme[] result = new BackupScheme[]
      {
        new BackupSchemes.Portable.QuikStor.QuikStorDailyRotatingFullForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorDailyWeeklyRotatingFullForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorDailyWeeklyMonthlyRotatingFullForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorBasicForDirectory( engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorIntermediateForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorProfessionalForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorGFSForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorNWeekDailyForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorDailyNWeeklyForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorDailyBackupWeeklyRotatingForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorMonthBasedArchiveForDirectory(engineCapabilities),
        new BackupSchemes.Portable.QuikStor.QuikStorDirectoryBasedCustomDailyScheme( engineCapabilities ),
        new BackupSchemes.Portable.QuikStor.QuikStorManualSchemeForDirectory(engineCapabilities),
      };
      foreach ( BackupScheme scheme in result )
        scheme.UI_MediaIconEnum = WelmeVio.BA.Images.MediaImagesType.QuikStor;
      return result;
    }

    protected override void Initialize( bool deserializing )
    {
      base.Initialize( deserializing );
      myActions = new CActions( this );
    }

    #endregion

    /// <summary>
    /// Always false for this destination.
    /// </summary>
    public override bool AllowsNTFSCompression
    {
      get { return false; }
    }


    #region inner class CActions

    /// <summary>
    /// Nested action type that derives from QuikStorDrive.CActions. It keeps the typed owner for
    /// reading scheme, path, threshold and engine capabilities.
    /// </summary>
    [Serializable]
    private class CActions : WelmeVio.BA.BackupDestinations.Portable.QuikStorDrive.CActions
    {
      private QuikStorDriveForDirectory dest;

      public CActions( QuikStorDriveForDirectory dest )
        : base( dest )
      {
        this.dest = dest;
      }

      public override bool SupportsMediaUsage
      {
        get { return true; }
      }

      public override MediaUsageSection MediaUsage( GenericMedium medium, ulong bytesReportedByEngine )
      {

        // The as cast gives null when the current scheme is not an IDirectoryBasedScheme. Both
        // checks below test for null first, and then count it as no hard links and no mirror mode.
        IDirectoryBasedScheme ibs= dest.BackupScheme as IDirectoryBasedScheme;

        // For example, a directory-based scheme with UseHardLinks true gets a
        // SingleInstanceStoreMediaUsageSection. A scheme without the interface, or with hard links
        // off, gets a plain MediaUsageSection.
        MediaUsageSection result = ibs != null && ibs.UseHardLinks ? new SingleInstanceStoreMediaUsageSection() : new MediaUsageSection();

        result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;

        result.Header = string.Format( MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath );

        // Capacity and Used are not set in this method. The content helper gets the mirror flag
        // and the path, but no file extension.
        Helper_AddMediaUsageContentForDirectory( result, ibs != null && ibs.IsMirrorMode, dest.DestinationPath );
        result.Status = BackupReportStatus.Success;

        // The warning step still receives the engine's backup file extension and runs after the
        // status has been set to Success.
        Helper_AddMediaUsageWarning( result, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension );

        return result;
      }

    }

    #endregion
  }
}
