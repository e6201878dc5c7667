using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using WelmeVio.Globalization;
using WelmeVio.Text.Encoding;
using WelmeVio.Tape;
using WelmeVio.Replicator;
using WelmeVio.Zip.Pipe;
using WelmeVio.FileCatalogue;
using System.Linq;
using WelmeVio.Functional;

namespace WelmeVio.Zip
{
	/// <summary>
	/// Zip creates ZIP files.
	/// 
	/// The ZIPFile format is made up of 
	/// [Local File Header + Compressed Data] + [Local File Header + Compressed Data] + ... + [Central File Header] + [Central File Header] + ... + [ZipFile Header]
	/// First a single file is compressed, then its local file header and compressed data is concatenated.
	/// </summary>
	public class Zip : IDisposable
	{
		#region Members

		private GlobalSynchronisation globSync;						// Shared data
		private QueueOnWait<InputStreamInfo> queueInputStreamInfo;	// Shared data between input stream thread and compressor threads
		private QueueOnWait<OutputStreamInfo> queueOutputStreamInfo;// Shared data between compressor threads and output stream thread
		private PipeManager pipeManager;							// Shared data between compressor threads and output stream thread, 
																	// also manages the pipe classes.
		private EventWaitHandle exitThreadEvent;					// Exit thread event, this will allow all the thread to exit their loop
		private bool isEncrypted;									// Is the zip encrypted
		private string password = "";								// Password used to encrypt zip
		private bool hasBeenCancelled = false;						// Backup has been cancelled
		private WaitHandle[] exitEventArray;
		private List<Traverser.Traverser> ListOfTraverser;
		private const string CryptFileName = "crypt";
		private const string ApplicationFileName = "ZipRestoreFileNameMapper";

		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		private static string lsInstructionsFileName = "Extraction_instructions_go_to_vendor.example_search_for_{0}";

		#endregion

		#region Properties

		public ZipBackupMethod BackupMethod
		{
			get { return globSync.BackupMethod; }
			set { globSync.BackupMethod = value; }
		}

		public ulong NumberOfSkippedFilesInInputStreamer
		{
			get { return (ulong)globSync.ErrorRecords.NumberOfInputStreamerErrors; }
		}


		public ulong NumberOfSkippedFilesInCompressor
		{
			get { return (ulong)globSync.ErrorRecords.NumberOfCompressorErrors; }
		}


		public ulong TotalNumberOfSkippedFiles
		{
			get { return (ulong)globSync.ErrorRecords.TotalNumberOfErrors; }
		}


		public string AllSkippedFiles
		{
			get { return globSync.ErrorRecords.AllErrors; }
		}


		public string ListOfBackupStreamErrors
		{
			get
			{
				string str = "";
				// Each error is followed by a newline, so a non-empty result always ends with one.
				foreach (string backupStreamError in globSync.ListOfBackupStreamErrors)
					str = str + backupStreamError + "\n";
				str = (new EncodingValidator().ReplaceInvalidCharWithQuestionMark(str)); // Makes sure we do not get invalid character! :-x
				return str;
			}
		}


		public ulong TotalNumberOfBackupStreamErrors
		{
			get { return globSync.totalNumberOfBackupStreamErrors; }
		}


		public CopyManager CopyManager
		{
			get { return globSync.copyManager; }
			set { globSync.copyManager = value; }
		}


		public bool UpdateLocalFileHeaderAfterCompression
		{
			get { return globSync.updateLocaFileHeaderAfterCompression; }
			set { globSync.updateLocaFileHeaderAfterCompression = value; }
		}


		public bool CopyNTFSStreams
		{
			get { return globSync.CopyNTFSStreams; }
			set { globSync.CopyNTFSStreams = value; }
		}


		public bool PrefixDriveLetterToPath
		{
			get { return prefixDriveLetterToPath; }
			set
			{
				prefixDriveLetterToPath = value;
				// The value is copied into the shared state under its lock because worker threads
				// read it from there.
				lock (globSync)
				{
					globSync.PrefixDriveLetterToPath = prefixDriveLetterToPath;
				}
			}
		}


		public int TotalNumberOfCompressorThreads
		{
			get { return totalNumberOfCompressorThreads; }
		}


		public bool IsEncrypted
		{
			get { return isEncrypted; }
			set
			{
				isEncrypted = value;
				lock (globSync)
					globSync.IsEncrypted = isEncrypted;
			}
		}


