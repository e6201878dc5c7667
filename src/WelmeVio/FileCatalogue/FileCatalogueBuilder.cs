/*
 * Builds a backup catalogue by copying the settings in an Instructions object into a new
 * FileCatalogue and then appending directory and file records to it. The base constructor creates
 * and fills the catalogue, subclasses feed it records from a local tree, a traverser or an
 * Exchange restore file, and CloseCatalogue or Dispose closes it and can copy its BAC file to a
 * second location. AddDirectory sets the current directory record that later AddFile calls attach
 * to, so each directory must be added before its files. Paths with invalid space or dot syntax are
 * collected in a list with a configurable limit.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.SupportedApplications;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.FileCatalogue
{
	/// <summary>
	/// Owns the catalogue in fc from construction until CloseCatalogue; subclasses only add records
	/// through the protected AddDirectory and AddFile.
	/// </summary>
	[Serializable]
	public abstract class FileCatalogueBuilder : IDisposable, IVssMetadataSaver
	{
		/// <summary>
		/// Settings for one catalogue. A Maybe field left as Nothing is skipped by the builder
		/// constructor, so the catalogue keeps its own value for that setting.
		/// </summary>
		[Serializable]
		public class Instructions
		{
			public FileCatalogue.MediumType Medium;
			public string CatalogueName = String.Empty;
			public Path CatalogueDirectory = Path.Empty;
			/// <summary>
			/// The catalogue file name is CatalogueName plus ".bac", so a name of "Job1" gives
			/// "Job1.bac", and CataloguePath puts that name in CatalogueDirectory.
			/// </summary>
			public Path.Component CatalogueFileName { get { return new Path.Component(CatalogueName + ".bac"); } }
			public Path CataloguePath { get { return CatalogueDirectory / CatalogueFileName; } }
			public Path.Component BackupFileName = new Path.Component("");
			public Maybe<ICygwinPath> BackupPath = Maybe<ICygwinPath>.Nothing;
			public Maybe<ICygwinPath> BackupCatalogueDirectory = Maybe<ICygwinPath>.Nothing;
			/// <summary>
			/// Nothing when BackupCatalogueDirectory is Nothing; otherwise that directory joined
			/// with the same ".bac" file name, which BackupCatalogue uses as its copy target.
			/// </summary>
			public Maybe<ICygwinPath> BackupCataloguePath
			{
				get
				{
                    return BackupCatalogueDirectory.Map(p => p.Construct(CatalogueFileName));
				}
			}
			/// <summary>
			/// Any value set by the caller is overwritten in the builder constructor with the path
			/// the catalogue actually writes its BAC file to.
			/// </summary>
			public Maybe<ICygwinPath> BACFileFullPath = Maybe<ICygwinPath>.Nothing;
			public Maybe<bool> IsDestinationCatalogueIgnored = Maybe<bool>.Nothing;
			public Maybe<bool> CatalogueIsFull = Maybe<bool>.Nothing;
			public Maybe<DestinationContainer> DestinationContainer = Maybe<DestinationContainer>.Nothing;
			public Maybe<IDriveInfoProvider> DriveInfoProvider = Maybe<IDriveInfoProvider>.Nothing;
			public Maybe<string> JobId = Maybe<string>.Nothing;
			public Maybe<string> Label = Maybe<string>.Nothing;
			public Maybe<string> JobName = Maybe<string>.Nothing;
			public Maybe<string> ComputerName = Maybe<string>.Nothing;
			public Maybe<string> MachineName = Maybe<string>.Nothing;
			public Maybe<DateTime> JobRunTime = Maybe<DateTime>.Nothing;
			public Maybe<bool> BackupIsEncrypted = Maybe<bool>.Nothing;
			public bool HasNtfsStreams;
			public Maybe<bool> HasSystemStateBackup = Maybe<bool>.Nothing;
			public string EncryptionPassword = "";
			/// <summary>
			/// Starts as the identity function, so paths pass through unchanged unless a translator
			/// is assigned through the set-only PathTranslator.
			/// </summary>
			private Func<Path, Path> pathTranslator = (p => p);
			public Func<Path, Path> PathTranslator
			{
				set { pathTranslator = value; }
			}
			public Path TranslatePath(Path p)
			{
				return pathTranslator(p);
			}
			public Maybe<WinImageCatalogueMetadata> WinImageMetadata = Maybe<WinImageCatalogueMetadata>.Nothing;
			public string RsyncryptoKeysPassword = string.Empty;
			public Path RsyncryptoKeysDirectory = Path.Empty;
			public Path RsyncObfuscationDirectory = Path.Empty;
			public Maybe<string> MailboxJobRestoreInfoXML = Maybe<string>.Nothing;
			public Maybe<IEnumerable<Path>> SelectedPaths = Maybe<IEnumerable<Path>>.Nothing;
			private List<Path> csvPathList = new List<Path>();
			public IEnumerable<Path> CSVPaths
			{
				get { return csvPathList; }
				// The input is copied into a new list. An empty sequence leaves
				// VolumeMountPointTable as it was; a non-empty one builds a fresh table with a
				// pseudo mount point per path and replaces any table set earlier, so setting
				// CSVPaths after VolumeMountPointTable discards that table.
				set
				{
					csvPathList = new List<Path>(value);
					if (csvPathList.Count == 0)
						return;

					var mpt = new VolumeMountPointTable();
					foreach (var p in csvPathList)
						mpt.AutoGeneratePseudoMountPointAndAdd(p);
					VolumeMountPointTable = Maybe<VolumeMountPointTable>.Just(mpt);
				}
			}
			public Maybe<VolumeMountPointTable> VolumeMountPointTable = Maybe<VolumeMountPointTable>.Nothing;
			public Path TranslateMountPoint(Path p) { return translateMountPoint(p); }
			/// <summary>
			/// The foreach over the Maybe runs at most once: with a table the path is translated
			/// through it, without one the path is returned unchanged.
			/// </summary>
			private Path translateMountPoint(Path path) 
			{ 
				foreach(var mpt in VolumeMountPointTable)
					return mpt.Translate(path); 
				return path;
			}
			public Maybe<IEnumerable<ServerInfo>> ExchangeServersBackedUp { get; set; }
			public string ExecutionKey { get; set; }
			public bool Embedded { get; set; }
			public bool IsBareMetalBackup { get; set; }
			public bool HasExchangeVss { get; set; }
		    public bool HasHyperVVss { get; set; }
            public int BackupMethod { get; set; }
			public DateTime JobScheduleTime { get; set; }
			public string ForensicsZipFilePath { get; set; }
            public Guid DependentCatalogueUId { get; set; }
			public string DependentJobKey { get; set; }
			public bool AutoBackupCatalogue;
			public IFileCataloguePostProcessor PostProcessor { get; set; }
			public ushort Serial;
		    public bool IgnoreInvalidSpaceDotSyntaxWarnings { get; set; }

			/// <summary>
			/// Only ExecutionKey and Embedded get values here; the other auto-properties keep their
			/// type defaults until the caller sets them.
			/// </summary>
			public Instructions()
			{
				ExecutionKey = string.Empty;
				Embedded = false;
			}
		}

		/// <summary>
		/// fc is the catalogue being written; dr is the directory record added last, which AddFile
		/// appends files to, and stays Nothing until the first AddDirectory.
		/// </summary>
		protected FileCatalogue fc;
		protected Maybe<DirectoryRecord> dr;
		protected Instructions instructions;
		private bool _invalidPathsTruncated;
		private bool _drReportedAsInvalidPath;
		private bool catalogueIsAlreadyClosed;

        public Instructions UsedInstructions { get { return instructions; } }

		public ushort Serial
		{
			get { return fc.catalogueMetadata.Serial; }
			set { fc.catalogueMetadata.Serial = value; }
		}

		public bool IsFullCatalogue
		{
			set
			{
				if (fc != null)
					fc.catalogueMetadata.FullCatalogue = value;
			}
		}

		public Maybe<ICygwinPath> BackupPath
		{
			get { return instructions.BackupPath; }
		}

		public List<Path> InvalidPaths
		{
			get { return _invalidPaths; }
		}

		public bool InvalidPathsTruncated
		{
			get { return _invalidPathsTruncated; }
		}

		public static int MaxInvalidPathsToList
		{
			get { return _maxInvalidPathsToList.Value; }
		}
		
		/// <summary>
		/// Read from the registry once, on first use of MaxInvalidPathsToList, with 30 passed as
		/// the default value.
		/// </summary>
		private static readonly Lazy<int> _maxInvalidPathsToList = new Lazy<int>(() => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "FCMaxInvalidPathsToList", 30));

		/// <summary>
		/// Creates the catalogue for the chosen medium and then copies each setting that is
		/// present. Encryption is applied before the password hash, and the hash is set only when
		/// the backup is encrypted and the password is non-empty.
		/// </summary>
		protected FileCatalogueBuilder(Instructions instructions)
		{
			_invalidPaths = new List<Path>();
			this.instructions = instructions;
			fc = new FileCatalogue(instructions.CatalogueName, instructions.CatalogueDirectory);
			fc.Create(instructions.Medium);
			fc.BackupLocation = instructions.BackupFileName.Name;
			foreach (var driveInfoProvider in instructions.DriveInfoProvider)
				fc.DriveInfoProvider = driveInfoProvider;
			foreach (var destContainer in instructions.DestinationContainer)
				fc.SetDestinationContainer(destContainer);
			foreach (var jobID in instructions.JobId)
				fc.JobID = jobID;
			foreach (var label in instructions.Label)
				fc.Label = label;
			foreach (var jobName in instructions.JobName)
				fc.JobName = jobName;
			foreach (var computerName in instructions.ComputerName)
				fc.ComputerName = computerName;
			foreach (var machineName in instructions.MachineName)
				fc.MachineName = machineName;
			foreach (var jobRunTime in instructions.JobRunTime)
				fc.JobRunTime = jobRunTime;
			foreach (var isEncrypted in instructions.BackupIsEncrypted)
			{
				fc.SetBackupIsEncrypted(isEncrypted);
				if(isEncrypted && !StringHelper.IsNullOrEmpty(instructions.EncryptionPassword))
					fc.SetEncryptionPasswordHash(instructions.EncryptionPassword);
			}
			foreach (var hasSystemStateBackup in instructions.HasSystemStateBackup)
				fc.HasSystemStateBackup = hasSystemStateBackup;
			fc.BackupNtfsStreams = instructions.HasNtfsStreams;
			foreach (var image in instructions.WinImageMetadata)
				fc.WinImageMetadata = image;
			foreach (var ignoreDestinationCatalogue in instructions.IsDestinationCatalogueIgnored)
				fc.IsDestinationCatalogueIgnored = ignoreDestinationCatalogue;
			
			// Must follow the IsDestinationCatalogueIgnored assignment above, because that flag
			// picks the local BAC path or the destination BAC path that BackupCatalogue later
			// copies and deletes.
			instructions.BACFileFullPath = Maybe<ICygwinPath>.Just(fc.IsDestinationCatalogueIgnored ? (ICygwinPath)fc.BACFilePath : (ICygwinPath)fc.BACFilePathDestination);

			if(!this.instructions.RsyncryptoKeysDirectory.IsEmpty)
				fc.AddRsyncryptoKeysDirectory(this.instructions.RsyncryptoKeysPassword, this.instructions.RsyncryptoKeysDirectory);
			
			if(!this.instructions.RsyncObfuscationDirectory.IsEmpty)
				fc.SetRsyncObfuscationFileDirectory(this.instructions.RsyncObfuscationDirectory);
			
			// Runs after the catalogue is created, because it copies a file into it.
			addMailboxJobRestoreInfo();

			fc.catalogueMetadata.Serial = instructions.Serial;

			fc.CSVPaths = this.instructions.CSVPaths;
			fc.VolumeMountPointTable = instructions.VolumeMountPointTable;
			foreach (var bp in this.instructions.SelectedPaths)
				fc.BackupSummary.SelectedPaths = bp;

			// The outer loop runs only when the Maybe holds a sequence; each server in it is added
			// to the backup summary.
			foreach (var esb in this.instructions.ExchangeServersBackedUp)
			{
				foreach (var es in esb)
				{
					fc.BackupSummary.AddExchangeServer(es);
				}
			}

			fc.ExecutionKey = this.instructions.ExecutionKey;
			fc.BackupSummary.Embedded = this.instructions.Embedded;
            fc.BackupSummary.HasBareMetalBackup = this.instructions.IsBareMetalBackup;
            fc.BackupSummary.BackupMethod = this.instructions.BackupMethod;
            fc.BackupSummary.ForensicsZipFilePath = this.instructions.ForensicsZipFilePath;
            fc.BackupSummary.DependentCatalogueUId = this.instructions.DependentCatalogueUId;
			fc.BackupSummary.DependentJobKey = this.instructions.DependentJobKey;
			fc.JobScheduleTime = this.instructions.JobScheduleTime;
		}

        private List<Path> _invalidPaths;

		/// <summary>
		/// The name recorded is the path after PathTranslator and then the mount point table, while
		/// locationInBackup is stored as given. The new record becomes dr, so following AddFile
		/// calls attach to it until the next directory is added.
		/// </summary>
		protected void AddDirectory(Path path, FileInfo fileInfo, LocationInBackup locationInBackup)
		{
			var newDir = new DirectoryRecord(instructions.Medium);

			var translatedPath = instructions.TranslatePath(path);

			translatedPath = instructions.TranslateMountPoint(translatedPath);

			newDir.Name = translatedPath.LogicalPath;
			newDir.CreationTime = fileInfo.CreationTime;
			newDir.LastModifiedTime = fileInfo.ModificationTime;
			newDir.LocationInBackup = locationInBackup;

			dr = newDir;
			fc.Append(newDir);

            // Cleared for each directory so that files under a directory that was not itself
            // reported can still be reported.
            _drReportedAsInvalidPath = false;

		    // Once the list holds MaxInvalidPathsToList entries, no more paths are checked and the
		    // truncated flag is set on every later call. With the default of 30, the 31st call
		    // sets the flag even if its own path is valid.
		    if (!this.UsedInstructions.IgnoreInvalidSpaceDotSyntaxWarnings)
		    {
		        if (_invalidPaths.Count < MaxInvalidPathsToList)
		        {
		            if (translatedPath.IsInvalidSpaceDotSyntax())
		            {
		                _invalidPaths.Add(translatedPath);

                        // Keeps the files of an already reported directory from being listed one
                        // by one.
                        _drReportedAsInvalidPath = true;
                    }
		        }
		        else
		            _invalidPathsTruncated = true;
		    }

        }

		/// <summary>
		/// Does nothing while dr is Nothing, so a file is dropped if no directory was added before
		/// it.
		/// </summary>
		protected void AddFile(Path.Component fileName, FileInfo fileInfo, LocationInBackup locationInBackup)
		{
			foreach (var d in dr)
			{
				var newFile = new FileRecord(instructions.Medium);
				newFile.CreationTime = fileInfo.CreationTime;
				newFile.LastModifiedTime = fileInfo.ModificationTime;
				newFile.FileSize = fileInfo.Size;
				newFile.Name = fileName.Name;
				newFile.LocationInBackup = locationInBackup;
				fc.Append(d, newFile);
			    if (!_drReportedAsInvalidPath && !this.UsedInstructions.IgnoreInvalidSpaceDotSyntaxWarnings)
			    {
			        if (_invalidPaths.Count < MaxInvalidPathsToList)
			        {
			            // The reported path joins the directory record's name, which is already
			            // translated, with the file name.
			            if (fileName.IsInvalidSpaceDotSyntax())
			                _invalidPaths.Add(Path.FromString(d.Name)/new Path.Component(newFile.Name));
			        }
			        else
			            _invalidPathsTruncated = true;
			    }
			}
		}

		/// <summary>
		/// Writes the XML to a fixed file name in the temp directory, replacing any earlier
		/// content, then copies that file into the catalogue and marks it as holding an embedded
		/// Exchange engine. With no XML, nothing is written.
		/// </summary>
		private void addMailboxJobRestoreInfo()
		{
			var restoreInfoXmlTmpPath = Path.FromString(BasicPreferences.GetInstance().TempPath);

			restoreInfoXmlTmpPath = restoreInfoXmlTmpPath.Construct(new Path.Component("MailboxJobRestoreInfo.config"));
			foreach (var restoreInfoXml in instructions.MailboxJobRestoreInfoXML)
			{
				using (var outputFile = new StreamWriter(restoreInfoXmlTmpPath.LogicalPath, false))
					outputFile.Write(restoreInfoXml);
				fc.CopyFileToCatalogue(restoreInfoXmlTmpPath);
				HasEmbeddedExchangeEngine = true;
			}
		}

		public void SetBackupFailed()
		{
			fc.BackupFailed = true;
		}

		public bool IsBackupFailed
		{
			get { return fc.BackupFailed; }
		}

		public bool AddComponentFile(Path sourceFile)
		{
			return AddComponentFile(sourceFile, Path.Empty);
		}

		/// <summary>
		/// Returns false and copies nothing when the source file does not exist.
		/// </summary>
		public bool AddComponentFile(Path sourceFile, Path destinationFile)
		{
			if (File.Exists(sourceFile.LogicalPath))
			{
				fc.CopyFileToCatalogue(sourceFile, destinationFile);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each summary read from the given catalogue is merged before the file itself is copied
		/// in. Any exception is logged and not rethrown, so a failure while merging also skips the
		/// copy.
		/// </summary>
		public void AddEmbeddedCatalogue(Path path)
		{
			try
			{
				foreach (var summary in BackupSummary.FromFileCatalogue(path))
					MergeBackupSummary(summary);

				AddComponentFile(path);
			}
			catch (Exception exc)
			{
				EventLog.LogError(ErrorLevel.Error, "FileCatalogueBuilder", "", "AddEmbeddedCatalogye", exc);
			}

		}

		public void SaveCryptStream(Stream stream)
		{
			fc.SaveCryptStream(stream);
		}

		public void MergeBackupSummary(BackupSummary summary)
		{
			fc.BackupSummary.Merge(summary);
		}

		/// <summary>
		/// The closed flag is set only when fc exists, which makes later calls return early. The
		/// post-processor passed on is null when instructions or its PostProcessor is null.
		/// </summary>
		public void CloseCatalogue()
		{
			if (catalogueIsAlreadyClosed)
				return;

			if (fc != null)
			{
				fc.Close(instructions?.PostProcessor);
				fc.Dispose();
				catalogueIsAlreadyClosed = true;
			}
		}

		/// <summary>
		/// The copy to the backup catalogue runs only when the backup did not fail and
		/// AutoBackupCatalogue is set; a BackupCatalogueException from that copy leaves Dispose.
		/// </summary>
		public virtual void Dispose()
		{
			CloseCatalogue();

			if (!fc.BackupFailed && instructions.AutoBackupCatalogue)
				BackupCatalogue();
		}

		public void SetTotalBackupSizeInBytes(ulong size)
		{
			fc.catalogueMetadata.TotalBackupSizeInBytes = size;
		}

		/**
		 * Return value:	
		 * true 	if BAC file was copied to backup catalogue
		 * false	otherwise
		 */
		public bool BackupCatalogue()
		{
			// Stays false when no backup catalogue directory is set, because the inner loop then
			// does not run.
			var rval = false;

			// BACFileFullPath is always set by the constructor, so this loop runs once.
			foreach (Path BACFileFullPath in instructions.BACFileFullPath)
			{
				var destination = Path.Empty;

				try
				{
					foreach (var backupCataloguePath in instructions.BackupCataloguePath)
					{
						destination = (Path) backupCataloguePath;
						//create the directory structure
						DirectoryEx.CreateDirectoryWithRetry(destination.Parent.NormalPath);
						if (!Kernel32API.CopyFileImpl(BACFileFullPath.LogicalPath, destination.LogicalPath, false))
							throw new Exception("Unable to copy file");

						rval = true;
					}
				}
				catch (Exception exc)
				{
					// Wraps any failure with the source and target paths; the target shows as
					// empty if the failure came before it was assigned.
					throw new BackupCatalogueException("From " + BACFileFullPath.LogicalPath + " to " + destination.LogicalPath + " exception " + exc.ToString(), exc);
				}
				finally
				{
					// When the destination catalogue is not ignored, and also when the flag is
					// Nothing, the source BAC file is deleted even after a failed copy or when no
					// copy was made.
					if (!instructions.IsDestinationCatalogueIgnored.FromMaybe(false))
						DeleteTemporaryDestinationCatalogue(BACFileFullPath);
				}
			}
			return rval;
		}

		/// <summary>
		/// A missing file only logs a warning, and a failed delete is logged rather than thrown, so
		/// cleanup never hides the result of the copy.
		/// </summary>
		private void DeleteTemporaryDestinationCatalogue(Path destinationCataloguePath)
		{
			try
			{
				if (File.Exists(destinationCataloguePath.NormalPath))
				{
					File.Delete(destinationCataloguePath.NormalPath);
				}
				else
				{
					EventLog.LogError(ErrorLevel.Warning, "FileCatalogueBuilder", String.Empty,
						string.Format("The destination catalogue {0} is not found", destinationCataloguePath));
				}
			}
			catch (Exception exception)
			{
				EventLog.LogError(ErrorLevel.Error, "FileCatalogueBuilder", String.Empty,
					string.Format("Error deleting destination catalogue path {0}", destinationCataloguePath), exception);
			}
		}

		#region IVssMetadataSaver Members

		/// <summary>
		/// The VSS metadata calls pass straight through to the catalogue.
		/// </summary>
		public void SaveBackupDocument(string backupDocumentXml)
		{
			fc.SaveBackupDocument(backupDocumentXml);
		}

		public void SaveWriterMetadata(Guid writerGuid, string metadataXml)
		{
			fc.SaveWriterMetadata(writerGuid, metadataXml);
		}

		public void SaveWriterName(Guid writerId, string name, bool isSystemStateWriter)
		{
			fc.SaveWriterName(writerId, name, isSystemStateWriter);
		}

		public void SaveWriterComponent(Guid writerId, string name, Guid instanceId, string logicalPath, string caption)
		{
			fc.SaveWriterComponent(writerId, name, instanceId, logicalPath, caption);
		}

		/// <summary>
		/// Replaces the value the constructor copied from Instructions.HasSystemStateBackup.
		/// </summary>
		public bool HasSystemStateBackup
		{
			set { fc.HasSystemStateBackup = value; }
		}

		private bool HasEmbeddedExchangeEngine
		{
			set { fc.HasEmbeddedExchangeEngine = value; }
		}

		#endregion
	}

	/// <summary>
	/// Records files of a local tree, with locations given relative to the backup root in
	/// Instructions.BackupPath.
	/// </summary>
	[Serializable]
	public class FileCatalogueBuilderForDirectory : FileCatalogueBuilder
	{
		public FileCatalogueBuilderForDirectory(Instructions instructions)
			: base(instructions)
		{
		}

		/// <summary>
		/// Adds nothing when BackupPath is Nothing, so no records of any kind are made for such a
		/// backup.
		/// </summary>
		public void AddDirectory(Path originalPath, FileInfo fileInfo, Path relativePath)
		{
			if (instructions.BackupPath.HasValue)
				AddDirectory(originalPath, fileInfo, new LocationInLocal(relativePath));
		}

		/**
		 * @param		originalPath		fully qualified file path including the file name
		 */
		public void AddFile(Path originalPath, FileInfo fileInfo, Path relativePath)
		{
			// If a file arrives before any directory, the directory is created from the file's
			// parent path, using the file's own FileInfo for its times. Later files attach to the
			// last directory added, whatever their parent.
			if (dr.IsEmpty)
				AddDirectory(originalPath.Parent, fileInfo, relativePath.Parent);
			AddFile(originalPath.FileName, fileInfo, relativePath);
		}

		private void AddFile(Path.Component fileName, FileInfo fileInfo, Path backupPath)
		{
			// The location stored is the given path taken relative to the local form of
			// BackupPath; with no BackupPath, nothing is added.
			foreach (var path in instructions.BackupPath)
				base.AddFile(fileName, fileInfo, new LocationInLocal(backupPath.RelativeTo(path.LocalPath)));
		}
	}

    /// <summary>
    /// Adds Exchange restore information and the list of backed-up servers to the catalogue.
    /// </summary>
    [Serializable]
    public class FileCatalogueBuilderForExchange : FileCatalogueBuilder
    {
        public IEnumerable<ServerInfo> ServersBackedUp { private get; set; }

        private Path restoreInfoXmlTmpPath;

        public FileCatalogueBuilderForExchange(Instructions instructions)
            : base(instructions)
        {
            restoreInfoXmlTmpPath = Path.FromString(BasicPreferences.GetInstance().TempPath);
            // Uses the same temp file name as the base class's mailbox restore step, so the two
            // writes share one file.
            restoreInfoXmlTmpPath /= (Path.Component)"MailboxJobRestoreInfo.config";

        }

        /// <summary>
        /// Writes the restore XML to the temp file, replacing its content, adds each server when
        /// ServersBackedUp is set, then copies the file into the catalogue.
        /// </summary>
        public void BuildCatalogue(string restoreInfoXml, List<string> list)
        {
            using (var outputFile = new StreamWriter(restoreInfoXmlTmpPath.LogicalPath))
                outputFile.Write(restoreInfoXml);

            if (ServersBackedUp != null)
                foreach (var server in ServersBackedUp)
                    fc.BackupSummary.AddExchangeServer(server);

            fc.CopyFileToCatalogue(restoreInfoXmlTmpPath);
        }
    }

    [Serializable]
    public class FileCatalogueBuilderForSnapshot : FileCatalogueBuilder
    {
        public FileCatalogueBuilderForSnapshot(Instructions instructions)
            : base(instructions)
        {
        }

        /// <summary>
        /// Marks the catalogue as full and records every walked directory and file. For each
        /// directory the location is its translated path and for each file that path plus the file
        /// name. Returns true only if at least one file was seen, so a tree of empty directories
        /// gives false.
        /// </summary>
        public bool BuildFullCatalogueFromTraverser(Traverser.Traverser trav)
        {
            IsFullCatalogue = true;

            var hasFiles = false;

            foreach (Walker.WalkResult walkResult in trav.Walk())
            {
                var translatedPath = instructions.TranslatePath(walkResult.Path);

                // The untranslated path is passed because AddDirectory translates it again for the
                // record name.
                this.AddDirectory(walkResult.Path, walkResult.FileInfo, new LocationInLocal(translatedPath));
                foreach (var kvp in walkResult.Files)
                {
                    hasFiles = true;
                    var locationInBackup = new LocationInLocal(translatedPath/kvp.Key);
                    AddFile(kvp.Key, kvp.Value, locationInBackup);
                }
            }

            return hasFiles;
        }
    }

    [Serializable]
    public class FileCatalogueBuilderForImage : FileCatalogueBuilder
    {
        public FileCatalogueBuilderForImage(Instructions instructions)
            : base(instructions)
        {
        }

        /// <summary>
        /// Builds a filter that starts as Filter.True. Ignore filters skip reparse points and the
        /// System Volume Information folder, and a non-full catalogue also adds a depth bound of 0.
        /// The traverser is wrapped only when the combined filter is not empty.
        /// </summary>
        public bool BuildCatalogueFromTraverser(bool catalogueIsFull, Traverser.Traverser traverser, Maybe<IDictionary> mPossiblyMissingFiles, bool useIgnoreFilters)
        {
            IsFullCatalogue = catalogueIsFull;

            var hasFiles = false;

            var filter = Filter.True;

            if (useIgnoreFilters)
                filter &= new IgnoreReparsePointsFilter() &
                          new IgnoreSystemVolumeInformationFolderFilter();

            if (!catalogueIsFull)
                filter &= new DepthBoundedFilter(0);

            if (!filter.IsEmpty())
                traverser = new FilterTraverser(filter, traverser);

            foreach (Walker.WalkResult walkResult in traverser.Walk())
            {
                var translatedPath = instructions.TranslatePath(walkResult.Path);

                // Every walked directory and file path is removed from the dictionary, so the
                // entries left at the end were not found in the walk. The break stops only when
                // the dictionary is already empty.
                foreach (var possiblyMissingFiles in mPossiblyMissingFiles)
                {
                    if (possiblyMissingFiles.Count == 0)
                        break;

                    possiblyMissingFiles.Remove(translatedPath);
                }

                // Every directory and file of the image gets the same location,
                // LocationInWinImage(0).
                this.AddDirectory(walkResult.Path, walkResult.FileInfo, new LocationInWinImage(0));
                foreach (var kvp in walkResult.Files)
                {
                    hasFiles = true;
                    var locationInBackup = new LocationInWinImage(0);

                    AddFile(kvp.Key, kvp.Value, locationInBackup);

                    // The removal key is the translated directory path plus the file name,
                    // matching the form used for directories above.
                    var logicalPath = translatedPath.Construct(kvp.Key);
                    foreach (var possiblyMissingFiles in mPossiblyMissingFiles)
                    {
                        if (possiblyMissingFiles.Count == 0)
                            break;

                        possiblyMissingFiles.Remove(logicalPath);
                    }
                }
            }

            return hasFiles;
        }
    }
}
