/*
 * Defines an optical-drive backup destination that burns finished backup files to disc and always
 * keeps a local cache of them. The constructor enables a cache that keeps one backup, in a temp
 * directory named after the next job key. The nested CActions does the drive work. ReplicateFile
 * collects the files to burn, configures the shared burner, burns and records the result in a
 * ReplicationSection. MediaUsage asks the same burner for capacity and used space. The UI methods
 * supply the option pages, and GetBackupSchemes lists the schemes offered for this destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Portable.Optical;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.BA.BackupSchemes.Portable.Optical.Controls;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Help;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;

using WelmeVio.Data;
using WelmeVio.VBUtils;

using WelmeVio.Help;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Globalization;

using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.Burner;
using WelmeVio.FileCatalogue;
using WelmeVio.Replicator;
using WelmeVio.Software;

namespace WelmeVio.BA.BackupDestinations.Portable {
	/// <summary>
	/// Optical drive destination that burns backup files.
	/// </summary>
	[Serializable, ClassSetting(ClassSectionType.Auto)]
	public class OpticalDriveForFile : OpticalDrive, ILocalBackupCache {

        #region Static Localized Settings
        /// <summary>
        /// Takes two format arguments, the destination path and then the drive description, as
        /// MediaUsage passes them.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2, new string[] { })] private static string lsMediaUsageHeaderFormat = "Contents of {0} ({1})";

        /// <summary>
        /// Loads the localized settings once for the type, so a translated lsMediaUsageHeaderFormat
        /// can replace the default before any instance formats a header.
        /// </summary>
        static OpticalDriveForFile() {
            LocalizedSettings.Load( typeof( OpticalDriveForFile ) );
        }
        #endregion
        #region C'tors
		/// <summary>
		/// The cache directory is the temp path plus "Backups\" plus the key the daemon proxy
		/// reports as next. For example, a TempPath of C:\Temp and a next key of 42 give
		/// C:\Temp\Backups\42.
		/// </summary>
		public OpticalDriveForFile( EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions )
            : base( engineCapabilities, howToTestOptions ) {

            myActions = new CActions( this );
            this.hasLocalCache = true;
            this.localCache = new BackupCache();
            this.localCache.Type = BackupCacheType.KeepNumberOfBackups;
            this.localCache.NumberOfBackupsToKeep = 1;
            this.localCache.Directory = Path.Combine(BasicPreferences.GetInstance().TempPath, "Backups\\" + FlexibleBADaemonProxy.Instance.Jobs.PeekNextJobKey().ToString());
		}

		/// <summary>
		/// Deserialize Constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public OpticalDriveForFile(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Deserialization callback
		/// </summary>
		/// <param name="sender"></param>
        public override void OnDeserialization( object sender ) {
			base.OnDeserialization(sender);

            // Runs after the base callback so that this class's CActions, with burn-based
            // replication, is the one left in place, as in the regular constructor.
            myActions = new CActions( this );
		}
		#endregion

		/// <summary>
		/// CActions class
		/// </summary>
        [Serializable]
		new public class CActions : OpticalDrive.CActions {
			/// <summary>
			/// Typed reference to the owning destination, which gives access to DriveLetter,
			/// WriteSpeed, DestinationPath and engineCapabilities.
			/// </summary>
			private OpticalDriveForFile dest;
			internal CActions(OpticalDriveForFile dest) : base(dest) {
				this.dest = dest;
			}

            public override bool SupportsReplicateFile {
				get {
					return true;
				}
			}
			/// <summary>
			/// Replicate the backup
			/// </summary>
			/// <param name="sourceFilename"></param>
			/// <param name="medium"></param>
			/// <param name="mode"></param>
			/// <returns></returns>
            public override ReplicationSection ReplicateFile( string sourceFilename, GenericMedium medium, BackupMode mode ) {
                // The cast is outside the try, so a medium that is not an OpticalDisc throws
                // InvalidCastException to the caller instead of being recorded as a condition.
                OpticalDisc disc = (OpticalDisc)medium;

                // The burner has to be set up before the overwrite branch below sets its
                // VolumeLabel. This call is outside the try, so a failure here propagates to the
                // caller.
                SetupBurner();

				// A fresh log for each replication. burner_BurnerMessage appends to it while Burn
				// runs.
				burnLog = new StringBuilder();

                ReplicationSection replicationSection = new ReplicationSection( ReplicationType.Burn );
                replicationSection.SourceLocation = sourceFilename;
				// The target is the drive letter followed by a colon, for example 'E' gives "E:".
				replicationSection.TargetLocation = dest.DriveLetter.ToString() + ":";

                ArrayList fileList = new ArrayList();
                // Only an overwrite writes the disc identification files, the volume label and the
                // medium id file, because an append leaves the existing disc contents in place.
                if ( mode == BackupMode.Overwrite ) {
					string[] files = CreateDiscIdFiles();
                    fileList.AddRange( files );
                    // The label of the inserted medium is used only when both that label and its
                    // medium id are non-empty. Otherwise the label of the disc passed in is used.
                    if ( insertedMediumLabel != string.Empty && !this.insertedMediumId.IsEmpty() ) {
						burner.VolumeLabel = insertedMediumLabel;
					} else {
						burner.VolumeLabel = disc.Label;
					}
                    if ( !this.insertedMediumId.IsEmpty() ) {
                        fileList.Add( this.insertedMediumId.SaveToTempFile() );
                    }
                }
                //
                // if there is a '|' in the sourcefile parameter, then there are extra files we need to burn too
                //
                if ( sourceFilename.Contains( "|" ) ) {
                    // Every part goes into the burn list, and the first part is taken as the main
                    // source. For example, "a.bak|b.txt" burns a.bak and b.txt, while
                    // SourceLocation keeps the full string that was set above.
                    string[] fileArr = sourceFilename.Split( '|' );
                    fileList.AddRange( fileArr );
                    sourceFilename = fileArr[ 0 ];
                } else {
					fileList.Add(sourceFilename);
                }

                try {
                    SetupBurner();
                    // Only Append appends. Any other mode burns in overwrite mode.
                    if ( mode == BackupMode.Append ) {
                        burner.Mode = BurnMode.Append;
                    } else {
                        burner.Mode = BurnMode.Overwrite;
                    }
                    burner.BurnFileList = (string[])fileList.ToArray( typeof( string ) );
                    burner.MaxBurnSpeedKB = dest.WriteSpeed;
                    burner.BurnerProgress += new BurnerProgressHandler( burner_BurnerProgress );
                    burner.BurnerMessage += new BurnerMessageHandler( burner_BurnerMessage );

                    // If Burn throws, control goes straight to the catch blocks below, so the
                    // handler removal and the log assignment are skipped.
                    burner.Burn();

                    burner.BurnerProgress -= new BurnerProgressHandler( burner_BurnerProgress );
                    burner.BurnerMessage -= new BurnerMessageHandler( burner_BurnerMessage );

                    // The log is stored only on success. On failure, the exception message goes
                    // into the condition instead.
                    replicationSection.Log = burnLog.ToString();
                    replicationSection.Status = BackupReportStatus.Success;
                } catch ( NotEnoughSpaceException ex ) {
                    // Each known burner exception maps to its own critical condition, and any
                    // other exception falls through to the generic one. Every failure sets the
                    // status to Errors and still returns the section rather than throwing.
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_NOT_ENOUGH_SPACE, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                } catch ( NoDriveException ex ) {
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_NO_DRIVE, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                } catch ( NoDiscInsertedException ex ) {
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_NO_DISC_INSERTED, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                } catch ( EraseFailedException ex ) {
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_ERASE_FAILED, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                } catch ( BurnFailedException ex ) {
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_BURN_FAILED, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                } catch ( Exception ex ) {
                    replicationSection.AddCondition( new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_BURN_ERROR_GENERIC, ex.Message, ex.GetType().ToString() ) );
                    replicationSection.Status = BackupReportStatus.Errors;
                }

                return (replicationSection);
			}

			private void burner_BurnerMessage(string message) {
				burnLog.AppendLine(message);
			}

			/// <summary>
			/// Byte count at the last progress report. It is kept on the instance and is not reset
			/// between ReplicateFile calls.
			/// </summary>
			long bytesTransferred = 0L;
			/// <summary>
			/// Reports only when the count has moved more than 250000 bytes past the last report,
			/// or has reached the total. Counts above the total are clamped. For example, after a
			/// report at 300000, a count of 500000 is skipped and 560000 is reported. A count of
			/// 1050000 against a total of 1000000 is reported as 1000000 of 1000000.
			/// </summary>
			private void burner_BurnerProgress(long bytesBurnt, long totalBytes) {
				if ( bytesBurnt > bytesTransferred + 250000L || bytesBurnt >= totalBytes ) {
					if ( bytesBurnt <= totalBytes ) {
						FireReplicateProgress( bytesBurnt, totalBytes );
					} else {
						FireReplicateProgress( totalBytes, totalBytes );
					}
					bytesTransferred = bytesBurnt;
				}
			}

			public override bool SupportsMediaUsage {
				get { return true; }
			}
            public override MediaUsageSection MediaUsage( GenericMedium medium, ulong bytesReportedByEngine ) {
                MediaUsageSection section = new MediaUsageSection();
				section.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                // The header fills the localized format with the destination path and the drive
                // description.
                section.Header = string.Format( lsMediaUsageHeaderFormat, dest.DestinationPath, dest.DriveDescription );

                // The burner must be ready before its capacity and used space are read.
                SetupBurner();

                section.Capacity = (ulong)burner.MediaCapacity();
                section.Used = (ulong)burner.UsedSpace();
				// Lists the backup files at the destination path, matched by the engine's backup
				// file extension.
				Helper_AddMediaUsageContent( section, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension );

                section.Status = BackupReportStatus.Success;

				// Adds a warning to the section based on the medium and the destination contents,
				// using the threshold copied from the destination above.
				Helper_AddMediaUsageWarning( section, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension );

                return (section);
			}
		}

		#region ILocalBackupCache Members

		/// <summary>
		/// Both values are persisted as settings. The regular constructor sets hasLocalCache to
		/// true and creates the cache.
		/// </summary>
		[Setting] private bool hasLocalCache;
        [Setting] private BackupCache localCache;

        public bool HasLocalCache {
            get {
                return hasLocalCache;
            }
            set {
                hasLocalCache = value;
            }
        }

        public BackupCache LocalCache {
            get {
                return localCache;
            }
            set {
                localCache = value;
            }
        }

        /// <summary>
        /// Reports that a local cache is required whatever HasLocalCache is set to.
        /// </summary>
        public bool MustHaveLocalCache {
            get {
                return true;
            }
        }
		#endregion
		#region UI functions

		/// <summary>
		/// UIGetDestinationControls method
		/// </summary>
		/// <returns></returns>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls( GetDestinationControlsOptions options ) {
            DestinationUIContextKind destinationUIContextKind = options.DestinationUIContextKind;
            List<ExpandableSettingControl> settingControls = new List<ExpandableSettingControl>();

            // The drive options page always comes first. The backup context adds two pages after
            // it, and both use the removable-destination help entry.
            settingControls.Add( new OpticalDriveOptionsControl( this ).ToExpandableControl() );
            // The media check and local cache pages appear only in the backup context, not in
            // other contexts.
            if ( destinationUIContextKind == DestinationUIContextKind.Backup ) {
                settingControls.Add( new MediaCheckOptionsControlNew( this.MediaCheckOptions ).ToExpandableControl( HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );
                settingControls.Add( new LocalBackupCacheControl( this, HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.removable ) ) );
            }

            return (settingControls.ToArray());
		}				
		
		/// <summary>
		/// UIGetWizardControl method
		/// </summary>
		/// <returns></returns>
        protected internal override SettingContainer UIGetWizardControl( GetWizardControlOptions options ) {
            // The wizard shows only the drive options, without the media check or cache pages.
            return new OpticalDriveOptionsControl(this);
        }
		#endregion

        public override BackupScheme[] GetBackupSchemes() {
            // Builds a new array on each call, with five schemes that all share this destination's
            // engine capabilities.
            return new BackupScheme[] {
				new FullDailyWithWeeklyArchives(engineCapabilities),
                new FullDailyArchives(engineCapabilities),
                new OpticalMonthBasedArchives(engineCapabilities),
                new OpticalFileBasedCustomDailyScheme(engineCapabilities),
                new OpticalManualScheme(engineCapabilities)
			};
        }
	}
}
