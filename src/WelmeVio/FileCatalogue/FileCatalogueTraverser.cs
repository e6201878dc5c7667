/*
 * Walks a file catalogue as a tree of directory traversers over its numbered directory records.
 * Offset 0 stands for a virtual root with an empty path, no files and a directory record built
 * from the medium type, while offsets 1 to DirectoryCount are real records. Enumerating a
 * traverser yields child traversers for the directories after it, stepping through the catalogue's
 * jump list, and every child shares the same catalogue, jump list and backup filter. Directory
 * records, file records and the file dictionary are each computed lazily, once per traverser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BackupEncryption;
using WelmeVio.FileCatalogue;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using System.Linq.Expressions;
using WelmeVio.Functional;

namespace WelmeVio.FileCatalogue
{
	/// <summary>
	/// Holds two fixed file names as string constants.
	/// </summary>
	public class FixedPath
	{
		public const String ExchangeMetadataPathInZip = "MailboxJobRestoreInfo.config";
		public const String CatalogueSerialRecordFilename = "catserial.bin";
	}


	[Serializable]
	public class FileCatalogueTraverser : WelmeVio.Traverser.Traverser, IDisposable, ITraverserDoingRestore
	{
		private FileCatalogue fileCatalogue;
		private uint currentDirectoryOffset;
		private Lazy<uint[]> nextTable;
		private Lazy<DirectoryRecord> directoryRecord;
		private Lazy<IEnumerable<FileRecord>> fileRecords;
		private Lazy<FileDictionary> files;
		private bool disposeCatalogue = false;
		private bool alreadyDisposed = false;

		private bool thisBackupOnly;

		/// <summary>
		/// Shared by every traverser in the process; when recordSerials is set, it must be assigned
		/// before files are read, and the first serial recorded for a path is the one kept.
		/// </summary>
		static public PathCatalogueSerialTable PathSerialTable = null;
		private bool recordSerials = false;

		private readonly Path rootPath;

		private uint[] calcNextTable()
		{
			return fileCatalogue.DirectoryJumpList;
		} // calcNextTable

		private DirectoryRecord calcDirectoryRecord()
		{
			if ( currentDirectoryOffset == 0 )
			{
				return new DirectoryRecord( fileCatalogue.Medium );
			}
			else
			{
				return fileCatalogue.GetDirectoryRecord( currentDirectoryOffset );
			}
		} // calcDirectoryRecord

		private IEnumerable<FileRecord> calcFileRecords()
		{
			// With thisBackupOnly set, only records whose CatalogueSerial equals the open
			// catalogue's own serial are kept; otherwise all records are kept.
			return fileCatalogue
				.GetAllFileRecordsInDirectory( DirectoryRecord )
				.Where(fr => (thisBackupOnly == false) || (fr.CatalogueSerial == fileCatalogue.catalogueMetadata.Serial))
				.ToLazyList();
		} // calcFileRecords

		private FileDictionary calcFiles()
		{
			FileDictionary fds = new FileDictionary();

			if ( currentDirectoryOffset == 0 )
			{
				return fds;
			}

			foreach ( var fr in FileRecords )
			{
				// The full path uses the mount-point-translated directory, so serials are recorded
				// under the same paths that GetPath reports.
				var fullPathName = System.IO.Path.Combine(TranslateDirectory( DirectoryRecord.Name ).LogicalPath, fr.Name);
				fds[new Path.Component( fr.Name )] = fr.GetFileInfoWithLocalTime();

				if ( recordSerials && ! PathSerialTable.ContainsKey( fullPathName ) )
				{
					PathSerialTable.Add( fullPathName, fr.CatalogueSerial );
				} // if
			} // foreach

			return fds;
		} // calcFiles

		private FileCatalogueTraverser(bool thisBackupOnly)
			: base()
		{
			this.thisBackupOnly = thisBackupOnly;
			directoryRecord = new Lazy<DirectoryRecord>(this.calcDirectoryRecord);
			fileRecords = new Lazy<IEnumerable<FileRecord>>(this.calcFileRecords);
			files = new Lazy<FileDictionary>(this.calcFiles);
		} // FileCatalogueTraverser constructor

		private FileCatalogueTraverser(Path rootPath, bool recordSerials, FileCatalogue fc, uint currentDirectoryOffset, uint[] nextTable, bool thisBackupOnly)
			: this(fc, currentDirectoryOffset, nextTable, thisBackupOnly)
		{
			this.rootPath = rootPath;
			this.recordSerials = recordSerials;
		} // FileCatalogueTraverser constructor

		private FileCatalogueTraverser(FileCatalogue fc, uint currentDirectoryOffset, uint[] nextTable, bool thisBackupOnly)
			: this(thisBackupOnly)
		{
			fileCatalogue = fc;
			this.currentDirectoryOffset = currentDirectoryOffset;
			// Children receive the parent's already computed jump table, so it is read from the
			// catalogue only once per walk from the root.
			this.nextTable = new Lazy<uint[]>(() => nextTable);
		} // FileCatalogueTraverser constructor

		public FileCatalogueTraverser(FileCatalogue fc, IPasswordPrompter<CatalogueID> passwordPrompter, bool thisBackupOnly)
			: this(thisBackupOnly)
		{
			currentDirectoryOffset = 0;
			// Only a non-null catalogue is opened with the prompter, reset and given a lazily read
			// jump list.
			if ( fc != null )
			{
				fileCatalogue = fc;
				fileCatalogue.Open(passwordPrompter);
				fileCatalogue.Reset();
				nextTable = new Lazy<uint[]>(this.calcNextTable);
			}
		} // FileCatalogueTraverser constructor

		public FileCatalogueTraverser(FileCatalogue fc, IPasswordPrompter<CatalogueID> passwordPrompter)
			:this(fc, passwordPrompter, false)
		{
		} // FileCatalogueTraverser constructor

		public FileCatalogueTraverser(String fcName, Path fcDirectory, IPasswordPrompter<CatalogueID> passwordPrompter, bool thisBackupOnly)
			: this(new FileCatalogue(fcName, fcDirectory), passwordPrompter, thisBackupOnly)
		{
			// This traverser created the catalogue itself, so it is the one that disposes it.
			disposeCatalogue = true;
		} // FileCatalogueTraverser constructor

		public FileCatalogueTraverser(String fcName, Path fcDirectory, IPasswordPrompter<CatalogueID> passwordPrompter)
			: this(fcName, fcDirectory, passwordPrompter, false)
		{
		} // FileCatalogueTraverser constructor

		public override Path GetRootPath()
		{
			return rootPath;
		} // GetRootPath

		public override Path GetPath()
		{
			if ( currentDirectoryOffset == 0 )
			{
				return Path.Empty;
			}
			else
			{
				return TranslateDirectory( directoryRecord.Value.Name );
			}
		} // GetPath

		private Path TranslateDirectory( String directoryPathString )
		{
			Path directoryPath = Path.FromString( directoryPathString );
			foreach ( var mountPointTable in fileCatalogue.VolumeMountPointTable )
			{
				// Only the first mount point table is applied; with none, the stored path is used
				// unchanged.
				return mountPointTable.ReverseTranslate(directoryPath);
			}
			return directoryPath;
		} // TranslateDirectory

		public override Path.Component GetName()
		{
			if ( currentDirectoryOffset == 0 )
			{
				return new Path.Component( "" );
			}
			else
			{
				return GetPath().FileName;
			}
		} // GetName

		/// <summary>
		/// Every node here is a directory; files appear only through GetFiles.
		/// </summary>
		public override Boolean DirectoryExists()
		{
			return true;
		} // DirectoryExists

		public override Boolean FileExists()
		{
			return false;
		} // FileExists

		public override WelmeVio.Traverser.FileInfo GetFileInfo()
		{
			if ( currentDirectoryOffset == 0 )
			{
				return WelmeVio.Traverser.FileInfo.Empty;
			}
			else
			{
				return directoryRecord.Value.GetFileInfo();
			}
		} // GetFileInfo

		public override IFileDictionary GetFiles()
		{
			return files.Value;
		} // GetFiles

		public override WelmeVio.Traverser.Traverser BaseTraverser
		{
			get
			{
				return this;
			}
		} // BaseTraverser

		public FileCatalogue FileCatalogue
		{
			get
			{
				return fileCatalogue;
			}
		}

		public void Reset()
		{
			if ( fileCatalogue != null )
			{
				fileCatalogue.Reset();
			}
		} // Reset

		public override IEnumerator<WelmeVio.Traverser.Traverser> GetEnumerator()
		{
			// read the Directory Record at the next offset
			var nextDirectoryOffset = currentDirectoryOffset + 1;

			// Example: from the root at offset 0 the first candidate is record 1; from the last
			// record, offset DirectoryCount + 1 ends enumeration at once.
			if ( nextDirectoryOffset > fileCatalogue.DirectoryCount )
			{
				yield break;
			}

			var nextDirectoryPath = Path.FromString(fileCatalogue.GetDirectoryRecord(nextDirectoryOffset).Name);
			nextDirectoryPath = TranslateDirectory(nextDirectoryPath.LogicalPath);

			// if not yet reached the logical root of this Traverser, skip
			if ( ! nextDirectoryPath.IsSubPath( GetPath() ) )
			{
				yield break;
			}

			// start from the next offset based on the jumplist which has
			// a zero value when this is the last item in the catalogue
			do
			{
				var directoryRootPath = GetRootPath();

				// Only the virtual root has no root path, so each top-level child uses its own
				// translated path as root, and deeper descendants inherit that root.
				if ( directoryRootPath == null )
				{
					directoryRootPath = Path.FromString( fileCatalogue.GetDirectoryRecord(nextDirectoryOffset).Name );
					directoryRootPath = TranslateDirectory( directoryRootPath.LogicalPath );
				}

				// After each child, the jump list gives the offset of the next directory to yield
				// from here, and a zero entry ends the loop.
				yield return new FileCatalogueTraverser
								(
								 directoryRootPath,
								 recordSerials,
								 fileCatalogue,
								 nextDirectoryOffset,
								 nextTable.Value,
								 thisBackupOnly
								);

				// switch offset to the next directory
				nextDirectoryOffset = nextTable.Value[nextDirectoryOffset];


			} while ( nextDirectoryOffset != 0 );

		} // GetEnumerator

		public DirectoryRecord DirectoryRecord
		{
			get
			{
				return directoryRecord.Value;
			}
		} // DirectoryRecord

		public IEnumerable<FileRecord> FileRecords
		{
			get
			{
				return fileRecords.Value;
			}
		} // FileRecords

		public Boolean RecordSerials
		{
			set
			{
				recordSerials = value;
			}
		} // RecordSerials

		public virtual void Dispose()
		{
			// Repeated calls do nothing after the first.
			if ( alreadyDisposed )
			{
				return;
			}
			else
			{
				alreadyDisposed = true;
			}

			// Children built during enumeration never dispose the shared catalogue; only a
			// traverser constructed from a catalogue name and directory does.
			if ( fileCatalogue != null && disposeCatalogue )
			{
				fileCatalogue.Dispose();
			} // if
		} // Dispose

	}//end of FileCatalogueTraverser

}
