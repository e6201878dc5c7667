using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using WelmeVio;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.OpenFileManagers;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.IO;
using WelmeVio.Functional;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Replicator.Privileges;
using WelmeVio.SupportedApplications;
using IDesign.Helpers;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Restore.HyperV;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// Handles File Based Backup Engines
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.BackupEngineComponents)]
	public abstract class FileBasedEngine : BackupEngine, ILoggable
	{
		#region Reports

		/// <summary>
		/// Handles all the reports that the FileBasedEngine can store
		/// </summary>
		[Serializable]
		protected class Reports
		{
			/// <summary>
			/// Holds the status of the license
			/// </summary>
			/// <value>Not null</value>
			public LicenseSection LicenseSection;

			private DestinationCheckSection destinationCheck;

			/// <summary>
			/// Holds the task from the current to the primary destination
			/// </summary>
			/// <value>Not Null</value>
			public ReplicationSection Replication;

			/// <summary>
			/// Holds the report of the Open File Copy Operation
			/// </summary>
			/// <value>Not null</value>
			public OpenFileCopySection OpenFileCopy;

			/// <summary>
			/// Holds the report of the Snapshot Operation
			/// </summary>
			/// <value>Not null</value>
			public SnapshotSection Snapshot;

			/// <summary>
			/// Holds report of archive deletion
			/// </summary>
			/// <value>Not null</value>
			public DeleteOldBackupsSection DeleteOldBackups;

            /// <summary>
            /// Holds the report of the MediaUsageSection
            /// </summary>
            public MediaUsageSection MediaUsage;

			/// <summary>
			/// Exceptions that have been thrown by this engine
			/// </summary>
			/// <value>Not null</value>
			public ExceptionSection Exceptions;

			#region Methods

			/// <summary>
			/// Adds a backup cache to the report
			/// </summary>
			/// <param name="c">The cache that was used for this walk</param>
			public void AddBackupCacheReport(BackupCache c)
			{
				// The section is created on first use and starts as Successful, so cache reports
				// from several caches (local, then remote) add to one shared deletion list.
				if (DeleteOldBackups == null)
				{
					DeleteOldBackups = new DeleteOldBackupsSection();
					DeleteOldBackups.Status = BackupReportStatus.Success;
				}

				foreach (string s in c.SuccessfullyDeleted)
					DeleteOldBackups.AddSuccessful(s);
				foreach (string s in c.UnsuccessfullyDeleted)
					DeleteOldBackups.AddUnsuccessful(s);
			}

			private Maybe<EmbeddedEnginesReportSectionsCollection> embeddedEnginesReports;
			public Maybe<EmbeddedEnginesReportSectionsCollection> EmbeddedEnginesReports { 
				get { 
					return embeddedEnginesReports;
				}
			}

			#endregion

			#region Properties

			/// <summary>
			/// Holds the report of the destination check
			/// </summary>
			/// <value>Not null</value>
			public DestinationCheckSection DestinationCheck
			{
				get { return destinationCheck; }
				set
				{
					if (value != null)
					{
						destinationCheck = value;
						// A null value is ignored, so a section once set is never cleared; each
						// new section also rebuilds the embedded engine reports around it, so
						// EmbeddedEnginesReports stays empty until the first non-null assignment.
						embeddedEnginesReports = new EmbeddedEnginesReportSectionsCollection(destinationCheck);
					}
				}
			}

			#endregion
		}

		#endregion

		#region Instructions
		/// <summary>
		/// Holds the backup instructions
		/// </summary>
		[Serializable]
        protected class Instructions : IExecutionDictionaryProvider
		{
			private string fileLocalTarget;
			/// <summary>
			/// Holds the full path and filename specification for the destination of the primary backup activity
			/// </summary>
			/// <value>May be empty, but not null</value>
			public string FileLocalTarget
			{
				get { return fileLocalTarget; }
				set
				{
					fileLocalTarget = value;

					//Notify that this value is changed, so that pre and post scripts can use it.
                    OnBackupFilenameChanged();
				}
			}

			private Maybe<string> targetPath;

			public Maybe<string> TargetPath
			{
				get { return targetPath; }
				set { targetPath = value; }
			}

			/// <summary>
			/// Should a copy of the backup be copied to FileCopyTarget?
			/// </summary>
			public bool FileCopy;
			public string FileCopyTarget;
			public bool FTPFile;

			/// <summary>
			/// Holds the display target. The display target may be either a path or another way to identify the
			/// </summary>
			/// <value>Not null, may contain string.Empty</value>
			public string DisplayTarget
			{
				get { return (displayTarget == string.Empty) ? FileLocalTarget : displayTarget; }
				set { displayTarget = value; }
			}

            /// <summary>
            /// With 'allow multiple instance in parallel' enabled, FTP temp folder is overwritten
            /// so store job name
            /// </summary>
            public string JobName { get; set; }

            /// <summary>
            /// With 'allow multiple instance in parallel' enabled, FTP temp folder is overwritten
            /// so store machine name
            /// </summary>
            public string MachineName { get; set; }

            /// <summary>
            /// With 'allow multiple instance in parallel' enabled, FTP temp folder is overwritten
            /// so store sequence number
            /// </summary>
            public int SequenceNumber { get; set; }

			/// <summary>
			/// Holds the runtime instance with which the task was put together
			/// </summary>
			private RuntimeInstance runtimeInstance;

			/// <summary>
			/// Holds the active path for the media
			/// </summary>
			public string MediumPath;

			/// <summary>
			/// Holds the path that should be used on the destination medium
			/// </summary>
			private string backupPath;

			/// <summary>
			/// Holds the backup medium
			/// </summary>
			public GenericMedium Medium;

			/// <summary>
			/// Holds the destination
			/// </summary>
			public BackupDestination Destination;

			/// <summary>
			/// Holds the local directory from which the files are replicated to the primary target
			/// </summary>
			public BackupCache LocalBackupCache;

			/// <summary>
			/// Holds the directory where the content of the medium will be replicated to
			/// </summary>
			public BackupCache RemoteBackupCache;

			/// <summary>
			/// Should NTFS settings (compression or encryption) be set on the current media target
			/// </summary>
			public bool NTFSSettings;

			/// <summary>
			/// Holds the state that the NTFS settings should be in
			/// </summary>
			public NTFSState NTFSState;

			/// <summary>
			/// Holds the directory that should be used when setting the NTFS state
			/// </summary>
			public string NTFSDirectory;

			/// <summary>
			/// Holds the list of drives for backup
			/// </summary>
			public string[] DriveList;

			/// <summary>
			/// Should we eject the media after backup (backup scheme)
			/// </summary>
			public bool EjectAfterBackup_Scheme;

			/// <summary>
			/// Should we eject the media after backup (destination)
			/// </summary>
			public bool EjectAfterBackup_Destination;

			/// <summary>
			/// Holds the mode in which the backup should be written
			/// </summary>
			public BackupMode BackupMode;

			/// <summary>
			/// Holds the method which should be used
			/// </summary>
			public BackupMethod BackupMethod;

			/// <summary>
			/// Holds the runtime instance with which the task was put together
			/// </summary>
			public RuntimeInstance RuntimeInstance
			{
				get { return runtimeInstance; }
				set { runtimeInstance = value; }
			}

			/// <summary>
			/// Overwrites ri.BackupPath with the name the backup scheme gives for this frequency
			/// before the path is derived from it. When no scheme applies, or the frequency has no
			/// case, the path already on ri is kept.
			/// </summary>
			public void SetupRuntimeInstance(RuntimeInstance ri, string jobName, string machineName, int sequenceNumber)
			{
				//load settings
                if (Destination != null && Destination.BackupScheme != null)
                {
                    var fbs = Destination.BackupScheme as IFileBasedScheme;
                    var dbs = Destination.BackupScheme as IDirectoryBasedScheme;
                    // File-naming schemes are checked before directory schemes. A directory scheme
                    // in mirror mode keeps the path already on the runtime instance.
                    if (fbs != null && fbs.AllowFileNaming) //file based backup scheme?
                    {
                        var tbs = Destination.BackupScheme as IFileBasedCustomScheme;
                        if (tbs != null)
                        {
                            // Get the filename that belongs to this instance - this is based on the backup scheme that was used
                            switch (ri.FrequencyType)
                            {
                                case FrequencyType.Specific:
                                    ri.BackupPath = tbs.BackupFilename;
                                    break;
                                case FrequencyType.Weekly:
                                    ri.BackupPath = tbs.WeeklyBackupName;
                                    break;
                                case FrequencyType.Monthly:
                                    ri.BackupPath = tbs.MonthlyBackupName;
                                    break;
                                case FrequencyType.Quarterly:
                                    ri.BackupPath = tbs.QuarterlyBackupName;
                                    break;
                                case FrequencyType.Yearly:
                                    ri.BackupPath = tbs.YearlyBackupName;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Get the filename that belongs to this instance - this is based on the backup scheme that was used
                            ri.BackupPath = fbs.BackupFilename;
                        }
                    }
                    else if (dbs != null && dbs.IsMirrorMode == false)
                    {
                        var dirtbs = Destination.BackupScheme as WelmeVio.BA.BackupSchemes.IDirectoryBasedCustomScheme;
                        if (dirtbs != null)
                        {
                            // Get the filename that belongs to this instance - this is based on the backup scheme that was used
                            switch (ri.FrequencyType)
                            {
                                case FrequencyType.Specific:
                                    ri.BackupPath = dirtbs.BackupDirectory;
                                    break;
                                case FrequencyType.Weekly:
                                    ri.BackupPath = dirtbs.WeeklyBackupName;
                                    break;
                                case FrequencyType.Monthly:
                                    ri.BackupPath = dirtbs.MonthlyBackupName;
                                    break;
                                case FrequencyType.Quarterly:
                                    ri.BackupPath = dirtbs.QuarterlyBackupName;
                                    break;
                                case FrequencyType.Yearly:
                                    ri.BackupPath = dirtbs.YearlyBackupName;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Get the filename that belongs to this instance - this is based on the backup scheme that was used
                            ri.BackupPath = dbs.BackupDirectory;
                        }
                    }
                }

				RuntimeInstance = ri;

				// The path is sanitised and then stripped of leading and trailing backslashes so
				// that Path.Combine treats it as relative. For example "\Weekly\b.bkf" becomes
				// "Weekly\b.bkf"; left rooted, Path.Combine("D:\Dest", "\Weekly\b.bkf") would drop
				// the destination root and return "\Weekly\b.bkf".
				backupPath = PathHandler.SanitizePath(ri.BackupPath);
				backupPath = backupPath.Trim('\\');

				BackupMethod = ri.Method;
				BackupMode = ri.Mode;
				EjectAfterBackup_Scheme = ri.EjectAfterBackup;

                JobName = jobName;
                MachineName = machineName;
                SequenceNumber = sequenceNumber;
			}

            /// <summary>
            /// Indicates that the copy target, not the local cache, is the primary destination
            /// </summary>
            public bool CopyTargetIsPrimaryDestination;
			/// <summary>
			/// Takes care of setting up the correct hardware
			/// </summary>
			/// <param name="destination">The destination to work with</param>
			/// <param name="medium">The medium to use for backups</param>
			protected bool SetupHardware(BackupDestination destination, GenericMedium medium)
			{
				Destination = destination;
				Medium = medium;
				SetupDestinationParameters();
                return true;
			}

			/// <summary>
			/// Setup destination parameters
			/// </summary>
			/// <returns>false if not set up</returns>
			public bool SetupDestinationParameters()
			{
				bool rv = false;

				string mediumRootPath = string.Empty;

				// mediumRootPath stays empty for destinations without a destination path, so the
				// targets combined below are then relative to backupPath alone.
				if (Destination is IBackupDestinationWithDestinationPath)
				{
					IBackupDestinationWithDestinationPath destWithPath = (IBackupDestinationWithDestinationPath)Destination;
					mediumRootPath = destWithPath.DestinationPath;
				}

				if (Destination.InnerDestination is PortableDestination)
				{
					PortableDestination portable = (PortableDestination)Destination.InnerDestination;
					this.EjectAfterBackup_Destination = portable.EjectAfterBackup;

					if (Destination.InnerDestination is RemovableDiskDrive)
					{
						if (!(Destination is ILocalBackupCache))
							throw new ApplicationException("The file based engine only supports RemovableDiskDrives that implement ILocalBackupCache");

						RemovableDiskDrive d = (RemovableDiskDrive)Destination.InnerDestination;
						ILocalBackupCache c = (ILocalBackupCache)Destination;

						// With a local cache, the backup is written to the local cache directory
						// first and then copied to the medium. The copy target is the primary
						// destination, and any medium cache becomes the remote cache rooted at the
						// medium path.
						if (c.HasLocalCache)
						{
							this.FileCopy = true;
							FileLocalTarget = Path.Combine(c.LocalCache.Directory, backupPath);
							FileCopyTarget = Path.Combine(mediumRootPath, backupPath);
							CopyTargetIsPrimaryDestination = true;
							LocalBackupCache = new LocalBackupCache(c.LocalCache, getCatalogues);

							if (Medium.HasCache)
							{
								RemoteBackupCache = new RemoteBackupCache(Medium.Cache);
								RemoteBackupCache.Directory = mediumRootPath;
							}
						}
						else
						{
							this.FileCopy = false;
							FileLocalTarget = Path.Combine(mediumRootPath, backupPath);

							if (Medium.HasCache)
							{
								LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
								LocalBackupCache.Directory = mediumRootPath;
							}
						}

						MediumPath = mediumRootPath;

						if (d.NTFSCompression)
						{
							this.NTFSSettings = true;
							NTFSState = NTFSState.Compression;
							NTFSDirectory = d.DestinationPath;
						}
						else
							this.NTFSSettings = false;

						rv = true;
					}
					if (Destination.InnerDestination is HardDrivePool)
					{
						HardDrivePool p;
						p = (HardDrivePool)Destination.InnerDestination;
						ILocalBackupCache c = p as ILocalBackupCache;

						if (c != null && c.HasLocalCache)
						{
							this.FileCopy = true;
							FileLocalTarget = Path.Combine(c.LocalCache.Directory, backupPath);
							FileCopyTarget = Path.Combine(mediumRootPath, backupPath);
							CopyTargetIsPrimaryDestination = true;
							LocalBackupCache = new LocalBackupCache(c.LocalCache, getCatalogues);

							if (Medium.HasCache)
							{
								RemoteBackupCache = new RemoteBackupCache(Medium.Cache);
								RemoteBackupCache.Directory = mediumRootPath;
							}
						}
						else
						{
							this.FileCopy = false;
							FileLocalTarget = Path.Combine(mediumRootPath, backupPath);

							if (Medium.HasCache)
							{
								LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
								LocalBackupCache.Directory = mediumRootPath;
							}
						}

						if (p.NTFSCompression || p.NTFSEncryption)
						{
							NTFSSettings = true;

							if (p.NTFSEncryption)
								NTFSState = NTFSState.Encryption;
							else
								NTFSState = NTFSState.Compression;

							NTFSDirectory = p.DestinationPath;
						}
						else
							NTFSSettings = false;

						MediumPath = mediumRootPath;
						rv = true;
					}

					if (Destination.InnerDestination is HighRelySystemForFile)
					{
						HighRelySystemForFile p = (HighRelySystemForFile)Destination.InnerDestination;
						HighRelyCaddy c = (HighRelyCaddy)Medium;

						// When the inner destination is the destination itself, the path is taken
						// from the drive that holds this caddy. Otherwise the destination path is
						// used.
						string path = (Destination.InnerDestination == Destination) ? ((HighRelySystem)p).GetDriveFor(c).FullPath : mediumRootPath;

						if (p.HasLocalCache)
						{
							this.FileCopy = true;
							FileLocalTarget = Path.Combine(p.LocalCache.Directory, backupPath);
							FileCopyTarget = Path.Combine(path, backupPath);
							CopyTargetIsPrimaryDestination = true;
							LocalBackupCache = new LocalBackupCache(p.LocalCache, getCatalogues);

							if (Medium.HasCache)
							{
								RemoteBackupCache = new RemoteBackupCache(Medium.Cache);
								RemoteBackupCache.Directory = path;
							}
						}
						else
						{
							this.FileCopy = false;
							FileLocalTarget = Path.Combine(path, backupPath);

							if (Medium.HasCache)
							{
								LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
								LocalBackupCache.Directory = path;
							}
						}
					}
				}
				else if (Destination.InnerDestination is FixedDestination)
				{
					if (Destination.InnerDestination is NASForFile)
					{
						NASForFile p = (NASForFile)Destination.InnerDestination;

						if (p.HasLocalCache)
						{
							this.FileCopy = true;
							FileLocalTarget = Path.Combine(p.LocalCache.Directory, backupPath);
							FileCopyTarget = Path.Combine(mediumRootPath, backupPath);
							CopyTargetIsPrimaryDestination = true;
							LocalBackupCache = new LocalBackupCache(p.LocalCache, getCatalogues);

							if (Medium.HasCache)
							{
								RemoteBackupCache = new RemoteBackupCache(Medium.Cache);
								RemoteBackupCache.Directory = mediumRootPath;
							}
						}
						else
						{
							this.FileCopy = false;
							FileLocalTarget = Path.Combine(mediumRootPath, backupPath);

							if (Medium.HasCache)
							{
								LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
								LocalBackupCache.Directory = mediumRootPath;
							}
						}
						MediumPath = p.DestinationPath;
						rv = true;
					}
					if (Destination.InnerDestination is FTPServerForFile)
					{
						FTPServerForFile p = (FTPServerForFile)Destination.InnerDestination;
						// FTP backups are always staged in the local cache directory; StepFTPFile
						// then sends that file to the server.
						FileLocalTarget = Path.Combine(p.LocalCache.Directory, backupPath);

						FTPFile = true;
						LocalBackupCache = new LocalBackupCache(p.LocalCache, getCatalogues);
						if (Medium.HasCache)
						{
							//The cache manager only manages byte quota etc. The actual cache
							//for FTP is only the local staging area, the cached files have already been
							//sent to the destination at this point
							RemoteBackupCache = new FTPBackupCache(Medium.Cache, p);
						}

						rv = true;
					}
					if (Destination.InnerDestination is LocalDirectoryForFile)
					{
						LocalDirectoryForFile p = (LocalDirectoryForFile)Destination.InnerDestination;

						FileLocalTarget = Path.Combine(mediumRootPath, backupPath);

						if (Medium.HasCache)
						{
							LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
							LocalBackupCache.Directory = mediumRootPath;
						}

						// The copy-to cache holds a second copy. CopyTargetIsPrimaryDestination is
						// not set here, so the local target stays primary.
						if (p.HasCopyToCache)
						{
							RemoteBackupCache = new RemoteBackupCache(p.CopyToCache);
							FileCopyTarget = Path.Combine(p.CopyToCache.Directory, backupPath);
							this.FileCopy = true;
						}

						rv = true;
					}
					if (Destination.InnerDestination is ISCSIForFile)
					{
						ISCSIForFile p = (ISCSIForFile)Destination.InnerDestination;

						if (p.HasLocalCache)
						{
							this.FileCopy = true;
							FileLocalTarget = Path.Combine(p.LocalCache.Directory, backupPath);
							FileCopyTarget = Path.Combine(mediumRootPath, backupPath);
							CopyTargetIsPrimaryDestination = true;
							LocalBackupCache = new LocalBackupCache(p.LocalCache, getCatalogues);

							if (Medium.HasCache)
							{
								RemoteBackupCache = new RemoteBackupCache(Medium.Cache);
								RemoteBackupCache.Directory = mediumRootPath;
							}
						}
						else
						{
							this.FileCopy = false;
							FileLocalTarget = Path.Combine(mediumRootPath, backupPath);

							if (Medium.HasCache)
							{
								LocalBackupCache = new LocalBackupCache(Medium.Cache, getCatalogues);
								LocalBackupCache.Directory = mediumRootPath;
							}
						}

						// The report shows the relative backup path for this destination instead
						// of the full local target.
						DisplayTarget = backupPath;

						MediumPath = p.DestinationPath;
						rv = true;
					}
				}
				// False when no branch above matched the inner destination type, so no targets
				// were set up.
				return rv;
			}

			/// <summary>
			/// Occurs whenever a field/property is changed after the task and any variable has been replaced in the command invocation
			/// </summary>
            [field: NonSerialized]
            public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;
			/// <summary>
			/// Fires the ExecutionDictionaryChanged event
			/// </summary>
			/// <param name="dictionaryEntry">Contains information about the changed field/property</param>
			protected ReplaceableVariable OnExecutionDictionaryChanged(ReplaceableVariable dictionaryEntry)
			{
                ExecutionDictionaryChangedEventArgs ea = new ExecutionDictionaryChangedEventArgs(dictionaryEntry);
                EventsHelper.UnsafeFire(ExecutionDictionaryChanged, this, ea);
				return dictionaryEntry;
			}

			private string displayTarget = string.Empty;
			/// <summary>
			/// Announces the current backup filename through the ExecutionDictionaryChanged event
			/// </summary>
			private ReplaceableVariable OnBackupFilenameChanged()
			{
				string backupFilename = FileLocalTarget;

                return OnExecutionDictionaryChanged(new ReplaceableVariable(
                    BackupEngine.nBackupFilename, BackupEngine.dBackupFilename, backupFilename)
                );
			}

            public virtual ReplaceableVariable[] GetReplaceableVariables()
            {
                // Raises ExecutionDictionaryChanged as a side effect while building the list.
                ArrayList replaceableVariables = new ArrayList(){ OnBackupFilenameChanged() };

                return (ReplaceableVariable[])replaceableVariables.ToArray(typeof(ReplaceableVariable));
            }

			/// <summary>
			/// Yields no catalogues by default; derived instructions override it to feed the local
			/// backup cache.
			/// </summary>
			protected virtual IEnumerable<Traverser.Path> getCatalogues(Traverser.Path.Component backupPath)
			{
				yield break;
			}
		}

		#endregion

		[NonSetting] protected Reports ea;
		[NonSetting] protected Instructions eb;
		[NonSetting] private BASnapshotManager snapshotManager;

		/// <summary>
		/// Should bypass FileCopy step as the catalogue rootpath already exists in the Destination (scheme)
		/// </summary>
		[NonSetting] protected bool bypassFileCopyStep = false;

		[LocalizedSetting] protected static string lsUnableToSetNTFSEncryption = "Unable to set NTFS encryption";
		[LocalizedSetting] protected static string lsUnableToSetNTFSCompression = "Unable to set NTFS compression";
		[NonSetting] private ActivityProgressive fileCopyActivity;
		[NonSetting] private ulong totalBytesTransferred;
		/// <summary>
		/// -1 never matches a second value (0–59), so the first callback always updates progress.
		/// </summary>
		[NonSetting] private int copyActivitySecoundCounter = -1;
		[NonSetting] private bool endReached = false;

		[NonSetting] private ActivityProgressive ftpProgress;
		[NonSetting] private int ftpActivitySecoundCounter = -1;

		#region CreateEngine

		/// <summary>
		/// Constructor
		/// </summary>
		public FileBasedEngine() { }

		/// <summary>
		/// Used by the serialization architecture.
		/// This constructor exists because the BackupEngine object will be serialized when backups are ran in the background
		/// </summary>
		/// <param name="info">Used by the serialization architecture</param>
		/// <param name="context">Used by the serialization architecture</param>
		public FileBasedEngine(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Loads the localized settings once per process, before any instance uses them.
		/// </summary>
		static FileBasedEngine()
		{
			LocalizedSettings.Load(typeof(FileBasedEngine));
		}

		#endregion

		#region Engine Steps

		#region StepCheckDestination

		/// <summary>
		/// Makes sure that the destination is ready for backups - ie that the drives are setup etc.
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepDestinationCheck(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string title = FileBasedEngineSteps.CheckingDestination;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepCheckDestination", title);
				LogMethodEnd(true);
				return true;
			}

			Activity res = root["StepCheckDestination"];

			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();

			if (eb.Destination.Actions.SupportsDestinationCheck)
			{
				bool result;
				using (ProtectedDestinationAccessor accessor = GrantProtectorAccess(eb.Destination, ProtectorFilterHandlingPolicy.KeepNew))
				{
					ea.DestinationCheck = eb.Destination.Actions.DestinationCheck(new DestinationCheckArgs(eb.Medium, eb.BackupMode));
				}

				if (eb.Destination is IBackupDestinationWithDestinationPath)
				{
					// An empty target path triggers one re-run of the parameter setup. If the path
					// is still empty, the backup is aborted before mounting, with an
					// iSCSI-specific condition for iSCSI destinations.
					Maybe<String> checkTargetPath = this.eb.TargetPath;

					if (EnumerableEx.IsNullOrEmpty(checkTargetPath.FromMaybe(null)))
					{
						this.eb.SetupDestinationParameters();

						checkTargetPath = this.eb.TargetPath;

						if (EnumerableEx.IsNullOrEmpty(checkTargetPath.FromMaybe(null)))
						{
							this.ea.DestinationCheck.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, eb.Destination is ISCSI ? BackupConditionEnum.ISCSI_CANNOT_MOUNT : BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE, "", ""));
							LogDebug("targetPath is empty", "Destination check - targetPath empty - aborting backup");
							this.FinaliseActivity(res, this.ea.DestinationCheck.Status);
							LogMethodEnd(false);
							return false;
						}
					}
				}

				// Mounting records its problems in the same destination check section, so the
				// status tested below covers both the check and the mount.
				eb.Destination.Actions.Mount(this.ea.DestinationCheck);

				//Some drive-letters may have changed during drive mounting - update our instructions with the correct ones
				if (eb.Destination is IHaveChangeableDriveLetter && ((IHaveChangeableDriveLetter)eb.Destination).DriveLetterHasChanged)
				{
					this.eb.SetupDestinationParameters();
				}

				// Relies on BackupReportStatus being ordered by severity: every status below
				// Failed, including warnings, lets the backup go on.
				result = (ea.DestinationCheck.Status < BackupReportStatus.Errors ) ? true : false;

				// A destination that is still in use by a rapidly recovered VM fails the check
				// even when everything else passed.
				if (result && DestinationCheckerForVMRR.CheckDestinationForRapidRecoveredVM(eb.Destination, ea.DestinationCheck))
				{
					result = false;
				}

				FinaliseActivity(res, ea.DestinationCheck.Status);
				LogMethodEnd(result);
				return result;
			}
			else
			{
				// Reached only when the step sequence includes this step for a destination whose
				// actions do not support a destination check.
				throw new InvalidOperationException("The destination does not support DestinationCheck, but StepDestinationCheck was called. This is an error in the Instructions.SetupHardware code, and should not occur!");
			}
		}

		/// <summary>
		/// Checks if it is possible to write to the local directory - everything else is ignored
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepCheckFileDestination(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string title = FileBasedEngineSteps.PrepareForFileBackup;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepCheckFileDestination", title);
				LogMethodEnd(true);
				return true;
			}

			Activity res = root["StepCheckFileDestination"];

			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();

			// Destinations without a check step get an empty Successful section here, so
			// conditions can still be added below.
			if (ea.DestinationCheck == null)
			{
				ea.DestinationCheck = new DestinationCheckSection();
				ea.DestinationCheck.Status = BackupReportStatus.Success;
			}

			bool result = true;
			ActivityStatus activityStatus = ActivityStatus.Success;

			bool primarySucceeded = false;

			try
			{
				BackupCondition c = null;

				if (!PathHandler.IsPathRooted(eb.FileLocalTarget))
				{
					c = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_DIRECTORY_DOES_NOT_EXIST, "No directory has been specified.", "Destination Check");
				}
				else
				{
					if (CheckFile(eb.FileLocalTarget, ref c))
					{
						// Sweet baby, it works!
						c = null;
					}
				}

				if (c != null )
				{
					ea.DestinationCheck.AddCondition(c);

					result = false;
					primarySucceeded = false;
				}
				else
				{
					primarySucceeded = true;
				}

				bool copyTargetPathSucceeded = false;
				if (eb.FileCopy)
				{
					c = null;
					if (!PathHandler.IsPathRooted(eb.FileCopyTarget))
					{
						c = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_DIRECTORY_DOES_NOT_EXIST, "No directory has been specified.", "Destination Check");
					}
					else
					{
						if (CheckFile(eb.FileCopyTarget, ref c))
						{
							// Sweet baby, it works!
							c = null;
						}
					}

					if (c != null)
					{
						ea.DestinationCheck.AddUnsuccessful(eb.FileCopyTarget);
						ea.DestinationCheck.AddCondition(c);

						result = false;
					}
					else
					{
						ea.DestinationCheck.AddSuccessful(eb.FileCopyTarget);
						copyTargetPathSucceeded = true;
					}

					// Failure of only the secondary location does not fail the backup. The backup
					// continues on whichever location works, with a warning, an
					// Uncertain_NotCompleted status and the copy step skipped. For example, with a
					// local cache (copy target primary) and an unreachable cache, the backup is
					// written directly to the copy target.
					if ( ( primarySucceeded || copyTargetPathSucceeded ) && ( ( !copyTargetPathSucceeded && !eb.CopyTargetIsPrimaryDestination ) || ( !primarySucceeded && eb.CopyTargetIsPrimaryDestination ) ) )
					{
						BackupCondition locationUnavailable = new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE,
							primarySucceeded ? eb.FileCopyTarget : eb.FileLocalTarget, "");

						ea.DestinationCheck.AddCondition( locationUnavailable );
						ea.DestinationCheck.Status = BackupReportStatus.Unknown;

						activityStatus = ActivityStatus.Warning;
						// Overrides the false set above, because one location is still usable.
						result = true;
						bypassFileCopyStep = true;

						if ( !primarySucceeded )
						{
							// When the primary failed, the backup is written straight to the copy
							// target. FileLocalTarget's setter then announces the new filename to
							// scripts.
							eb.FileLocalTarget = eb.FileCopyTarget;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any unexpected exception fails the step and is recorded as a condition on the
				// destination check rather than propagated.
				ExceptionSection exceptionReport = new ExceptionSection(BackupConditionEnum.UNHANDLED_EXCEPTION_ZIP_ENGINE, e);

				LogError(ErrorLevel.Error, BackupConditionEnum.UNHANDLED_EXCEPTION_ZIP_ENGINE, e);
				this.ea.DestinationCheck.AddCondition(exceptionReport.Conditions[0]);
				result = false;
			}

			if (!result)
			{
				activityStatus = ActivityStatus.Error;
			}

			res.End(activityStatus);
			LogMethodEnd(result);
			return result;
		}

		/// <summary>
		/// This function checks to see if it is possible to write to the specified file
		/// </summary>
		/// <param name="filename">The file which should be tested</param>
		/// <param name="condition">Will contain the error should an error occur</param>
		/// <returns>Indicates if the file can be written to</returns>
		public static bool CheckFile(string filename, ref BackupCondition condition)
		{
			EventLog.LogMethodStart(thisLogCategory.Category, filename, condition);

			FileInfo fi = new FileInfo(filename);
			// Creating the directory is attempted quietly; failure shows up only through the
			// second existence check as DirectoryDoesntExist.
			if (!Directory.Exists(fi.DirectoryName))
			{
				//Try to create it
				try
				{
					Directory.CreateDirectory(fi.Directory.FullName);
				}
				catch
				{

				}
			}
			if (!Directory.Exists(fi.DirectoryName))
				condition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_DIRECTORY_DOES_NOT_EXIST, fi.DirectoryName, string.Empty);
			else
			{
				try
				{
					// Reaches true only when the permission check throws nothing. Each exception
					// type is mapped to its own critical condition in the ref parameter.
					FileRoutines.CheckFilePermissions(filename);
					EventLog.LogMethodEnd(thisLogCategory.Category, true);
					return true;
				}
				catch (UnauthorizedAccessException ae)
				{
					EventLog.LogUnhandledException(thisLogCategory.Category, "CF", ae);
					condition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED, ae.Message, ae.GetType().ToString());
				}
				catch (IOException ioe)
				{
					EventLog.LogUnhandledException(thisLogCategory.Category, "CF", ioe);
					condition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.ZIP_IOEXCEPTION, ioe.Message, ioe.GetType().ToString());
				}
				catch ( Exception e )
				{
					EventLog.LogUnhandledException(thisLogCategory.Category, "CF", e);
					condition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.ZIP_UNSPECIFIED_ZIPENGINE_EXCEPTION, e.Message, e.GetType().ToString());
				}
			}

			EventLog.LogMethodEnd(thisLogCategory.Category, false);
			return false;
		}

		#endregion

		#region Cache

		/// <summary>
		/// Surrounds the backup operation, so that the backup is written to the local backup cache directory, which may be a local disk in the machine
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepLocalBackupCacheActivate(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			// The cache is activated only on a real run. Init and dry runs do nothing and report
			// success.
			if (stepCommand == StepCommand.RunStep)
			{
				eb.LocalBackupCache.ActivateCache();
			}

			LogMethodEnd(true);
			return true;
		}

		/// <summary>
		/// Surrounds the backup operation, so that the backup is written to the local backup cache directory, which may be a local disk in the machine
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepLocalBackupCacheDeactivate(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			// Exceptions from deactivating or reporting the cache are swallowed, so cleanup never
			// fails the backup.
			try
			{
				eb.LocalBackupCache.DeactivateCache();
				ea.AddBackupCacheReport(eb.LocalBackupCache);
			}
			catch
			{
			}
			LogMethodEnd(true);
			return true;
		}

		#endregion

		#region FileCopy

		/// <summary>
		/// Copies a file from the local catalogue directory to the secondary one
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepCopyFile(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string title = FileBasedEngineSteps.Copy;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityProgressive("CopyFile", title, ProgressType.Bytes);

				LogMethodEnd(true);
				return true;
			}

			ActivityProgressive res = (ActivityProgressive)root["CopyFile"];

			// Also skipped when the destination check already switched to a single target, since
			// source and copy target would then be the same file.
			if (stepCommand == StepCommand.SkipStep || bypassFileCopyStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();

			ea.Replication = new ReplicationSection(ReplicationType.Copy);
			ea.Replication.SourceLocation = eb.FileLocalTarget;
			ea.Replication.TargetLocation = eb.FileCopyTarget;

			try
			{
				FileInfo curDisk = new FileInfo(eb.FileLocalTarget);
				FileInfo newDisk = new FileInfo(eb.FileCopyTarget);
				// Progress is measured against the source file length in bytes.
				res.MaxProgress = curDisk.Length;
				res.CurrentProgress = 0;

				// The remote cache is told the incoming size before the copy.
				if (eb.RemoteBackupCache != null)
					eb.RemoteBackupCache.ActivateCache(curDisk.Length);

				#region attempt 1, native method
				bool success = false;
				#region Copy file using native methods
				CopyFileOptions opt;
				// Windows 2000 gets no copy options. Later systems allow encrypted files to be
				// copied to targets that cannot keep the encryption.
				if (WindowsInfo.Instance.Is2000)
					opt = CopyFileOptions.None;
				else
					opt = CopyFileOptions.AllowDecryptedDestination;

				try
				{
					FileRoutines.CopyFile(curDisk, newDisk, opt, copyFileCallback, res);
					success = true;
				}
				catch
				{
				}
				#endregion

				#endregion

				#region attempt 2, managed method
				// Fallback when the native copy throws. The backup privilege is enabled and the
				// file is copied through a backup stream, whose progress arrives through
				// OnBytesWrittenDuringFileCopy. An exception here fails the replication below.
				if (!success)
				{
					//well - first attempt didnt work - lets try using the managed methods
					fileCopyActivity = res;

					totalBytesTransferred = 0;
					new Privilege( "SeBackupPrivilege" ).Enable();
					BackupStream.CopyFile(curDisk.FullName, newDisk.FullName, OnBytesWrittenDuringFileCopy, false);
				}
				#endregion

				ea.Replication.Status = BackupReportStatus.Success;
				res.End(ActivityStatus.Success);
			}
			catch (Exception e)
			{
				LogUnhandledException("SFC", e);
				BackupCondition c = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_FILE_COPY_ERROR, e.Message, e.GetType().ToString());
				ea.Replication.AddCondition(c);
				this.ea.Replication.Status = BackupReportStatus.Errors;
				res.End(ActivityStatus.Error);
			}

			// Runs whether the copy succeeded or failed, so the remote cache is always deactivated
			// and its deletions are reported.
			if (eb.RemoteBackupCache != null)
			{
				eb.RemoteBackupCache.DeactivateCache();
				ea.AddBackupCacheReport(eb.RemoteBackupCache);
			}

			// Always true: a failed copy is recorded in the replication report and activity, not
			// in the step result, so later steps still run.
			LogMethodEnd(true);
			return true;
		}

		protected void OnBytesWrittenDuringFileCopy(ulong size)
		{
			totalBytesTransferred += size;
			// Written bytes are clamped to MaxProgress, and reaching it forces a final update even
			// within the same second.
			if (totalBytesTransferred >= fileCopyActivity.MaxProgress)
			{
				totalBytesTransferred = (ulong)fileCopyActivity.MaxProgress;
				endReached = true;
			}
			// The UI is updated at most once per wall-clock second, plus once at the end. DoEvents
			// keeps Windows Forms responsive during the managed copy.
			if ((WelmeVio.DateTimeEx.Now.Second != copyActivitySecoundCounter) || endReached)
			{
				fileCopyActivity.CurrentProgress = totalBytesTransferred;
				copyActivitySecoundCounter = WelmeVio.DateTimeEx.Now.Second;
				System.Windows.Forms.Application.DoEvents();
			}
		}
		/// <summary>
		/// Handles the progress indicator when copying a file
		/// </summary>
		/// <param name="src">The file being copied from</param>
		/// <param name="dst">The file being copied to</param>
		/// <param name="state">The progress activity (ActivityProgressive object)</param>
		/// <param name="totalFileSize">The total size of the file</param>
		/// <param name="totalBytesTransferred">The total bytes transfered</param>
		/// <returns>Returns Continue - cannot be cancelled</returns>
		private CopyFileCallbackAction copyFileCallback(FileInfo src, FileInfo dst, object state, long totalFileSize, long totalBytesTransferred)
		{
			// Same once-per-second throttle as the managed path. The callback always returns
			// Continue, so the native copy cannot be cancelled from here.
			if (WelmeVio.DateTimeEx.Now.Second != copyActivitySecoundCounter)
			{
				ActivityProgressive dest = (ActivityProgressive)state;
				dest.CurrentProgress = totalBytesTransferred;
				copyActivitySecoundCounter = WelmeVio.DateTimeEx.Now.Second;
			}
			return CopyFileCallbackAction.Continue;
		}

		#endregion

		#region NTFSAttributeSet

		/// <summary>
		/// Sets NTFS encryption or compression on the destination directory
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepNTFSAttributeSet(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			string title = FileBasedEngineSteps.NTFSAttributeSet;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepNTFSAttributeSet", title);
				LogMethodEnd(true);
				return true;
			}

			Activity res = root["StepNTFSAttributeSet"];

			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();

			// Encryption takes precedence over compression when the settings were built. Failing
			// to set either only produces a warning and never fails the backup.
			if (eb.NTFSState == NTFSState.Encryption)
			{
				try
				{
					NTFS.EncryptionOn(this.eb.NTFSDirectory);
					res.End(ActivityStatus.Success);
				}
				catch (Exception e)
				{
					LogError(ErrorLevel.Error, FileBackupEngineLC.NTFSUnableToSetEncryption, lsUnableToSetNTFSEncryption, e);
					res.End(ActivityStatus.Warning);
				}
			}
			else if (eb.NTFSState == NTFSState.Compression)
			{
				try
				{
					NTFS.CompressionOn(this.eb.NTFSDirectory);
					res.End(ActivityStatus.Success);
				}
				catch (Exception e)
				{
					LogError(ErrorLevel.Error, FileBackupEngineLC.NTFSUnableToSetCompression, lsUnableToSetNTFSCompression, e);
					res.End(ActivityStatus.Warning);
				}
			}
			else
			{
				res.End(ActivityStatus.Skipped);
			}

			LogMethodEnd(true);
			return true;
		}

		#endregion

		#region FTP

		/// <summary>
		/// Pushes a file off to the FTP site
		/// </summary>
		/// <param name="stepCommand">Used by the opsequence - see ops</param>
		/// <returns>Indicates if the step was successful</returns>
		protected bool StepFTPFile(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			string title = FileBasedEngineSteps.FTP;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityProgressive("StepFTPFile", title, ProgressType.Bytes);
				LogMethodEnd(true);
				return true;
			}

			ActivityProgressive res = (ActivityProgressive)root["StepFTPFile"];

			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();
			ftpProgress = res;
			// The file sent is the staged file in the local cache. Its length sets the progress
			// maximum.
			FileInfo fi = new FileInfo(eb.FileLocalTarget);
			res.MaxProgress = fi.Length;
			res.CurrentProgress = 0;

			eb.Destination.Actions.ReplicateProgress += new DestinationActions.ReplicateProgressHandler(ftpProgressCallback);
			// The remote cache is only ever an FTPBackupCache for FTP destinations, so both casts
			// assume the inner destination is an FTPServerForFile.
			if (eb.RemoteBackupCache != null)
				((FTPServerForFile)eb.Destination.InnerDestination).SetFTPBackupCache((FTPBackupCache)eb.RemoteBackupCache);
			try
			{
				ea.Replication = eb.Destination.Actions.ReplicateFile(eb.FileLocalTarget, eb.Medium, eb.BackupMode);
				ActivityStatus result = GetActivityStatusForReport(ea.Replication);
				res.End(result);
			}
			catch (Exception e)
			{
				LogUnhandledException("SFTPF", e);
				BackupCondition c = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.REPLICATE_FILE_COPY_ERROR, e.Message, e.GetType().ToString());
				// ReplicateFile may throw before returning a section, so one is created here to
				// hold the failure.
				if (ea.Replication == null)
					ea.Replication = new ReplicationSection(ReplicationType.FTP);

				ea.Replication.AddCondition(c);
				this.ea.Replication.Status = BackupReportStatus.Errors;
				res.End(ActivityStatus.Error);
			}
			if (eb.RemoteBackupCache != null)
			{
				FTPServerForFile d = (FTPServerForFile)eb.Destination.InnerDestination;
				ea.AddBackupCacheReport(eb.RemoteBackupCache);
			}

			// Unlike the local copy step, any status other than Successful makes this step return
			// false.
			bool replicationSucceeded = (this.ea.Replication.Status == BackupReportStatus.Success);
			LogMethodEnd(replicationSucceeded);
			return replicationSucceeded;
		}

		private void ftpProgressCallback(long progress, long total)
		{
			// Throttled to once per second like the file copy progress.
			if (WelmeVio.DateTimeEx.Now.Second != ftpActivitySecoundCounter)
			{
				this.ftpProgress.CurrentProgress = progress;
				ftpActivitySecoundCounter = WelmeVio.DateTimeEx.Now.Second;
			}
		}
		#endregion

		#region Eject Media

		/// <summary>
		///	Ejects the destination if the destination supports it
		///	</summary>
		///	<param name="stepCommand">Which step should the StepEjectMedia procud</param>
		///	<returns>A bool that indicates if the step was done succesfully</returns>
		protected bool StepEjectMedia(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			string title = FileBasedEngineSteps.EjectMedia;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("EjectMedia", title);
				LogMethodEnd(true);
				return true;
			}

			Activity res = root["EjectMedia"];
			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();
			try
			{
				DestinationActions actions = eb.Destination.Actions;
				bool result = false;
				// Destinations that cannot eject, and ejects that fail or throw, end with
				// warnings; ejecting never fails the backup.
				if (actions.SupportsEject)
				{
					result = actions.Eject(eb.Medium);
				}
				if (result)
				{
					res.End(ActivityStatus.Success);
				}
				else
				{
					res.End(ActivityStatus.Warning);
				}
			}
			catch (Exception e)
			{
				LogDebug("Unable to eject: " + e.ToString());
				res.End(ActivityStatus.Warning);
			}
			LogMethodEnd(true);
			return true;
		}

		#endregion

		#region Filesystem Snapshot

		protected bool StepBSMStart(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			string title = FileBasedEngineSteps.SnapshotStart;
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityCollection("StepBSMStart", title);
				LogMethodEnd(true);
				return true;
			}

			ActivityCollection res = (ActivityCollection)root["StepBSMStart"];

			if (stepCommand == StepCommand.SkipStep)
			{
				res.Start();
				res.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			res.Start();
			// A new manager for every run, kept in a field so StepBSMStop can end the snapshot it
			// took.
			snapshotManager = new BASnapshotManager();

			// A failed snapshot only gives warnings.
			if (snapshotManager.TakeSnapshot(eb.DriveList))
				res.End(ActivityStatus.Success);
			else
				res.End(ActivityStatus.Warning);

			LogMethodEnd( true );
			return true;
		}

		protected bool StepBSMStop(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			// Also runs on dry runs. The null check covers runs where StepBSMStart never created a
			// manager.
			if (stepCommand == StepCommand.RunStep || stepCommand == StepCommand.SkipStep)
			{
				if (snapshotManager != null)
				{
					snapshotManager.EndSnapshot();
					ea.Snapshot = snapshotManager.Report;
				}
			}

			LogMethodEnd(true);
			return true;
		}
		#endregion

		#region DestinationCleanup

		/// <summary>
		/// Closes the destination
		/// </summary>
		protected bool StepDestinationCleanup(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			// Init adds no activity for this step; cleanup runs for every other command, including
			// dry runs.
			if (stepCommand == StepCommand.SetupActivity)
			{
				return true;
			}

			//Cleanup proper

			eb.Destination.Actions.CleanupDestination();

			LogMethodEnd(true);
			return true;
		}

		#endregion

		#endregion

		#region ILoggable Members

		/// <summary>
		/// Gets the ILogCategory attached to this object. Should never be null!
		/// </summary>
		ILogCategory ILoggable.LogCategory
		{
			get { return this.LogCategory; }
		}

		protected FileBackupEngineLC LogCategory
		{
			get { return thisLogCategory; }
		}

		protected static FileBackupEngineLC thisLogCategory
		{
			// A new log category object is returned on every access.
			get { return new FileBackupEngineLC(); }
		}
		#endregion

        public override void PopulateDictionary(ExecutionDictionary dictionary)
        {
            base.PopulateDictionary(dictionary);
            // Registers the instructions so their replaceable variables, such as the backup
            // filename, reach the execution dictionary used by scripts.
            dictionary.RegisterDictionaryClient(eb, true);
        }
	}
}