		public string Password
		{
			get { return password; }
			set
			{
				// An empty password always switches encryption off; a non-empty one does not
				// switch it on.
				password = value;
				if (password.Length == 0)
					IsEncrypted = false;
			}
		}

		public bool ProtectFileListWhenPasswordProtected { get; set; }

		private ZLibCompressionLevel defaultCompressionLevel = DefaultConstants.DefaultZLibCompressionLevel;

		public ZLibCompressionLevel DefaultCompressionLevel
		{
			get { return defaultCompressionLevel; }
			set { defaultCompressionLevel = value; }
		}


		public Stream DestStream
		{
			get { return destStream; }
			set { destStream = value; }
		}


		public bool BackupStreamError
		{
			get { return globSync.BackupStreamError; }
		}


		public bool HasLongNTFSStore
		{
			get { return globSync.hasLongNTFSStore; }
		}


		public string LongNTFSStoreFullPath
		{
			get { return globSync.longNTFSStoreFullPath; }
		}


		public AuxiliaryZipWrite AuxZip
		{
			get { return globSync.auxZip; }
		}


		public string ZipFilename
		{
			get { return globSync.ZipFilename; }
			set { globSync.ZipFilename = value; }
		}
		#endregion

		#region Variables

		private int totalNumberOfCompressorThreads;					// The total number of compressor thread, is always at least one
		private ZipFile zipFile;									// The zip file 
		private bool prefixDriveLetterToPath;						// The index.dat file need d: every path, this var is used to indicate if this is turned on.
		private Stream destStream;									// The destination of the zip file
		private Compressor[] compressorArray;						// An array of Compressor classes
		private InputStreamer inputStreamer;						// The input stream class
		private OutputStreamer outputStreamer;						// The output stream class
		private Exception threadException;							// Hold the exception throw by a compressor thread
		private Maybe<FileCatalogueBuilderForZip> catalogueBuilder;

		private readonly object _threadExceptionLock = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes new instance of Zip class
		/// </summary>
		public Zip()
		{
			// Make sure that all member classes are constructed bofore we start thread
			globSync = new GlobalSynchronisation();
			queueInputStreamInfo = new QueueOnWait<InputStreamInfo>(DefaultConstants.MaxNumberOfInputStreamInfoInQueue);
			queueOutputStreamInfo = new QueueOnWait<OutputStreamInfo>();
			exitThreadEvent = new ManualResetEvent(false);
			totalNumberOfCompressorThreads = DefaultConstants.DefaultNumberOfCompressorThreads;
			ListOfTraverser = new List<Traverser.Traverser>();

			// Have to check what instructions the processor support so we can set delegate NOW rather than when we first compress
			ZLibWin32.CheckCPUVersion();
			GladmanWrapper.CheckCPUVersion();

			// Create the event wait handle array
			exitEventArray = new WaitHandle[2];
			// Index 0 is the exit event and index 1 the output streamer's finished event; Start
			// waits on either one.
			exitEventArray[0] = exitThreadEvent;
			exitEventArray[1] = globSync.OutputStreamerThreadFinishedEvent;
		}


		/// <summary>
		/// Initializes a new instance of Zip class.
		/// </summary>
		/// <param name="totalNumberOfCompressorThreads">Total number threads used to compress files.</param>
		public Zip(int totalNumberOfCompressorThreads)
			: this()
		{
			// The requested thread count is capped at the allowed maximum; e.g. a request for 64
			// with a maximum of 16 gives 16 threads. The pipe manager is sized from the capped
			// value.
			this.totalNumberOfCompressorThreads = DefaultConstants.MaxNumberOfCompressorThreadsAllowed > totalNumberOfCompressorThreads ? totalNumberOfCompressorThreads : DefaultConstants.MaxNumberOfCompressorThreadsAllowed;
			pipeManager = new PipeManager(exitThreadEvent, TotalNumberOfCompressorThreads);
		}


		/// <summary>
		/// Initializes a new instance of Zip class.
		/// </summary>
		/// <param name="totalNumberOfCompressorThreads">Total number threads used to compress files.</param>
		/// <param name="zipFilename">The filename of the zip file.</param>

