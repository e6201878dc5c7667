using System.Collections.Generic;
using System.Text;
using System.Threading;
using WelmeVio.Replicator;

namespace WelmeVio.Zip
{
	/// <summary>
	/// What the zip threads share: the options of the run, the progress and report, the errors
	/// met, and the event the output streamer sets when the archive's entries are all written.
	/// Fields read by several threads are changed under a lock on this object.
	/// </summary>
	public class GlobalSynchronisation
	{
		public ZipBackupMethod BackupMethod = ZipBackupMethod.Full;
		public readonly ErrorRecords ErrorRecords = new ErrorRecords();
		public readonly List<string> ListOfBackupStreamErrors = new List<string>();
		public ulong totalNumberOfBackupStreamErrors;
		public CopyManager copyManager;
		public bool updateLocaFileHeaderAfterCompression;
		public bool CopyNTFSStreams;
		public bool PrefixDriveLetterToPath;
		public bool IsEncrypted;
		public bool hasLongNTFSStore;
		public string longNTFSStoreFullPath = string.Empty;
		public AuxiliaryZipWrite auxZip;
		public string ZipFilename = string.Empty;
		public readonly ZipProgress zipProgress = new ZipProgress();
		public readonly ZipReport zipReport = new ZipReport();
		public readonly ManualResetEvent OutputStreamerThreadFinishedEvent = new ManualResetEvent(false);

		public bool BackupStreamError
		{
			get { lock (this) return totalNumberOfBackupStreamErrors > 0; }
		}

		/// <summary>
		/// A file whose other NTFS streams could not be read: its data is still zipped.
		/// </summary>
		public void AddBackupStreamError(string error)
		{
			lock (this)
			{
				ListOfBackupStreamErrors.Add(error);
				totalNumberOfBackupStreamErrors++;
			}
		}
	}

	/// <summary>
	/// The files skipped by the input streamer (could not be opened) and by the compressors
	/// (failed while read), with the reason of each.
	/// </summary>
	public class ErrorRecords
	{
		private readonly StringBuilder allErrors = new StringBuilder();
		private int numberOfInputStreamerErrors;
		private int numberOfCompressorErrors;

		public int NumberOfInputStreamerErrors { get { lock (allErrors) return numberOfInputStreamerErrors; } }
		public int NumberOfCompressorErrors { get { lock (allErrors) return numberOfCompressorErrors; } }
		public int TotalNumberOfErrors { get { lock (allErrors) return numberOfInputStreamerErrors + numberOfCompressorErrors; } }
		public string AllErrors { get { lock (allErrors) return allErrors.ToString(); } }

		public void AddInputStreamerError(Traverser.Path path, string error)
		{
			lock (allErrors)
			{
				numberOfInputStreamerErrors++;
				allErrors.Append(path.LogicalPath).Append(": ").Append(error).Append('\n');
			}
		}

		public void AddCompressorError(Traverser.Path path, string error)
		{
			lock (allErrors)
			{
				numberOfCompressorErrors++;
				allErrors.Append(path.LogicalPath).Append(": ").Append(error).Append('\n');
			}
		}
	}
}
