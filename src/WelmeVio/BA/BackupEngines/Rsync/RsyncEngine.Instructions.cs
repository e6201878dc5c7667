/*
 * Holds the per-run settings of the rsync engine and turns the job's file and VSS selections into
 * source volumes, start folders and destination paths for each rsync task. SetupEngine calls
 * SetupSelectionInstructions, SetupHardware and SetupRuntimeInstance in that order, and most other
 * members need all three to have run. Selections feed SourcePaths, which GetVolumeStartPaths,
 * getRelativeDestPath and GetLinkDestPath all read, while the run's backup folder names the
 * destination root. SourcePaths and the CSV collection are cached in shared fields and rebuilt
 * after RecalculateSourcePaths. The class also supplies encryption folders, file catalogue
 * instructions and, when seeding, a bash script and README.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Licensing;
using WelmeVio.Collections;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Rsync;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;
using FileSelection = WelmeVio.BA.BackupSelections.FileSelection;
using FileSelections = WelmeVio.BA.BackupSelections.FileSelections;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	public partial class RsyncEngine
	{
		/// <summary>
		/// The same object is handed to each embedded engine's SetupEngine through
		/// IInstructionsForEmbeddedEngine, so those engines see these selections and paths.
		/// </summary>
		[Serializable]
		protected class Instructions: IInstructionsForEmbeddedEngine
		{
			/// <summary>
			/// {0} is filled with the seed destination and {1} with an optional mkdir line. src is
			/// the folder holding the script, found by stripping the last name from $0 with sed, or
			/// ./ when the script is run from the current folder. The whole text goes through
			/// string.Format, so any other brace added to the script would break formatting.
			/// </summary>
			private static string seedScriptTemplate =
@"#!/bin/bash
set -x
src=""`echo $0 | sed 's![^/]*$!!'`""
if [ -z ""$src"" ] ; then
    src=""./""
fi
dest=""{0}""

{1}
rsync -av -P --stats ""$src"" ""$dest""
";
			/// <summary>
			/// Root folder on the destination, converted from the server's Cygwin destination path
			/// in SetupHardware; backup folders, catalogues and seed files all sit under it.
			/// </summary>
			public Path targetPath;
			public FileSelections FileSelections;
			public FileExclusionSelections FileExclusionSelections;
			public IVssBackupSelections VssSelections;
			public RsyncServer Destination;
			public GenericMedium Medium;
			public bool BackupAlreadyExists;
			public bool DeleteExistingBackup;
			/// <summary>
			/// Starts as the recorded last successful backup folders, relative to targetPath;
			/// FindLinkDest later replaces it with its filtered candidate list.
			/// </summary>
			public List<Path> LinkDest = new List<Path>();
			private IEmbeddedEngine[] embeddedEngines;
			public BackupCache RsyncBackupCache;
			public RuntimeInstance runtimeInstance;
			private int sequenceNumber;
			public RuntimeInstance RuntimeInstance
			{
				get { return this.runtimeInstance; }
				set { this.runtimeInstance = value; }
			}
			public int SequenceNumber
			{
				get { return this.sequenceNumber; }
				set { this.sequenceNumber = value; }
			}
			public string JobName { get; set; }
			public string MachineName { get; set; }
			public BackupMode BackupMode;
			public BackupMethod BackupMethod;
			public bool useFullPath;
			/// <summary>
			/// Reads OpenFileSettings, so that property must be assigned before this or anything
			/// built on it is used.
			/// </summary>
			public bool useVss { get { return OpenFileSettings.OFM == OpenFileManagerType.VSS; } }
			/// <summary>
			/// Filled once replication is set up; StepCompileMediaUsage starts a bare activity
			/// while it is still Nothing.
			/// </summary>
			public Maybe<RsyncEngineStatus> mStatus = Maybe<RsyncEngineStatus>.Nothing;

			private List<ReplaceableVariable> variables;
			/// <summary>
			/// Starts empty, so CSV lookups find nothing unless SourcePaths or VssFiles has rebuilt
			/// it from VSS selections.
			/// </summary>
			private ClusterSharedVolumeCollection csvCollection = new ClusterSharedVolumeCollection();
			private DateTime lastCacheCheck = DateTime.MinValue;
			/// <summary>
			/// Empty until RsyncryptoTmpPath first creates a random path.
			/// </summary>
			private Path rsyncryptoTmpPath = Path.Empty;

			/// <summary>
			/// Only the job key and variables are set here; selections, destination and runtime
			/// data come from the Setup methods.
			/// </summary>
			public Instructions(string backupJobKey, List<ReplaceableVariable> variables)
			{
				this.backupJobKey = backupJobKey;
				this.variables = variables;
			}

			/// <summary>
			/// True only when VSS is the open-file method, the Exchange writer is selected and the
			/// machine has that writer; the &amp;&amp; chain stops before VssSelections is touched
			/// when VSS is off.
			/// </summary>
			public bool HasExchange
			{
				get
				{
					return (this.useVss
							 && this.VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.Exchange)
							 && VssApplicationSupport.HasExchangeWriter);
				}
			}

			public bool HasHyperV
			{
				get
				{
					return (this.useVss
							 && this.VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV)
							 && VssApplicationSupport.HasHyperVWriter);
				}
			}

			/// <summary>
			/// Write-only; does nothing before SetupHardware has set Destination.
			/// </summary>
			public RsyncReplicator DestinationReplicator
			{
				set { if (this.Destination != null) { this.Destination.Replicator = value; } }
			}

			public RsyncWrapper.OutputTextHandler DestinationMediaUsageHandler
			{
				set
				{
					// A null handler is ignored so it cannot clear a handler already set on the
					// destination.
					if (value == null)
					{
						return;
					}

					if (this.Destination != null)
					{
						this.Destination.OutputTextHandler = value;
					}
				}
			}

			public ClusterSharedVolumeCollection CSVCollection
			{
				get
				{
					// ensure CSV Collection has been initialized
					_ = this.SourcePaths;
					// Only the first read of SourcePaths builds the collection, so this returns
					// whatever the last rebuild produced.
					return this.csvCollection;
				}
			}

			/// <summary>
			/// A lazy iterator: no lookup, and no CSV rebuild, happens until the caller enumerates.
			/// It yields the paths the selected writers require, then each CSV's logical path, and
			/// nothing when VSS is off or files are not included.
			/// </summary>
			public IEnumerable<string> VssFiles
			{
				get
				{
					if (this.useVss && this.VssSelections.HasActiveSelections && this.VssSelections.IncludeFiles)
					{
						WriterMetadataCollection wmc = VssApplicationSupport.MetadataCollection;
						IVssExpandedSelections expandedSelections = wmc.ExpandSelections(this.VssSelections);

						foreach (string path in wmc.LookupRequiredPaths(expandedSelections))
						{
							yield return path;
						}

						// This replaces the shared CSV collection partway through enumeration, so
						// the result depends on when the sequence is iterated.
						this.csvCollection = new ClusterSharedVolumeCollection(this.VssSelections, wmc);

						foreach (ClusterSharedVolume csv in this.csvCollection.GetAllCSVs())
						{
							yield return csv.CSVPath.LogicalPath;
						}
					}
				}
			}

			/// <summary>
			/// Maps each volume root to the selected paths on it, built once and cached until
			/// RecalculateSourcePaths. For example, selections C:\data and D:\x give C:\ -&gt;
			/// [C:\data] and D:\ -&gt; [D:\x].
			/// </summary>
			public Dictionary<Path, List<Path>> SourcePaths
			{
				get
				{
					if (this.sourcePaths != null)
					{
						return this.sourcePaths;
					}

					this.sourcePaths = new Dictionary<Path, List<Path>>();
					foreach (FileSelection selection in this.FileSelections.CurrentSelections)
					{
						Path path = Path.FromString(selection.Path);
						Path volumeRoot = path.VolumeRoot;
						if (!this.sourcePaths.ContainsKey(volumeRoot))
						{
							this.sourcePaths[volumeRoot] = new List<Path>();
						}

						// A selection lying under one already kept for the same volume is skipped;
						// the reverse order is not pruned.
						if (this.sourcePaths[volumeRoot].Any(path.IsSubPath))
						{
							continue;
						}

						this.sourcePaths[volumeRoot].Add(path);
					}

					if (this.useVss && this.VssSelections.IncludeFiles == true)
					{
						WriterMetadataCollection wmc = VssApplicationSupport.MetadataCollection;
						IVssExpandedSelections expandedSelections = wmc.ExpandSelections(this.VssSelections);
						foreach (string volume in wmc.LookupRequiredVolumes(expandedSelections))
						{
							Path pVolume = Path.FromString(volume);
							// CSV volume GUIDs are skipped here and added below by their CSV path.
							if (ClusterSharedVolume.IsVolumeGuidCSV(pVolume))
							{
								continue;
							}

							// Writer volumes get an empty list; that works because VSS file
							// backups set useFullPath, so GetVolumeStartPaths copies them from
							// their root.
							if (!this.sourcePaths.ContainsKey(pVolume))
							{
								this.sourcePaths[pVolume] = new List<Path>();
							}
						}

						// Rebuilding here also refreshes CSVCollection, which getRelativeDestPath
						// uses to flatten CSV paths.
						this.csvCollection = new ClusterSharedVolumeCollection(this.VssSelections, wmc);
						foreach (ClusterSharedVolume csv in this.csvCollection.GetAllCSVs())
						{
							// Keyed by the CSV path rather than a volume root, so each CSV gets
							// its own backup task and activity.
							if (!this.sourcePaths.ContainsKey(csv.CSVPath))
							{
								this.sourcePaths[csv.CSVPath] = new List<Path>();
							}
						}
					}

					return this.sourcePaths;
				}
			}
			public void RecalculateSourcePaths()
			{
				this.sourcePaths = null;
			}

			/// <summary>
			/// Returns one entry per SourcePaths key, mapping it to the folder rsync starts from.
			/// Example: one volume with selections D:\data\a and D:\data\b and full paths off gives
			/// D:\ -&gt; D:\data.
			/// </summary>
			public Dictionary<Path, Path> GetVolumeStartPaths()
			{
				Dictionary<Path, Path> result = new Dictionary<Path, Path>();
				Dictionary<Path, List<Path>> sourcePaths = this.SourcePaths;
				foreach (KeyValuePair<Path, List<Path>> pair in sourcePaths)
				{
					// With full paths or more than one volume, each volume is copied from its
					// root; otherwise copying starts at the deepest common folder, or at the
					// parent folder when that common path is a file.
					if (this.useFullPath || sourcePaths.Count > 1)
					{
						result[pair.Key] = pair.Key;
					}
					else
					{
						Path commonRoot = Path.LeastUpperBound(pair.Value);
						if (System.IO.File.Exists(commonRoot.LogicalPath))
						{
							commonRoot = commonRoot.Parent;
						}

						result[pair.Key] = commonRoot;
					}
				}

				return result;
			}
			/// <summary>
			/// targetPath plus the run's backup folder name, e.g. /backups and Monday give
			/// /backups/Monday.
			/// </summary>
			public Path GetDestinationRoot()
			{
				return this.targetPath.ApplyRelative(Path.FromRelativePath(this.RuntimeInstance.BackupPath));
			}
			/// <summary>
			/// The source folder is mapped by getRelativeDestPath, placed under the backup root and
			/// translated to the destination's remote form. Example: with full paths, C:\data under
			/// /backups/Monday becomes /backups/Monday/C/data before translation.
			/// </summary>
			public ICygwinPath GetDestinationPath(Path sourcePath)
			{
				Path path = GetDestinationRoot().ApplyRelative(getRelativeDestPath(sourcePath));
				return GetRemotePath(path);
			}
			public ICygwinPath GetRemotePath(Path path)
			{
				return this.Destination.GetRemotePath(path);
			}
			/// <summary>
			/// For a relative destination, the link path is made relative to the target folder,
			/// adding one ".." for each named part of the destination path.
			/// </summary>
			public List<Path> GetLinkDestPath(Path sourcePath)
			{
				// One link path per LinkDest entry, in the same order.
				return this.LinkDest.ConvertAll<Path>(delegate (Path dir)
				{
					if (this.isAbsolutePath())
					{
						// An absolute local destination addresses each earlier backup folder
						// directly from targetPath.
						return this.targetPath.ApplyRelative(dir).ApplyRelative(getRelativeDestPath(sourcePath));
					}
					else
					{
						// each path component which isn't \ requires a ..
						// /dir1 -> ..
						// /dir1/dir2 -> ../..
						// /dir1/dir2/file.txt -> ../../..
						Path componentPath = getRelativeDestPath(sourcePath);
						// The starting .. steps out of the backup folder itself, because rsync
						// resolves a relative --link-dest from the destination folder. Example:
						// componentPath C\data adds two more, giving ../../.., so link folder
						// Sunday becomes ../../../Sunday/C/data, which from
						// targetPath/Monday/C/data lands on targetPath/Sunday/C/data.
						Path resultPath = Path.FromRelativePath("..");
						for (Path p = componentPath; p.IsEmpty == false; p = p.Parent)
						{
							if (p.FileName.Name.Length > 0)
							{
								resultPath /= (Path.Component)"..";
							}
						}

						return resultPath.ApplyRelative(dir).ApplyRelative(componentPath);
					}
				});
			}
			/// <summary>
			/// True only for a local-kind remote path whose Cygwin form starts with /; any other
			/// destination gets relative link paths.
			/// </summary>
			private bool isAbsolutePath()
			{
				ICygwinPath path = this.Destination.RemotePath;
				return (path is IRemotePath
						 && ((IRemotePath)path).Kind == RemotePath.PathKind.Local
						 && ((IPath)(IRemotePath)path).LocalPath.CygwinPath.StartsWith("/"));
			}
			/// <summary>
			/// Only directory-based schemes that use hard links count; any other scheme turns off
			/// link destinations. Reads Destination, so it needs SetupHardware first.
			/// </summary>
			public bool IsSingleInstanceStoreScheme
			{
				get
				{
					if (!(this.Destination.BackupScheme is IDirectoryBasedScheme scheme))
						return false;

					return scheme.UseHardLinks;
				}
			}
			private Path driveLetterToRelativePath(Path path)
			{
				// DriveLetter is enumerated as an optional value: the loop returns on the first
				// letter, and a path without one falls through unchanged.
				foreach (char driveLetter in path.DriveLetter)
				{
					char letter = driveLetter;
					return Path.FromRelativePath(letter.ToString()).ApplyRelative(path.PathWithoutVolumeRoot);
				}

				return path;
			}
			/// <summary>
			/// UNC sources become "server_share" folders, and CSV paths are flattened into a single
			/// folder name with backslashes replaced by underscores; drive letters become plain
			/// folder names, so "C:\x" becomes "C\x".
			/// </summary>
			private Path getRelativeDestPath(Path sourcePath)
			{
				Path relpath;
				if (this.useFullPath)
				{
					relpath = sourcePath;
				}
				else
				{
					// The prefix is taken over the selections of every volume, not just the one
					// being copied.
					Path commonprefix = Path.LeastUpperBound(this.SourcePaths.Values.Flatten());
					if (commonprefix.IsEmpty)
					{
						relpath = sourcePath;
					}
					else
					{
						relpath = sourcePath.RelativeTo(commonprefix);
					}
				}

				// Runs only for UNC paths; \\srv\share\x becomes srv_share\x.
				foreach (Path.ServerShare uncPath in relpath.IsUncPath)
				{
					relpath = Path.FromRelativePath(uncPath.ServerName.Name + "_" + uncPath.ShareName.Name).ApplyRelative(relpath.PathWithoutVolumeRoot);
				}

				// The first CSV that contains the path decides the folder name and returns at
				// once.
				foreach (ClusterSharedVolume csv in this.CSVCollection.GetCSVFromPath(relpath))
				{
					Path csvPath = csv.CSVPath;
					Path csvRemaining = relpath.RelativeTo(csvPath);

					// build new name of form <vol guid>.<parent path with \ replaced with _
					return Path.FromRelativePath(driveLetterToRelativePath(csvPath).LogicalPath.Replace(@"\", "_")).ApplyRelative(csvRemaining);
				}

				return driveLetterToRelativePath(relpath);
			}
			private bool backupDirExists(string dir)
			{
				return false;
			}

			private static Maybe<string> getNewestDirectory(string path)
			{
				return Maybe<string>.Nothing;
			}

			/// <summary>
			/// Records the folder name under the job key, so a later run's SetupHardware adds it to
			/// LinkDest; failed or cancelled runs leave the record as it was.
			/// </summary>
			public void UpdateLastSuccessful(BackupReportStatus status)
			{
				if (status == BackupReportStatus.Success || status == BackupReportStatus.MinorWarnings)
				{
					RsyncSettings settings = RsyncSettings.GetInstance();
					settings.AddLastSuccessful(this.backupJobKey, this.RuntimeInstance.BackupPath);
				}
			}

			/// <summary>
			/// Must run before anything that reads RuntimeInstance, such as GetDestinationRoot or
			/// CatalogueName.
			/// </summary>
			public void SetupRuntimeInstance(RuntimeInstance ri, string jobName, string machineName, int sequenceNumber)
			{
				this.RuntimeInstance = ri;
				this.BackupMethod = ri.Method;
				this.BackupMode = ri.Mode;
				this.JobName = jobName;
				this.MachineName = machineName;
				this.sequenceNumber = sequenceNumber;
			}

			/// <summary>
			/// When an embedded engine that needs to run contributes selections, those come first
			/// and the job's own selections are copied after them; otherwise the job's selections
			/// are used as they are. Network selections are dropped when the edition does not allow
			/// them, and an edition without VSS gets an empty VssSelections.
			/// </summary>
			public void SetupSelectionInstructions(FileProtectionSelectionsCollection origSelections, OpenFileSettings openFileSettings, IEmbeddedEngine[] embeddedEngines)
			{

				this.embeddedEngines = embeddedEngines;

				this.FileSelections = origSelections.FileSelections;

				FileSelections newSelection = new FileSelections();
				foreach (IEmbeddedEngine engine in embeddedEngines)
				{
					if (engine.RequiresExecution)
					{
						foreach (FileSelection sel in engine.GetMainJobFileSelections().Selections)
						{
							newSelection.AddSelection(sel);
						}
					}
				}

				if (newSelection.HasActiveSelections)
				{
					foreach (WelmeVio.Traverser.BackupSelections.ITraverserSelection selection in this.FileSelections)
					{
						// New FileSelection objects are built from each path and its include and
						// directory flags, so the merge adds nothing to the job's own collection.
						FileSelection mSelection = new FileSelection(new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.PathInfo(selection.Path), selection.IsInclude, selection.IsDirectory);
						newSelection.AddSelection(mSelection);
					}

					this.FileSelections = newSelection;
				}

				if (!EditionManager.NetworkSelectionsEnabled)
				{
					// Acts on whichever set was chosen above, which may be the job's own
					// FileSelections object.
					FileSelections.RemoveNetworkPathFileSelections();
				}

				this.FileExclusionSelections = origSelections.FileExclusionSelections;

				if (!EditionManager.VssEnabled)
				{
					this.VssSelections = new VssSelections();
				}
				else
				{
					this.VssSelections = origSelections.VssSelections;
					if (openFileSettings.EnableVssWriters)
					{
						this.VssSelections = new VssSelectionsEnableAllWriters(this.VssSelections);
					}

					// VSS file backups always keep full paths, whatever the engine setting.
					if (this.VssSelections.IncludeFiles == true)
					{
						this.useFullPath = true;
					}
				}
			}

			/// <summary>
			/// Accepts only RsyncServer destinations and throws for any other. An RSyncLocation
			/// medium copies its seed path to the server, which SeedScript then reads; for
			/// hard-link schemes on destinations that can be prepared, the recorded last successful
			/// backups become the first LinkDest list.
			/// </summary>
			public void SetupHardware(BackupDestination destination, GenericMedium medium)
			{

				this.Medium = medium;

				if (destination is RsyncServer)
				{
					RsyncServer server = destination as RsyncServer;
					if (medium is RSyncLocation)
					{
						RSyncLocation rSyncMedia = medium as RSyncLocation;
						server.SeedPath = rSyncMedia.SeedPath;
					}

					this.Destination = server;

					this.targetPath = Path.FromCygwinPath(server.DestinationPath);

				}
				else
				{
					throw new Exception(RsyncEngine.lsTheDestinationHardwareIsNotSupportedByTheRsyncEn);
				}

				if (this.IsSingleInstanceStoreScheme && this.Destination.SupportsPrepareDestination)
				{
					RsyncSettings settings = RsyncSettings.GetInstance();
					// Entries are folder names relative to targetPath, which GetLinkDestPath
					// appends to targetPath or to the .. prefix.
					this.LinkDest.AddRange(settings.LookupLastSuccessful(this.backupJobKey).Select(Path.FromRelativePath));
				}

				// The value is read only for the getter's side effects.
				_ = medium.HasCache;
			}

			public void PerformCacheStartupCheck()
			{
			}

			public void CheckCache(long delta)
			{
			}

			public bool RequestMoreDiskSpace(ulong spaceRequired)
			{
				return false;
			}

			/// <summary>
			/// Local per-job folder under the catalogues path preference, named by the job key.
			/// </summary>
			public Path CatalogueDirectory
			{
				get
				{
					return Path.FromString(BasicPreferences.GetInstance().CataloguesPath).Construct((Path.Component)this.backupJobKey);
				}
			}

			/// <summary>
			/// Nothing when the destination keeps no catalogues; otherwise the .catalogues folder
			/// under targetPath in remote form.
			/// </summary>
			private Maybe<ICygwinPath> BackupCatalogueDirectory
			{
				get
				{
					if (!this.Destination.SupportsBackupCatalogue)
					{
						return Maybe<ICygwinPath>.Nothing;
					}

					return Maybe<ICygwinPath>.Just(this.GetRemotePath(this.targetPath / (Path.Component)".catalogues"));
				}
			}

			/// <summary>
			/// An empty BackupPath, as in a mirror backup, falls back to the shared mirror name.
			/// </summary>
			public string CatalogueName
			{
				get
				{
					string mirrorName = this.RuntimeInstance.BackupPath;
					return (string.IsNullOrEmpty(mirrorName))
						? FileCatalogue.FileCatalogue.Mirror_Name
						: mirrorName;
				}
			}

			private FileCatalogue.FileCatalogue.MediumType CatalogueMedium
			{
				get { return FileCatalogue.FileCatalogue.MediumType.RSync; }
			}

			public bool Embedded { get; set; }

			public FileCatalogue.FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions(bool encryptionRequired, string rsycryptoPassword, bool backupNtStreams)
			{
				FileCatalogue.FileCatalogueBuilder.Instructions instructions = new FileCatalogue.FileCatalogueBuilder.Instructions();
				instructions.CatalogueName = this.CatalogueName;
				instructions.CatalogueDirectory = this.CatalogueDirectory;
				instructions.Medium = this.CatalogueMedium;
				instructions.BackupFileName = new Path.Component(this.RuntimeInstance.BackupPath);
				instructions.BackupPath = Maybe<ICygwinPath>.Just(this.GetRemotePath(this.GetDestinationRoot()));
				instructions.DestinationContainer = new Maybe<DestinationContainer>(new DestinationContainer(this.Destination, variables));
				instructions.BackupCatalogueDirectory = BackupCatalogueDirectory;
				instructions.IsDestinationCatalogueIgnored = true;
				instructions.DriveInfoProvider = RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)GlobalSelections.GlobalSelections.Instance);
				instructions.JobId = this.backupJobKey;
				instructions.Label = this.RuntimeInstance.UI_CustomizedBackupLabel;
				instructions.JobName = this.JobName;
				instructions.ComputerName = MachineNameHelper.GetComputerName(this.MachineName);
				instructions.MachineName = this.MachineName;
				instructions.JobRunTime = this.RuntimeInstance.StartTime;
				instructions.JobScheduleTime = this.RuntimeInstance.ScheduleTime;
				instructions.BackupIsEncrypted = encryptionRequired;
				instructions.HasSystemStateBackup = this.VssSelections.SystemStateSelected;
				instructions.HasNtfsStreams = backupNtStreams;
				if (encryptionRequired)
				{
					instructions.RsyncryptoKeysDirectory = this.RsyncryptoKeysDirectory;
					instructions.RsyncryptoKeysPassword = rsycryptoPassword;
					instructions.EncryptionPassword = rsycryptoPassword;
					instructions.RsyncObfuscationDirectory = this.ObfuscationDirectory;
				}

				// Only an Exmerge engine that needs to run adds mailbox restore data; with several
				// XML strings, the server list from the last one is kept.
				foreach (IEmbeddedEngine engine in this.embeddedEngines)
				{
					if (engine is EmbeddedExmergeEngine && engine.RequiresExecution)
					{
						instructions.MailboxJobRestoreInfoXML = MailboxJobRestoreInfo.GetXmlStringFromJobKey(engine.JobKey);
						foreach (string serializedData in instructions.MailboxJobRestoreInfoXML)
						{
							MailboxJobRestoreInfo info = MailboxJobRestoreInfo.LoadFromSerializedData(serializedData);
							instructions.ExchangeServersBackedUp = info.Servers.Select(x => x.Server).ToList();
						}
					}
				}

				instructions.CSVPaths = this.CSVCollection.GetAllCSVPaths();
				// Bare drive selections such as "C:" get a trailing backslash so that they are
				// read as the drive root.
				instructions.SelectedPaths = this.FileSelections.CurrentSelections.Cast<FileSelection>()
						 .Select(s => Path.FromString(s.Path.EndsWith(@":")
																? s.Path + @"\"
																: s.Path)).ToList();

				instructions.ExecutionKey = this.ExecutionKey;
				instructions.Embedded = this.Embedded;
				instructions.HasExchangeVss = this.HasExchange;
				instructions.HasHyperVVss = this.HasHyperV;
				return instructions;
			}

			/// <summary>
			/// Per-job key folder; the private, public and file key paths below all sit inside it.
			/// </summary>
			private Path RsyncryptoKeysDirectory
			{
				get
				{
					return Path.FromString(BasicPreferences.GetInstance().RsyncCryptoKeysPath) / (Path.Component)this.backupJobKey;
				}
			}

			public Path RsyncryptoPrivateKeyPath
			{
				get { return this.RsyncryptoKeysDirectory.Construct((Path.Component)"id_rsa"); }
			}

			/// <summary>
			/// ssh-keygen -f writes the public key beside the private key with .pub appended, so
			/// this path follows from RsyncryptoPrivateKeyPath.
			/// </summary>
			public Path RsyncryptoPublicKeyPath
			{
				get { return this.RsyncryptoKeysDirectory.Construct((Path.Component)"id_rsa.pub"); }
			}

			public Path RsyncryptoFileKeyPath
			{
				get { return this.RsyncryptoKeysDirectory.Construct((Path.Component)"file.key"); }
			}

			public Path FsCacheDirectory
			{
				get { return Path.FromString(BasicPreferences.GetInstance().RsyncFsCachePath) / (Path.Component)this.backupJobKey; }
			}

			/// <summary>
			/// One random temporary path is created for each instructions object and reused until
			/// CleanupEncryptionFolders removes it.
			/// </summary>
			private Path RsyncryptoTmpPath
			{
				get
				{
					if (this.rsyncryptoTmpPath.IsEmpty)
					{
						this.rsyncryptoTmpPath = Path.GetRandomTempFilePath("RE01");
					}

					return this.rsyncryptoTmpPath;
				}
			}

			public Path ObfuscationDirectory
			{
				get
				{
					return Path.FromString(BasicPreferences.GetInstance().RsyncObfuscationPath) / (Path.Component)this.backupJobKey;
				}
			}

			public Path ObfuscationFile
			{
				get
				{
					return FileCatalogue.FileCatalogue.ConstructRsyncObfuscationFilePath(this.ObfuscationDirectory);
				}
			}

			/// <summary>
			/// Fills the rsync options in place; the temporary filter path and file size cache are
			/// needed whenever encryption or NT stream backup is on. Features are only switched on
			/// here, so options for disabled ones keep their defaults.
			/// </summary>
			public void SetEncryptionOptions(EncryptionOptions encryptionOptions, bool encryptionRequired, bool backupNtStreams)
			{
				if (encryptionRequired)
				{
					encryptionOptions.Mode = EncryptionOptions.ModeType.Encrypt;
					encryptionOptions.FileKeyPath = this.RsyncryptoFileKeyPath;
					encryptionOptions.PrivateKeyPath = this.RsyncryptoPrivateKeyPath;
					encryptionOptions.ObfuscationFilePath = this.ObfuscationFile;
				}

				if (backupNtStreams)
				{
					encryptionOptions.BackupNtStreams = true;
				}

				if (encryptionRequired || backupNtStreams)
				{
					encryptionOptions.SourceFilterTmpPath = this.RsyncryptoTmpPath;
					encryptionOptions.FileSizeCacheDirectory = this.FsCacheDirectory;
				}
			}

			/// <summary>
			/// Uses the same conditions as SetEncryptionOptions, so every folder those options name
			/// exists before rsync runs.
			/// </summary>
			public void SetupEncryptionFolders(bool encryptionRequired, bool backupNtStreams)
			{
				TreeReplicator replicator = new TreeReplicator(new WelmeVio.Replicator.Options());

				if (encryptionRequired)
				{
					replicator.TouchDestination(this.RsyncryptoKeysDirectory);
					replicator.TouchDestination(this.ObfuscationDirectory);
				}

				if (encryptionRequired || backupNtStreams)
				{
					replicator.TouchDestination(this.RsyncryptoTmpPath);
					replicator.TouchDestination(this.FsCacheDirectory);
				}
			}

			/// <summary>
			/// Reading RsyncryptoTmpPath here creates a new random path if none was made yet.
			/// </summary>
			public void CleanupEncryptionFolders()
			{
				DirectoryRemover.RemoveDirectory(this.RsyncryptoTmpPath);
			}

			/// <summary>
			/// Generates a key pair without a passphrase only when the private key does not exist;
			/// any error is ignored.
			/// </summary>
			public void CreateEncryptionKeys(WelmeVio.Rsync.Options options, DataReceivedEventHandler outputHandler)
			{
				try
				{
					if (!System.IO.File.Exists(this.RsyncryptoPrivateKeyPath.LogicalPath))
					{
						Process process = new Process();
						process.StartInfo = new ProcessStartInfo()
						{
							FileName = options.SshKeygenPath.LogicalPath,
							Arguments = "-t rsa -N \"\" -f \"" + this.RsyncryptoPrivateKeyPath.LogicalPath + "\"",
							UseShellExecute = false,
							CreateNoWindow = true,
							RedirectStandardOutput = true,
							RedirectStandardError = true,
							StandardOutputEncoding = Encoding.UTF8,
							StandardErrorEncoding = Encoding.UTF8,
						};

						process.OutputDataReceived += outputHandler;
						process.ErrorDataReceived += outputHandler;
						process.Start();
						// Both streams are read asynchronously before waiting, so a full output
						// buffer cannot stall ssh-keygen.
						process.BeginOutputReadLine();
						process.BeginErrorReadLine();
						process.WaitForExit();
					}
				}
				catch { }
			}

			/// <summary>
			/// True only for an RSyncLocation medium with a non-empty seed path.
			/// </summary>
			public bool IsSeeding
			{
				get
				{
					RSyncLocation location = this.Medium as RSyncLocation;
					if (location != null)
					{
						return !location.SeedPath.IsEmpty;
					}

					return false;
				}
			}

			public Maybe<string> SeedScript
			{
				get
				{
					if (this.IsSeeding)
					{
						// The mkdir line is left out for remote seed paths; carriage returns are
						// removed so that bash can run the script.
						string mkdirCmd = this.Destination.SeedLocalPath is RemotePath
												? string.Empty
												: "mkdir -p \"$dest\"";
						// Example: a seed path of /cygdrive/e/seed gives dest="/cygdrive/e/seed"
						// followed by mkdir -p "$dest".
						return string.Format(seedScriptTemplate, this.Destination.SeedLocalPath.CygwinPath, mkdirCmd).Replace("\r", "");
					}

					return Maybe<string>.Nothing;
				}
			}

			/// <summary>
			/// Written at the top of targetPath beside the seed data, where the README's bash
			/// commands look for it.
			/// </summary>
			public Path SeedScriptPath
			{
				get { return this.targetPath / (Path.Component)"seed.sh"; }
			}

			public Maybe<string> SeedReadMe
			{
				get
				{
					if (this.IsSeeding)
					{
						Path physicalPath = this.targetPath;
						// The README shows the target path without its volume, as in the seed
						// location examples.
						physicalPath = physicalPath.RelativeTo(physicalPath.VolumeRoot);
						// The relative folder fills {0} in both example commands of the README
						// template.
						return string.Format(RsyncEngine.lsReadMeTemplate, physicalPath.CygwinPath);
					}

					return Maybe<string>.Nothing;
				}
			}

			public Path ReadMePath
			{
				get { return this.targetPath / (Path.Component)"README.txt"; }
			}

			public string ExecutionKey { get; set; }

			public string Key
			{
				get { return this.backupJobKey; }
			}

			public OpenFileSettings OpenFileSettings
			{
				get { return this.openFileSettings; }
				set { this.openFileSettings = value; }
			}

			private string backupJobKey;
			public bool CacheRequiresProcessCheck = false;
			/// <summary>
			/// Null means not yet computed; RecalculateSourcePaths sets it back to null.
			/// </summary>
			private Dictionary<Path, List<Path>> sourcePaths;
			private OpenFileSettings openFileSettings;
		}
	}
}