		public Zip(int totalNumberOfCompressorThreads, string zipFilename)
			: this(totalNumberOfCompressorThreads)
		{
			ZipFilename = zipFilename;
			globSync.auxZip = new AuxiliaryZipWrite(ZipFilename, true);
		}
		#endregion

		#region Events
		/// <summary>
		/// Fired whenever NTFS streams are too long to copy
		/// </summary>
		public event Action<string> NTFSStreamsTooLongEvent;

		/// <summary>
		/// Handler for when NTFSStreamsTooLongEvent is fired
		/// </summary>
		/// <param name="filePath">The file whose NTFS stream is too long to copy</param>
		private void NTFSStreamsTooLongHandler(string filePath)
		{
			if (NTFSStreamsTooLongEvent != null)
				NTFSStreamsTooLongEvent(filePath);
		}
		/// <summary>
		/// Returns the ZipProgress instance.
		/// </summary>
		public ZipProgress ZipProgress
		{
			get { return globSync.zipProgress; }
		}

		/// <summary>
		/// Returns the ZipReport instance.
		/// </summary>
		public ZipReport ZipReport
		{
			get { return globSync.zipReport; }
		}

		#endregion

		#region Code
		/// <summary>
		/// Start compressing and outputting the zip file.
		/// </summary>
		public void Start()
		{
			// Mark our progress start time.
			this.ZipProgress.Start();
			this.ZipProgress.SetStatus(ZipProgressStatus.running);

			// Construct the local vars
			zipFile = new ZipFile(destStream, 1 /*One disk only*/, true /*OK to use Zip64*/, false /*Turbo mode disabled*/);

			// Start the C engine
			ZLibWin32.StartDeflateEngine(totalNumberOfCompressorThreads);
			GladmanWrapper.start_gladman_engine(totalNumberOfCompressorThreads);

			// Construct all the Compressor classes
			compressorArray = new Compressor[totalNumberOfCompressorThreads];
			Thread[] threadArray = new Thread[totalNumberOfCompressorThreads];


			// Maybe holds at most one builder, so the loop creates exactly one input streamer,
			// wired to that builder's incremental manager.
			if (catalogueBuilder.IsEmpty)
				inputStreamer = new InputStreamer(queueInputStreamInfo, exitThreadEvent, globSync, Maybe<IncZipManager>.Nothing);
			else
				foreach (var cb in catalogueBuilder)
					inputStreamer = new InputStreamer(queueInputStreamInfo, exitThreadEvent, globSync, Maybe<IncZipManager>.Just(cb.IncZipManager));

			foreach (var trav in ListOfTraverser)
				inputStreamer.InsertTraverser(trav);

			// The file list is protected only when the option is on, encryption is on and a
			// password is set; the same flag tells each compressor to protect names and later
			// decides whether the helper files are added.
			bool protectZipFileList = ProtectFileListWhenPasswordProtected && IsEncrypted && !String.IsNullOrEmpty(Password);
			for (int i = 0; i < totalNumberOfCompressorThreads; ++i)
			{
				compressorArray[i] = new Compressor(queueInputStreamInfo, queueOutputStreamInfo, exitThreadEvent, pipeManager, i, Password, DefaultCompressionLevel, protectZipFileList, UpdateLocalFileHeaderAfterCompression);
				// The error handler for when a thread has raised an exception
				compressorArray[i].ThreadException += this.ThreadExceptionHandler;
				compressorArray[i].CompressionAbortionEvent += this.CompressionAbortionHandler;
			}
			outputStreamer = new OutputStreamer(queueOutputStreamInfo, pipeManager, exitThreadEvent, globSync, zipFile);

			outputStreamer.CatalogueBuilder = catalogueBuilder;

			outputStreamer.NTFSStreamTooLongEvent += this.NTFSStreamsTooLongHandler;

			// Start up the thread
			Thread inputStreamerThread = new Thread(inputStreamer.ThreadRunIncZip);
			inputStreamerThread.Name = "InputStreamer";
			for (int i = 0; i < totalNumberOfCompressorThreads; ++i)
			{
				threadArray[i] = new Thread(compressorArray[i].ThreadRun);
				threadArray[i].Name = "Compressor" + i;
				threadArray[i].IsBackground = true;
			}
			Thread outputStreamerThread = new Thread(outputStreamer.ThreadRun);
			outputStreamerThread.Name = "OutputStreamer";
			// The error handler for when a thread has raised an exception
			outputStreamer.ThreadException += this.ThreadExceptionHandler;
			
			inputStreamerThread.Start();
			for (int i = 0; i < totalNumberOfCompressorThreads; ++i)
			{
				threadArray[i].Start();
			}
			outputStreamerThread.Start();

			Exception tE = null;
			// The wait returns when the exit event or the output streamer's finished event is set;
			// the one-second timeout lets this loop poll for the first exception raised by any
			// worker thread, set the exit event so the others stop, and rethrow it on the calling
			// thread.
			while (WaitHandle.WaitAny(exitEventArray, 1000) == WaitHandle.WaitTimeout)
			{
				tE = GetThreadException();
				if (tE != null)
				{
					exitThreadEvent.Set();
					throw tE;
				}
			}
			exitThreadEvent.Set();

			// An exception raised in the last moments before a handle was set is caught here, so
			// Start never finishes a zip after a worker failure.
			tE = GetThreadException();
			if (tE != null)
				throw tE;

			// Each thread gets up to 1500 ms to leave its loop after the exit event; any still
			// alive afterwards is aborted so Start cannot hang on a stuck thread.
			inputStreamerThread.Join(1500);
			for (int i = 0; i < totalNumberOfCompressorThreads; ++i)
				threadArray[i].Join(1500);
			outputStreamerThread.Join(1500);

			if (inputStreamerThread.IsAlive)
				inputStreamerThread.Abort();
			for (int i = 0; i < totalNumberOfCompressorThreads; ++i)
				if (threadArray[i].IsAlive)
					threadArray[i].Abort();
			if (outputStreamerThread.IsAlive)
				outputStreamerThread.Abort();

			// The helper files are added only after every worker has stopped, because they are
			// written straight into zipFile and must land after all streamed entries and before
			// the central directory.
			if (protectZipFileList)
				AddProtectedZipHelperFiles();

			// FinishZip must run before the catalogue is filled, since the central directory
			// offset, size and entry counts it reads from zipFile are only final at this point.
			zipFile.FinishZip();
			// Update the file catalogue stuff now that the catalogue has been written and the zip is full in memory.
			foreach (FileCatalogueBuilderForZip fcbfz in catalogueBuilder)
			{
				((FileCatalogueBuilder)fcbfz).SetTotalBackupSizeInBytes((ulong)DestStream.Length);
				fcbfz.SetBackupIsEncrypted(IsEncrypted);
				fcbfz.SetZipNumberOfThisDisk(zipFile.numberOfThisDisk);
				fcbfz.SetZipNumberOfDiskWithStartOfCentralDirectory(zipFile.numberOfDiskWithStartOfCentralDirectory);
				fcbfz.SetZipOffsetOfStartOfCentralDirectory(zipFile.offsetOfStartOfCentralDirectory);
				fcbfz.SetZipTotalNumberOfEntriesInCentralDirectory(zipFile.totalNumberOfEntriesInCentralDirectory);
				fcbfz.SetZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk(zipFile.totalNumberOfEntriesInCentralDirectoryOnThisDisk);
				fcbfz.SetZipSizeOfCentralDirectory(zipFile.SizeOfCentralDirectory);
				fcbfz.SetZipSizeOfZip64EndOfCentralDirectoryRecord(zipFile.sizeOfZip64EndOfCentralDirectoryRecord);
				fcbfz.SetZipVersionMadeBy(zipFile.versionMadeBy);
				fcbfz.SetZipVersionNeededToExtract(zipFile.versionNeededToExtract);
				fcbfz.SetZipZipFileCommentLength(zipFile.zipFileCommentLength);
			}
			// The type test is taken before Close so the tape branch below still knows the
			// destination kind; the tape stream's identifiers are read after closing it.
			bool destStreamIsTape = destStream is TapeStream;
			destStream.Close();
			if (destStreamIsTape)
			{
				TapeStream destTapeStream = destStream as TapeStream;
				Tape.Tape destTape = new Tape.Tape(destTapeStream.TapeID);
				DBlockTapeFile destDBlockTapeFile = new DBlockTapeFile();
				// The central directory is written as a separate tape file whose path is the
				// archive path plus the central directory extension, under the same serial.
				destDBlockTapeFile.FullPath = destTapeStream.DescriptorBlock.FullPath + DefaultConstants.ZipCentralDirectoryFileExtension;
				destDBlockTapeFile.Serial = destTapeStream.DescriptorBlock.Serial;
				destTape.Open();
				using (TapeStreamWriteAuto destTapeFileSteam = new TapeStreamWriteAuto(destTape, destDBlockTapeFile))
				{
					// Copying in chunks of the tape block size keeps every write a whole block
					// except possibly the last.
					int bufSize = (int)destTape.TapeBlockSize;
					byte[] buf = new byte[bufSize];
					// The temporary central directory stream is rewound because FinishZip has left
					// its position at the end; without this nothing would be copied.
					zipFile.TempCentralFileStream[0].Seek(0, SeekOrigin.Begin);
					int totalRealBytesRead;
					while ((totalRealBytesRead = zipFile.TempCentralFileStream[0].Read(buf, 0, bufSize)) > 0)
					{
						destTapeFileSteam.Write(buf, 0, totalRealBytesRead);
					}
				}
				destTape.Close();
			}
			zipFile.Close();
			if (AuxZip != null)
				AuxZip.Close();

			// Release ZLibWin32 unmanaged DLLs
			ZLibWin32.CloseDeflateEngine();
			GladmanWrapper.close_gladman_engine();

			// A cancelled run keeps its cancelled status rather than being overwritten with
			// completed.
			if (!hasBeenCancelled)
				this.ZipProgress.SetStatus(ZipProgressStatus.completed);

		}

