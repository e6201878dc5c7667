/*
 * Describes a removable QuikStor drive used as an image-backup destination. It turns off NTFS
 * compression, network connections, subdirectories and file-and-folder selection, and offers a
 * fixed list of imaging schemes regardless of engine capabilities. Initialize swaps in a nested
 * CActions that reports media usage through ImagingDestinationHelper, using backup versions
 * assigned from outside. That CActions also extends the base destination check with a file-system
 * check when the check mode asks for it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Functional;
using WelmeVio.Help;
using WelmeVio.BA.Help;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Portable.QuikStor;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupReporting;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Manual)]
    public class QuikStorDriveForImaging : QuikStorDrive, IBackupDestinationForImaging
    {
        #region Constructors

        public QuikStorDriveForImaging(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities, WelmeVio.BA.BackupEngines.IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        { }

        public QuikStorDriveForImaging( SerializationInfo info, StreamingContext context )
            : base( info, context )
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Both capability flags are fixed at false for imaging, whatever the base class allows.
        /// </summary>
        public override bool AllowsNTFSCompression
        {
            get { return false; }
        }

        public override bool AllowsNetworkConnection
        {
            get { return false; }
        }

        #endregion

        #region Methods

        // When we are in the UI, we will call this in PopulateGUI
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            // Same layout as the file variant minus the local cache control: the options control
            // always, and the media check control only in the Backup context, both linked to the
            // removable system-protection help entry.
            List<ExpandableSettingControl> cons = new List<ExpandableSettingControl>();
            cons.Add(ExpandableSettingControl.Create(new RemovableDiskDriveOptionsControl(this), lsOptionsTitle, true, WelmeVio.Windows.Forms.Components.PositionPriority.Low, HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableSystemProtection)));

            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup)
            {
                cons.Add(new MediaCheckOptionsControlNew(MediaCheckOptions).ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableSystemProtection)));
            }
            return cons.ToArray();
        }

        // This is the main method that constructs the schemes - must be overridden in sub-classes
        public override BackupScheme[] GetBackupSchemes()
        {
            // Twelve imaging schemes are returned on every call, whether or not the engine
            // supports incremental backups, each tagged below with the QuikStor media icon.
            BackupScheme[] retVal = new BackupScheme[] {
                new QuikStorDailyRotatingFullForImaging(engineCapabilities),
                new QuikStorDailyWeeklyRotatingFullForImaging(engineCapabilities),
                new QuikStorDailyWeeklyMonthlyRotatingFullForImaging(engineCapabilities),
                new QuikStorBasicForImaging(engineCapabilities),
                new QuikStorIntermediateForImaging(engineCapabilities),
                new QuikStorProfessionalForImaging(engineCapabilities),
                new QuikStorGFSForImaging(engineCapabilities),
                new QuikStorNWeekDailyForImaging(engineCapabilities),
                new QuikStorDailyNWeeklyForImaging(engineCapabilities),
                new QuikStorDailyBackupWeeklyRotatingForImaging(engineCapabilities),
                new QuikStorMonthBasedArchiveForImaging(engineCapabilities),
                new QuikStorImagingCustomDailyScheme( engineCapabilities ),
            };

            foreach (BackupScheme scheme in retVal)
                scheme.UI_MediaIconEnum = MediaImagesType.QuikStor;

            return retVal;
        }

        public bool SupportsFilesAndFoldersSelections
        {
            get { return false; }
        }

        /// <summary>
        /// Reads as false; any attempt to set it throws NotSupportedException, so callers must not
        /// assign it.
        /// </summary>
        public bool UseAllAvailableSpaceActive
        {
            get { return false; }
            set { throw new NotSupportedException(); }
        }

        #endregion

        #region SetDefaults and Properties

        protected override void Initialize( bool deserializing ) 
        {
 	        // Base setup runs first so that the actions object and the subdirectory flag set here
 	        // replace whatever the base call left.
 	        base.Initialize( deserializing );

            myActions = new CActions( this );
            _allowsSubdirectory = false;
        }

        #endregion

        /// <summary>
        /// Imaging actions; backupVersions stays null until the owner assigns BackupVersions, and
        /// MediaUsage passes whatever it holds at that moment.
        /// </summary>
        [Serializable]
        protected class CActions : WelmeVio.BA.BackupDestinations.Portable.QuikStorDrive.CActions, IWinImageDestinationActions
        {
            QuikStorDriveForImaging dest;
            string[] backupVersions;

            public CActions(QuikStorDriveForImaging dest)
                : base(dest)
            {
                this.dest = dest; 
            }

            public override bool SupportsMediaUsage
            {
                get
                {
                    return true;
                }
            }

            public override MediaUsageSection MediaUsage( GenericMedium medium, ulong bytesReportedByEngine )
            {
                return ImagingDestinationHelper.GetMediaUsage(dest, backupVersions);
            }

            public override DestinationCheckSection DestinationCheck( DestinationCheckArgs checkArgs )
            {
                if (checkArgs == null)
                    throw new ArgumentNullException("checkArgs");

                DestinationCheckSection retVal = base.DestinationCheck( checkArgs ); //Starting point

                // Once the base result is major warnings or worse, the file-system check is skipped and
                // that result is returned.
                if (retVal.Status >= BackupReportStatus.MajorWarnings)
                    return retVal;

                // Bit test on the check-mode flags: the file-system check runs only when
                // WrappedDestination is among them. For example, a mode without that flag returns
                // the base result unchanged.
                bool run_Helper_DestinationFileSystemCheck = 0 != (checkArgs.CheckMode & DestinationCheckMode.WrappedDestination);

                // The file-system check's result replaces the base result, but if the destination
                // directory is missing, the exception is swallowed and the base result is returned
                // instead.
                if (run_Helper_DestinationFileSystemCheck)
                    try
                    {
                        return Helper_DestinationFileSystemCheck(dest.DestinationPath, retVal); //Error checking
                    }
                    catch (DirectoryNotFoundException)
                    { }

                return retVal; //Fall through
            }

            /// <summary>
            /// Write-only; the stored array feeds the next MediaUsage call.
            /// </summary>
            public string[] BackupVersions
            {
                set
                {
                    backupVersions = value;
                }
            }
        }
    }
}
