using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
	/// <summary>
	/// A backup's catalogue: the .bac file, a zip holding the metadata, the directory and file
	/// records (names in one stream, fixed-size index entries in another), the catalogue serial of
	/// each file, the directory jump list and the component files copied in. The backup summary
	/// goes to the archive comment (BackupSummary.SaveToCatalogue).
	/// Directory records are numbered from 1 in the order they were appended; a file record's
	/// Index is the number of its directory.
	/// </summary>
	public class FileCatalogue : IDisposable, IVssMetadataProvider
	{
		public enum MediumType
		{
			Local,
			USB_HDD,
			ZIP,
			Tape,
			WinImage,
			Exmerge,
			RSync,
			Lazarus,
			CloudCity
		}

		// The catalogue repository counts a .bac complete when it holds a *.ba3128 entry.
		const string MetadataEntry = "metadata.ba3128";
		const string DirectoryNamesEntry = "dirnames.bin";
		const string DirectoryIndexEntry = "dirindex.bin";
		const string FileNamesEntry = "filenames.bin";
		const string FileIndexEntry = "fileindex.bin";
		const string JumpListEntry = "djl.bin";
		const string CryptStreamEntry = "crypt.bin";
		const string BackupDocumentEntry = "VSS/BackupDocument.xml";
		const string WriterMetadataFolder = "VSS/Writers/";
		const string CSVPathsEntry = "csvpaths.txt";
		const string RsyncryptoKeysFolder = "RsyncryptoKeys/";
		const string RsyncObfuscationEntry = "rsyncobfuscation.txt";
		const string DestinationContainerEntry = "JobDestinationForCatalogue.config";

		/// <summary>The catalogue name of a mirror backup, which has no backup folder name of its own.</summary>
		public const string Mirror_Name = "Mirror";

		/// <summary>The start of the catalogue name of a mailbox backup (followed by the job key).</summary>
		public const string Mailbox_Name = "Mailbox";
		// the catalogue format written here: version 2 on hold the machine name (CatalogueMetadata.Load)
		const int CatalogueVersion = 2;
		// index entry: name offset, creation time, modification time, index (BaseRecord.Save)
		const int DirectoryIndexEntrySize = 4 + 8 + 8 + 4;
		// and the file size after it (FileRecord.Save)
		const int FileIndexEntrySize = DirectoryIndexEntrySize + 8;

		public CatalogueMetadata catalogueMetadata;

		readonly CatalogueID catalogueID;
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		MemoryStream directoryNames, directoryIndex, fileNames, fileIndex, catalogueSerials;
		BinaryWriter directoryNamesWriter, directoryIndexWriter, fileNamesWriter, fileIndexWriter, catalogueSerialsWriter;
		FileCatalogueDirectoryJumpList jumpList = new FileCatalogueDirectoryJumpList();
		uint nextDirectory = 1;
		bool creating;
		bool isOpen;
		BackupSummary backupSummary;
		IBackupDestinationForFileCatalogues backupDestination;
		List<FileCatalogue> embeddedCatalogues;
		string embeddedCataloguesFolder;

		public FileCatalogue(string name, Path directory)
		{
			catalogueID = new CatalogueID(name, directory);
			catalogueMetadata = new CatalogueMetadata(MediumType.Local);
		}

		public FileCatalogue(CatalogueID id)
			: this(id.Name, id.Directory)
		{
		}

		/// <summary>
		/// A catalogue named by the full path of its .bac file; createNew false opens one that
		/// exists (Open), true starts a new one (Create).
		/// </summary>
		public FileCatalogue(string fullPath, bool createNew)
			: this(CatalogueID.GetCatalogueIDFromFullPath(Path.FromString(fullPath)))
		{
			if (createNew)
				Create(MediumType.Local);
		}

		#region Identity and paths

		public CatalogueID CatalogueID { get { return catalogueID; } }

		public string Name { get { return catalogueID.Name; } }

		/// <summary>
		/// The folder of the catalogue while it is open; null otherwise.
		/// </summary>
		public string OpenedCatalogueDirectory { get { return isOpen ? CatalogueDirectory.LogicalPath : null; } }

		public Path CatalogueDirectory { get { return catalogueID.Directory; } }

		public Path BACFilePath { get { return catalogueID.Directory / new Path.Component(catalogueID.Name + ".bac"); } }

		/// <summary>
		/// The catalogue is written where it is named; the destination-side file is that one too.
		/// </summary>
		public Path BACFilePathDestination { get { return BACFilePath; } }

		public Path CatalogueFullPath { get { return BACFilePath; } }

		public bool IsOpen { get { return isOpen; } }

		#endregion

		#region Metadata

		public MediumType Medium { get { return catalogueMetadata.Medium; } }
		public uint DirectoryCount { get { return catalogueMetadata.DirectoryCount; } }
		public uint FileCount { get { return catalogueMetadata.FileCount; } }

		public string BackupLocation
		{
			get { return catalogueMetadata.backupLocation; }
			set { catalogueMetadata.backupLocation = value; }
		}

		public string JobID { get { return catalogueMetadata.JobID; } set { catalogueMetadata.JobID = value; } }
		public string Label { get { return catalogueMetadata.Label; } set { catalogueMetadata.Label = value; } }
		public string JobName { get { return catalogueMetadata.JobName; } set { catalogueMetadata.JobName = value; } }
		public string ComputerName { get { return catalogueMetadata.ComputerName; } set { catalogueMetadata.ComputerName = value; } }
		public string MachineName { get { return catalogueMetadata.MachineName; } set { catalogueMetadata.MachineName = value; } }
		public DateTime JobRunTime { get { return catalogueMetadata.JobRunTime; } set { catalogueMetadata.JobRunTime = value; } }
		public DateTime JobScheduleTime { get { return catalogueMetadata.JobScheduleTime; } set { catalogueMetadata.JobScheduleTime = value; } }
		public bool HasSystemStateBackup { get { return catalogueMetadata.HasSystemStateBackup; } set { catalogueMetadata.HasSystemStateBackup = value; } }
		public bool HasEmbeddedExchangeEngine { get { return catalogueMetadata.HasEmbeddedExchangeEngine; } set { catalogueMetadata.HasEmbeddedExchangeEngine = value; } }
		public bool BackupNtfsStreams { get { return catalogueMetadata.HasNtfsStreams.FromMaybe(false); } set { catalogueMetadata.HasNtfsStreams = Maybe<bool>.Just(value); } }

		public bool BackupIsEncrypted { get { return catalogueMetadata.BackupIsEncrypted; } }

		public void SetBackupIsEncrypted(bool value)
		{
			catalogueMetadata.SetBackupIsEncrypted(value);
			if (backupSummary != null)
				backupSummary.SetCatalogueEncrypted(value);
		}

		/// <summary>
		/// Keeps the salted hash of the backup's password, by which Open checks a password given
		/// for this catalogue.
		/// </summary>
		public void SetEncryptionPasswordHash(string password)
		{
			catalogueMetadata.EncryptionPasswordHash = catalogueMetadata.ComputePasswordHash(password);
		}

		/// <summary>
		/// Whether the catalogue keeps the hash of the backup's password to test one against.
		/// </summary>
		public bool CanTestEncryptionPassword { get { return catalogueMetadata.BackupIsEncrypted && catalogueMetadata.EncryptionPasswordHash.Length > 0; } }

		public bool TestEncryptionPassword(string password)
		{
			return catalogueMetadata.ComputePasswordHash(password ?? string.Empty).SequenceEqual(catalogueMetadata.EncryptionPasswordHash);
		}

		public bool BackupFailed { get; set; }
		public bool IsDestinationCatalogueIgnored { get; set; }
		public string ExecutionKey { get; set; }

		public IDriveInfoProvider DriveInfoProvider
		{
			set { catalogueMetadata.driveInfoProvider = new DriveInfoProvider(value); }
		}

		public WinImageCatalogueMetadata WinImageMetadata
		{
			get { return HasWinImageMetadata ? WinImageCatalogueMetadata.LoadFromXml(EntryText(WinImageCatalogueMetadata.XMLFilename)) : null; }
			set { entries[WinImageCatalogueMetadata.XMLFilename] = System.Text.Encoding.UTF8.GetBytes(WinImageCatalogueMetadata.SaveToXml(value)); }
		}

		public bool HasWinImageMetadata { get { return entries.ContainsKey(WinImageCatalogueMetadata.XMLFilename); } }

		/// <summary>
		/// The image backup's metadata, opening the catalogue first where it is not open yet (the
		/// prompter gives the password of an encrypted one); null where it holds none or does not
		/// open.
		/// </summary>
		public WinImageCatalogueMetadata QuickGetWinImageMetadata(IPasswordPrompter<CatalogueID> passwordPrompter)
		{
			if (!isOpen && !Open(passwordPrompter))
				return null;
			return WinImageMetadata;
		}

		/// <summary>
		/// The mailbox job's restore information copied in when the backup was made, or empty.
		/// </summary>
		public string ExchangeMetadataXML { get { return EntryText(FixedPath.ExchangeMetadataPathInZip); } }

		/// <summary>
		/// The writer metadata the Hyper-V VSS writer gave when the backup was made, or empty.
		/// </summary>
		public string HyperVVssWriterMetadataXML { get { return EntryText(WriterMetadataFolder + ComponentUtil.HyperVGuid.ToString() + ".xml"); } }

		/// <summary>
		/// The VSS backup components document saved with the backup, or empty.
		/// </summary>
		public string BackupDocumentXml { get { return EntryText(BackupDocumentEntry); } }

		/// <summary>
		/// The metadata of each writer saved with the backup.
		/// </summary>
		public IEnumerable<string> WriterMetadataXml
		{
			get { return entries.Keys.Where(k => k.StartsWith(WriterMetadataFolder, StringComparison.OrdinalIgnoreCase)).Select(EntryText).ToList(); }
		}

		string EntryText(string entry)
		{
			byte[] bytes;
			return entries.TryGetValue(entry, out bytes) ? System.Text.Encoding.UTF8.GetString(bytes) : string.Empty;
		}

		public Maybe<VolumeMountPointTable> VolumeMountPointTable { get; set; }

		public IEnumerable<Path> CSVPaths { get; set; }

		public BackupSummary BackupSummary { get { return backupSummary; } set { backupSummary = value; } }

		public IBackupDestinationForFileCatalogues BackupDestination { get { return backupDestination; } }

		public void SetBackupDestination(IBackupDestinationForFileCatalogues destination)
		{
			backupDestination = destination;
		}

		public void SetDestinationContainer(DestinationContainer container)
		{
			backupDestination = container.Destination;
			container.SaveToFile();
			CopyFileToCatalogue(Path.FromString(container.FilePath), Path.FromRelativePath(container.FileName));
		}

		public BackupLocationInfo BackupLocationInfo
		{
			get
			{
				var label = string.IsNullOrEmpty(BackupLocation) ? Maybe<Path.Component>.Nothing : Maybe<Path.Component>.Just(new Path.Component(BackupLocation));
				return new BackupLocationInfo(Medium, label, backupDestination);
			}
		}

		#endregion

		#region Writing

		/// <summary>
		/// Starts an empty catalogue of the given medium, to be filled by Append and written by Close.
		/// </summary>
		public void Create(MediumType medium)
		{
			catalogueMetadata = new CatalogueMetadata(medium);
			catalogueMetadata.Name = catalogueID.Name;
			catalogueMetadata.catalogueDirectory = catalogueID.Directory;
			catalogueMetadata.backupLocation = string.Empty;
			catalogueMetadata.JobID = string.Empty;
			catalogueMetadata.Version = CatalogueVersion;
			CSVPaths = new List<Path>();
			VolumeMountPointTable = Maybe<VolumeMountPointTable>.Nothing;
			directoryNames = new MemoryStream(); directoryNamesWriter = new BinaryWriter(directoryNames);
			directoryIndex = new MemoryStream(); directoryIndexWriter = new BinaryWriter(directoryIndex);
			fileNames = new MemoryStream(); fileNamesWriter = new BinaryWriter(fileNames);
			fileIndex = new MemoryStream(); fileIndexWriter = new BinaryWriter(fileIndex);
			catalogueSerials = new MemoryStream(); catalogueSerialsWriter = new BinaryWriter(catalogueSerials);
			jumpList = new FileCatalogueDirectoryJumpList();
			creating = true;
			isOpen = true;
			backupSummary = new BackupSummary(this);
			// Each new catalogue gets its own id, by which the summary caches find it.
			backupSummary.CatalogueUId = Guid.NewGuid();
		}

		public void Append(DirectoryRecord directory)
		{
			directory.Index = ++catalogueMetadata.directoryCount;
			directory.Save(directoryNamesWriter, directoryIndexWriter);
			jumpList.UpdateDJL(directory, directory.Index);
		}

		public void Append(DirectoryRecord directory, FileRecord file)
		{
			file.Index = directory.Index;
			file.CatalogueSerial = catalogueMetadata.Serial;
			file.Save(fileNamesWriter, fileIndexWriter);
			catalogueSerialsWriter.Write(file.CatalogueSerial);
			catalogueMetadata.fileCount++;
		}

		public void CopyFileToCatalogue(Path sourceFile)
		{
			CopyFileToCatalogue(sourceFile, Path.Empty);
		}

		/// <summary>
		/// Takes a copy of the file into the catalogue, under destinationFile or else its own name.
		/// </summary>
		public void CopyFileToCatalogue(Path sourceFile, Path destinationFile)
		{
			var entryName = destinationFile.IsEmpty ? sourceFile.FileName.Name : destinationFile.LogicalPath.Replace('\\', '/');
			entries[entryName] = File.ReadAllBytes(sourceFile.LogicalPath);
		}

		public void SaveCryptStream(Stream stream)
		{
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				entries[CryptStreamEntry] = copy.ToArray();
			}
		}

		public void AddRsyncryptoKeysDirectory(string password, Path keysDirectory)
		{
			foreach (var file in Directory.GetFiles(keysDirectory.LogicalPath))
				entries[RsyncryptoKeysFolder + System.IO.Path.GetFileName(file)] = File.ReadAllBytes(file);
			SetEncryptionPasswordHash(password);
		}

		/// <summary>
		/// The file of a job's rsync obfuscation (file name) map, in the job's obfuscation folder.
		/// </summary>
		public static Path ConstructRsyncObfuscationFilePath(Path obfuscationDirectory)
		{
			return obfuscationDirectory / new Path.Component(RsyncObfuscationEntry);
		}

		/// <summary>
		/// Writes an encrypted copy of the catalogue file to destination, for a destination that
		/// must not read the backup's file names: a random salt and IV, then the file encrypted
		/// with AES-256 (CBC) under a key derived from the password (PBKDF2, 10000 rounds).
		/// </summary>
		public static void CreateEncryptedCatalogue(Path cataloguePath, string password, Path destination)
		{
			byte[] salt = new byte[16];
			using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
				random.GetBytes(salt);
			using (var keyDerivation = new System.Security.Cryptography.Rfc2898DeriveBytes(password ?? string.Empty, salt, 10000))
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.Key = keyDerivation.GetBytes(32);
				aes.GenerateIV();
				using (var output = new FileStream(destination.LogicalPath, FileMode.Create, FileAccess.Write))
				{
					output.Write(salt, 0, salt.Length);
					output.Write(aes.IV, 0, aes.IV.Length);
					using (var input = new FileStream(cataloguePath.LogicalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (var crypto = new System.Security.Cryptography.CryptoStream(output, aes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
						input.CopyTo(crypto);
				}
			}
		}

		public bool HasRsyncryptoKeys { get { return entries.Keys.Any(k => k.StartsWith(RsyncryptoKeysFolder, StringComparison.OrdinalIgnoreCase)); } }

		/// <summary>
		/// Writes the rsync encryption keys kept in the catalogue into the folder, where the
		/// password is the backup's; false (nothing written) where it isn't.
		/// </summary>
		public bool ExtractRyncryptoKeysDirectory(string password, Path keysDirectory)
		{
			if (CanTestEncryptionPassword && !TestEncryptionPassword(password))
				return false;
			Directory.CreateDirectory(keysDirectory.LogicalPath);
			foreach (var entry in entries.Where(e => e.Key.StartsWith(RsyncryptoKeysFolder, StringComparison.OrdinalIgnoreCase)))
				File.WriteAllBytes(System.IO.Path.Combine(keysDirectory.LogicalPath, entry.Key.Substring(RsyncryptoKeysFolder.Length)), entry.Value);
			return true;
		}

		public bool HasRsyncObfuscationFile { get { return entries.ContainsKey(RsyncObfuscationEntry); } }

		/// <summary>
		/// The job's rsync obfuscation map file, in the folder the catalogue names.
		/// </summary>
		public Path RsyncObfuscationTmpFilePath
		{
			get { return ConstructRsyncObfuscationFilePath(Path.FromString(System.Text.Encoding.UTF8.GetString(entries[RsyncObfuscationEntry]))); }
		}

		/// <summary>
		/// The cluster shared volume backed up with this one that the path lies on; Path.Empty
		/// for a path on none.
		/// </summary>
		public Path GetCSVBasePath(Path path)
		{
			return (CSVPaths ?? Enumerable.Empty<Path>()).FirstOrDefault(csv => path.IsSubPathOrEqual(csv)) ?? Path.Empty;
		}

		/// <summary>
		/// The search index of a computer (a Hyper-V guest by its id) backed up in the catalogue,
		/// where it has been extracted for this backup.
		/// </summary>
		public static Maybe<Searchable.ComputerCatalogue> GetSubcatalogue(string catalogueFullPath, DateTime jobRunTime, string computerId)
		{
			var computerCatalogue = new Searchable.ComputerCatalogue(catalogueFullPath, jobRunTime, string.Empty, computerId);
			if (computerCatalogue.IsMatchingBackup())
				return Maybe.Create(computerCatalogue);
			computerCatalogue.Dispose();
			return Maybe<Searchable.ComputerCatalogue>.Nothing;
		}

		public void SetRsyncObfuscationFileDirectory(Path directory)
		{
			entries[RsyncObfuscationEntry] = System.Text.Encoding.UTF8.GetBytes(directory.LogicalPath);
		}

		public void SaveBackupDocument(string backupDocumentXml)
		{
			entries[BackupDocumentEntry] = System.Text.Encoding.UTF8.GetBytes(backupDocumentXml);
		}

		public void SaveWriterMetadata(Guid writerGuid, string metadataXml)
		{
			entries[WriterMetadataFolder + writerGuid.ToString() + ".xml"] = System.Text.Encoding.UTF8.GetBytes(metadataXml);
		}

		public void SaveWriterName(Guid writerId, string name, bool isSystemStateWriter)
		{
			backupSummary.AddVssApp(writerId, name, isSystemStateWriter);
		}

		public void SaveWriterComponent(Guid writerId, string name, Guid instanceId, string logicalPath, string caption)
		{
			backupSummary.AddVssComponent(writerId, name, instanceId, logicalPath, caption);
		}

		public void Close()
		{
			Close(null);
		}

		/// <summary>
		/// A catalogue being built is written to its .bac file, handed to the post processor and
		/// given its backup summary; an opened one is just closed.
		/// </summary>
		public void Close(IFileCataloguePostProcessor postProcessor)
		{
			if (!isOpen)
				return;
			isOpen = false;
			if (!creating)
				return;
			creating = false;

			catalogueMetadata.LastModifiedTime = DateTimeEx.Now;
			Directory.CreateDirectory(CatalogueDirectory.LogicalPath);
			using (var zip = new ZipFile())
			{
				zip.AddEntry(MetadataEntry, Serialize(w => catalogueMetadata.Save(w)));
				zip.AddEntry(DirectoryNamesEntry, directoryNames.ToArray());
				zip.AddEntry(DirectoryIndexEntry, directoryIndex.ToArray());
				zip.AddEntry(FileNamesEntry, fileNames.ToArray());
				zip.AddEntry(FileIndexEntry, fileIndex.ToArray());
				// A serial table copied in by the builder (incremental zip backups) stands for the one kept here.
				if (!entries.ContainsKey(FixedPath.CatalogueSerialRecordFilename))
					zip.AddEntry(FixedPath.CatalogueSerialRecordFilename, catalogueSerials.ToArray());
				zip.AddEntry(JumpListEntry, Serialize(w => jumpList.Save(w)));
				zip.AddEntry(CSVPathsEntry, string.Join("\n", CSVPaths.Select(p => p.LogicalPath)), System.Text.Encoding.UTF8);
				foreach (var entry in entries)
					zip.AddEntry(entry.Key, entry.Value);
				zip.Save(BACFilePath.LogicalPath);
			}

			if (postProcessor != null)
				postProcessor.Process(this);

			backupSummary.SetCatalogueEncrypted(BackupIsEncrypted);
			backupSummary.ExecutionKey = ExecutionKey;
			backupSummary.Update();
			BackupSummary.SaveToCatalogue(backupSummary, BACFilePath, true);
		}

		static byte[] Serialize(Action<BinaryWriter> save)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				save(writer);
				writer.Flush();
				return stream.ToArray();
			}
		}

		#endregion

		#region Reading

		/// <summary>
		/// Reads the .bac file. A catalogue of an encrypted backup opens only with the password it
		/// was written with: the prompter is asked until it gives that password or gives up.
		/// </summary>
		public bool Open(IPasswordPrompter<CatalogueID> passwordPrompter)
		{
			if (isOpen)
				return true;
			if (!File.Exists(BACFilePath.LogicalPath))
				throw new FileCatalogueException("Catalogue not found: " + BACFilePath.LogicalPath);

			var metadata = new CatalogueMetadata(MediumType.Local);
			Dictionary<string, byte[]> read = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
			using (var zip = ZipFile.Read(BACFilePath.LogicalPath))
			{
				foreach (var entry in zip.Entries.Where(e => !e.IsDirectory))
					using (var stream = new MemoryStream())
					{
						entry.Extract(stream);
						read[entry.FileName] = stream.ToArray();
					}
			}
			if (!read.ContainsKey(MetadataEntry) || !metadata.Load(new BinaryReader(new MemoryStream(read[MetadataEntry]))))
				throw new FileCatalogueException("Catalogue corrupted: " + BACFilePath.LogicalPath);

			if (metadata.BackupIsEncrypted && metadata.EncryptionPasswordHash.Length > 0)
			{
				var prompter = passwordPrompter ?? NullPasswordPrompter<CatalogueID>.Instance;
				while (!metadata.ComputePasswordHash(prompter.CurrentPassword(catalogueID) ?? string.Empty).SequenceEqual(metadata.EncryptionPasswordHash))
				{
					if (!prompter.PromptForPassword(catalogueID) || prompter is ConstantPasswordPrompter<CatalogueID>)
						return false;
				}
			}

			catalogueMetadata = metadata;
			entries.Clear();
			foreach (var entry in read)
				entries[entry.Key] = entry.Value;
			directoryNames = Stream(DirectoryNamesEntry);
			directoryIndex = Stream(DirectoryIndexEntry);
			fileNames = Stream(FileNamesEntry);
			fileIndex = Stream(FileIndexEntry);
			catalogueSerials = Stream(FixedPath.CatalogueSerialRecordFilename);
			jumpList = new FileCatalogueDirectoryJumpList();
			if (entries.ContainsKey(JumpListEntry))
				jumpList.BreaderDJL = new BinaryReader(Stream(JumpListEntry));
			CSVPaths = entries.ContainsKey(CSVPathsEntry)
				? System.Text.Encoding.UTF8.GetString(entries[CSVPathsEntry]).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Path.FromString).ToList()
				: new List<Path>();
			VolumeMountPointTable = Maybe<VolumeMountPointTable>.Nothing;
			isOpen = true;
			Reset();
			// The backup's destination, as SetDestinationContainer stored it (unless one was set).
			byte[] destinationEntry;
			if (backupDestination == null && entries.TryGetValue(DestinationContainerEntry, out destinationEntry))
			{
				string folder = System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, Guid.NewGuid().ToString());
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(System.IO.Path.Combine(folder, DestinationContainerEntry), destinationEntry);
				backupDestination = new DestinationContainer(folder).Destination;
				Directory.Delete(folder, true);
			}
			backupSummary = BackupSummary.FromFileCatalogue(this).FromMaybe(null);
			// The execution key is kept in the summary (see Close).
			if (backupSummary != null)
				ExecutionKey = backupSummary.ExecutionKey;
			return true;
		}

		MemoryStream Stream(string entry)
		{
			byte[] bytes;
			return new MemoryStream(entries.TryGetValue(entry, out bytes) ? bytes : new byte[0], false);
		}

		/// <summary>
		/// Rewinds the sequential reading of directory records (GetDirectoryRecord()).
		/// </summary>
		public void Reset()
		{
			nextDirectory = 1;
		}

		public uint[] DirectoryJumpList { get { return jumpList.GetNextTable(this); } }

		/// <summary>
		/// The next directory record in stored order.
		/// </summary>
		public DirectoryRecord GetDirectoryRecord()
		{
			return GetDirectoryRecord(nextDirectory++);
		}

		public DirectoryRecord GetDirectoryRecord(uint number)
		{
			var record = new DirectoryRecord(Medium);
			directoryIndex.Seek((number - 1) * (long)DirectoryIndexEntrySize, SeekOrigin.Begin);
			if (!BaseRecord.retrieve(new BinaryReader(directoryNames), new BinaryReader(directoryIndex), record))
				throw new FileCatalogueException("Catalogue corrupted: " + BACFilePath.LogicalPath);
			return record;
		}

		public IEnumerable<DirectoryRecord> GetAllDirectoryRecords()
		{
			for (uint number = 1; number <= DirectoryCount; number++)
				yield return GetDirectoryRecord(number);
		}

		FileRecord GetFileRecord(uint number)
		{
			var record = new FileRecord(Medium);
			fileIndex.Seek(number * (long)FileIndexEntrySize, SeekOrigin.Begin);
			var indexReader = new BinaryReader(fileIndex);
			if (!BaseRecord.retrieve(new BinaryReader(fileNames), indexReader, record))
				throw new FileCatalogueException("Catalogue corrupted: " + BACFilePath.LogicalPath);
			record.FileSize = indexReader.ReadUInt64();
			record.CatalogueSerial = FetchCatalogueSerialForFile(number);
			return record;
		}

		public IEnumerable<FileRecord> GetAllFileRecords()
		{
			for (uint number = 0; number < FileCount; number++)
				yield return GetFileRecord(number);
		}

		public IEnumerable<FileRecord> GetAllFileRecordsInDirectory(DirectoryRecord directory)
		{
			return GetAllFileRecords().Where(file => file.Index == directory.Index);
		}

		/// <summary>
		/// The record of the file at the given full path, or null when the backup does not hold it.
		/// </summary>
		public FileRecord GetFileRecordFromPath(Path path)
		{
			var directory = GetAllDirectoryRecords().FirstOrDefault(d => Path.FromString(d.Name) == path.Parent);
			if (directory == null)
				return null;
			return GetAllFileRecordsInDirectory(directory).FirstOrDefault(f => new Path.Component(f.Name) == path.FileName);
		}

		public DirectoryRecord GetDirectoryFromFileRecord(FileRecord file)
		{
			return GetDirectoryRecord(file.Index);
		}

		public IEnumerable<string> GetAllFilePaths()
		{
			return GetAllFileRecords().Select(file => System.IO.Path.Combine(GetDirectoryRecord(file.Index).Name, file.Name));
		}

		public bool HasCatalogueSerialTable { get { return entries.ContainsKey(FixedPath.CatalogueSerialRecordFilename); } }

		/// <summary>
		/// The catalogue serial of the backup that holds the file numbered index (from 0).
		/// </summary>
		public ushort FetchCatalogueSerialForFile(ulong index)
		{
			if ((ulong)catalogueSerials.Length < (index + 1) * 2)
				return catalogueMetadata.Serial;
			catalogueSerials.Seek((long)index * 2, SeekOrigin.Begin);
			return new BinaryReader(catalogueSerials).ReadUInt16();
		}

		public IEnumerable<FileRecord> FilterFileRecords(Filter filter)
		{
			return GetAllFileRecords().Where(file => filter.FilterFile(Path.FromString(GetDirectoryRecord(file.Index).Name), new Path.Component(file.Name), file.GetFileInfo()));
		}

		public IEnumerable<DirectoryRecord> FilterDirectoryRecords(Filter filter)
		{
			return GetAllDirectoryRecords().Where(directory =>
			{
				var path = Path.FromString(directory.Name);
				return filter.FilterDirectory(path.Parent, path.FileName, directory.GetFileInfo());
			});
		}

		/// <summary>
		/// The metadata of the catalogue in the given directory, read without keeping it open.
		/// </summary>
		public CatalogueMetadata GetMetaDataFromCatalogueFile(Path directory, IPasswordPrompter<CatalogueID> passwordPrompter)
		{
			using (var catalogue = new FileCatalogue(catalogueID.Name, directory))
			{
				if (!catalogue.Open(passwordPrompter))
					throw new PromptForPasswordCanceledException();
				return catalogue.catalogueMetadata;
			}
		}

		/// <summary>
		/// Component .bac files copied in (AddEmbeddedCatalogue): the catalogues of the cluster
		/// shared volumes backed up with this one.
		/// </summary>
		public IEnumerable<FileCatalogue> EmbeddedCSVBackupCatalogue
		{
			get
			{
				if (embeddedCatalogues == null)
				{
					embeddedCatalogues = new List<FileCatalogue>();
					var embedded = entries.Keys.Where(k => k.EndsWith(".bac", StringComparison.OrdinalIgnoreCase)).ToList();
					if (embedded.Count > 0)
					{
						embeddedCataloguesFolder = System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, Guid.NewGuid().ToString());
						Directory.CreateDirectory(embeddedCataloguesFolder);
						foreach (var name in embedded)
						{
							var path = System.IO.Path.Combine(embeddedCataloguesFolder, System.IO.Path.GetFileName(name));
							File.WriteAllBytes(path, entries[name]);
							embeddedCatalogues.Add(new FileCatalogue(path, false));
						}
					}
				}
				return embeddedCatalogues;
			}
		}

		public bool HasEmbeddedCSVBackup { get { return entries.Keys.Any(k => k.EndsWith(".bac", StringComparison.OrdinalIgnoreCase)); } }

		#endregion

		public void Dispose()
		{
			if (creating)
				Close();
			isOpen = false;
			if (embeddedCatalogues != null)
				foreach (var catalogue in embeddedCatalogues)
					catalogue.Dispose();
			if (embeddedCataloguesFolder != null && Directory.Exists(embeddedCataloguesFolder))
				Directory.Delete(embeddedCataloguesFolder, true);
		}
	}
}