		/// <summary>
		/// Add special files to the zip file denoting it as being encrypted, and a crypt file for restore a protected zip
		/// file's file list.
		/// </summary>
		private void AddProtectedZipHelperFiles()
		{
			// The crypt file holds the anonymizer's key and IV and is deleted from the temp folder
			// even when adding it fails.
			string cryptFile = CreateCryptFile();
			try
			{
				AddFileToZipRoot(cryptFile);
			}
			finally
			{
				if (File.Exists(cryptFile))
					File.Delete(cryptFile);
			}
			// The instructions file name is formatted from the localized setting with the mapper
			// application name; its content is a fresh GUID.
			AddFileToZipRoot(String.Format(lsInstructionsFileName, ApplicationFileName), Guid.NewGuid().ToString());
		}


		/// <summary>
		/// If produces a crypt file with the 16-byte key and 16-byte IV
		/// </summary>
		/// <returns>The crypt file path</returns>
		private string CreateCryptFile()
		{
			// Write out the crypt file
			string cryptFile = Path.Combine(Path.GetTempPath(), CryptFileName);
			using (var fs = File.Create(cryptFile))
			using (var bw = new BinaryWriter(fs))
			{
				bw.Write(Compressor.Anonymizer.Key);
				bw.Write(Compressor.Anonymizer.IV);
			}

			return cryptFile;
		}


		/// <summary>
		/// Creates a temp file with the filedata, and then adds that file to the zip root from root
		/// </summary>
		/// <param name="fileName">The name of the file to write. E.g. myfile.txt</param>
		/// <param name="fileData">The text to store in the file</param>
		/// Exception thrown when there was an error adding the file to the Zip
		private void AddFileToZipRoot(string fileName, string fileData)
		{
			// The temp file takes the entry name because the entry is named from the file name of
			// the path added.
			string tmpFile = Path.Combine(Path.GetTempPath(), fileName);
			File.WriteAllBytes(tmpFile, System.Text.Encoding.UTF8.GetBytes(fileData));
			try
			{
				AddFileToZipRoot(tmpFile);
			}
			finally
			{
				if (File.Exists(tmpFile))
					File.Delete(tmpFile);
			}
		}


		/// <summary>
		/// Adds a file to the zip root from root (just by doing a ZipFromStream call)
		/// </summary>
		/// <param name="filePath">The full path of the file to add</param>
		/// Exception thrown when there was an error adding the file to the Zip
		private void AddFileToZipRoot(string filePath)
		{
			// A missing file throws instead of adding an empty entry.
			if (!File.Exists(filePath))
				throw new ArgumentException(String.Format("Unable to add '{0}' to ZIP as file does not exist", filePath));

			using (var sourceStream = File.OpenRead(filePath))
			{
				// With a password set, helper entries are encrypted with the same password as the
				// rest of the archive.
				if (!String.IsNullOrEmpty(password))
				{
					zipFile.IsEncrypted = true;
					zipFile.Password = password;
				}

				zipFile.ZipFromStream(Path.GetFileName(filePath), sourceStream, ZLibCompressionLevel.Z_BEST_COMPRESSION, 0, new FileInfo(filePath));
			}
		}


		/// <summary>
		/// Fired when there was an exception in one of the threads.
		/// </summary>
		public event ThreadExceptionEventHandler LogCompressorException;
		protected virtual void OnCompressorThreadException(Exception threadException)
		{

			if (this.LogCompressorException != null)
				this.LogCompressorException(this, new ThreadExceptionEventArgs(threadException));
		}


		/// <summary>
		/// Thread callback function which is called when a thread has terminated due to an exception.
		/// </summary>
		/// <param name="sender">The object whose thread raised the exception.</param>
		/// <param name="e">The exception raised by the thread.</param>
		private void ThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
		{

			SetFirstThreadException(e.Exception);
			// Every thread exception stops Start, but only compressor exceptions are forwarded to
			// LogCompressorException.
			if (sender is Compressor)
				OnCompressorThreadException(e.Exception);
		}


		/// <summary>
		/// Return the first exception raised from any thread. null is returned if no thread has yet raised an exception.
		/// </summary>
		/// <returns>Exception.</returns>
		private Exception GetThreadException()
		{
			lock (_threadExceptionLock)
			{
				return threadException;
			}
		}


		/// <summary>
		/// Set the first exception which occured in any thread. n.b. additional calls to this don't do anything as only the first exception is retained.
		/// </summary>
		/// <param name="e">The thread exception.</param>
		private void SetFirstThreadException(Exception e)
		{
			// A null exception is ignored so it cannot take the place of a later real one.
			if (e == null)
				return;

			lock (_threadExceptionLock)
			{
				// Only the first exception is kept; later ones from other threads are dropped.
				if (threadException == null)
					threadException = e;
			}
		}

		/// <summary>
		/// Fired when a compressor thread aborted on a file it raised an exception trying to compress (not related to another file
		/// failing.
		/// </summary>
		public event Compressor.CompressionAbortionHandler ReportCompressorAbortionEvent;
		protected virtual void OnCompressorAbortion(Exception exception, Traverser.Path filename)
		{
			if (this.ReportCompressorAbortionEvent != null)
				this.ReportCompressorAbortionEvent(this, new CompressorAbortionArgs(exception, filename));
			// The failure is recorded in the error records even when no one listens to the event.
			globSync.ErrorRecords.AddCompressorError(filename, exception.ToString());
		}


		/// <summary>
		/// Raised when one of the compressor thread aborted.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CompressionAbortionHandler(object sender, CompressorAbortionArgs e)
		{
			OnCompressorAbortion(e.Exception, e.Filename);
		}


		/// <summary>
		/// Adds a traverser which supplies the files to be zipped.
		/// </summary>
		/// <param name="trav">The traverser to add.</param>
		public void AddTraverser(Traverser.Traverser trav)
		{
			ListOfTraverser.Add(trav);
		}


		public FileCatalogueBuilderForZip CatalogueBuilder
		{
			set { catalogueBuilder = Maybe<FileCatalogueBuilderForZip>.Just(value); }
		}

		/// <summary>
		/// Cancel the backup. This is an ongoing state by caller should keep polling and preferably updating the GUI.
		/// </summary>
		public void Cancel()
		{
			this.ZipProgress.SetStatus(ZipProgressStatus.cancelled);
			// Terminate sets the output streamer's finished event as well, so Start leaves its
			// wait loop without treating the stop as an error.
			Terminate();
			// The flag is set after signalling; Start checks it only after the threads have been
			// joined.
			hasBeenCancelled = true;
			globSync.zipReport.Cancelled();
		}


		/// <summary>
		/// Signal to all threads to terminate
		/// </summary>
		public void Terminate()
		{
			exitThreadEvent.Set();
			// We have to call this or Start() will notice an exit event and instead throw an exception
			globSync.OutputStreamerThreadFinishedEvent.Set();

		}
		#endregion


		#region IDisposable Members

		public void Dispose()
		{
			if (this.AuxZip != null)
				this.AuxZip.Dispose();
		}

		#endregion

	} // End of class
} // End of namespace
