using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using WelmeVio.Functional;

namespace WelmeVio.Zip
{
	/// <summary>
	/// A compressor thread: takes the next file of the input queue, deflates (and encrypts) it
	/// into a pipe as a complete entry (local header, data, data descriptor) with offsets from the
	/// pipe's start, and puts the pipe with the entry's central header on the output queue. A file
	/// it can not read is reported through CompressionAbortionEvent and skipped.
	/// </summary>
	public class Compressor
	{
		public delegate void CompressionAbortionHandler(object sender, CompressorAbortionArgs e);

		/// <summary>
		/// The key and IV that turn entry names into protected ones when the file list of a
		/// password-protected archive is hidden; Zip stores them in the archive's crypt file.
		/// </summary>
		public static readonly Aes Anonymizer = Aes.Create();

		private readonly QueueOnWait<InputStreamInfo> queueInputStreamInfo;
		private readonly QueueOnWait<OutputStreamInfo> queueOutputStreamInfo;
		private readonly EventWaitHandle exitThreadEvent;
		private readonly Pipe.PipeManager pipeManager;
		private readonly int threadNumber;
		private readonly string password;
		private readonly ZLibCompressionLevel compressionLevel;
		private readonly bool protectZipFileList;

		public event ThreadExceptionEventHandler ThreadException;
		public event CompressionAbortionHandler CompressionAbortionEvent;

		public Compressor(QueueOnWait<InputStreamInfo> queueInputStreamInfo, QueueOnWait<OutputStreamInfo> queueOutputStreamInfo, EventWaitHandle exitThreadEvent, Pipe.PipeManager pipeManager, int threadNumber, string password, ZLibCompressionLevel compressionLevel, bool protectZipFileList, bool updateLocalFileHeaderAfterCompression)
		{
			this.queueInputStreamInfo = queueInputStreamInfo;
			this.queueOutputStreamInfo = queueOutputStreamInfo;
			this.exitThreadEvent = exitThreadEvent;
			this.pipeManager = pipeManager;
			this.threadNumber = threadNumber;
			this.password = password ?? string.Empty;
			this.compressionLevel = compressionLevel;
			this.protectZipFileList = protectZipFileList;
			queueOutputStreamInfo.AddProducer();
		}

		public void ThreadRun()
		{
			try
			{
				InputStreamInfo input;
				while (queueInputStreamInfo.Dequeue(exitThreadEvent, out input))
				{
					OutputStreamInfo output = new OutputStreamInfo { Input = input, Entry = Maybe<Pipe.Pipe>.Nothing };
					if (input.IncludeInBackup && input.FileInfo.IsDirectory)
						AddDirectory(output);
					else if (input.IncludeInBackup)
						Compress(output);
					if (!queueOutputStreamInfo.Enqueue(output, exitThreadEvent))
						break;
				}
			}
			catch (Exception e)
			{
				if (ThreadException != null)
					ThreadException(this, new ThreadExceptionEventArgs(e));
			}
			finally
			{
				queueOutputStreamInfo.ProducerDone();
			}
		}

		private void Compress(OutputStreamInfo output)
		{
			InputStreamInfo input = output.Input;
			Pipe.Pipe pipe = pipeManager.GetPipe(input.FileInfo.Size + 1024);
			if (pipe == null)
			{
				output.Skipped = true;
				return;
			}
			try
			{
				using (FileStream source = new FileStream(input.SourcePath.LogicalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					// A zip of the entry alone: the compressor's thread number picks its deflate
					// state and central directory stream, so the threads do not share either.
					ZipFile entryZip = new ZipFile(new Pipe.PipeStream(pipe), threadNumber + 1, true, true);
					if (password.Length > 0)
					{
						entryZip.IsEncrypted = true;
						entryZip.Password = password;
					}
					string pathInZip = protectZipFileList ? ProtectName(input.PathInZip) : input.PathInZip;
					entryZip.ZipFromStream(pathInZip, source, compressionLevel, threadNumber, new System.IO.FileInfo(input.SourcePath.LogicalPath));

					Stream central = entryZip.TempCentralFileStream[threadNumber];
					central.Seek(0, SeekOrigin.Begin);
					HeaderSignature.ReadVerifyHeaderSignature(HeaderSignature.CentralFile, central);
					ZipItemInfo itemInfo = new ZipItemInfo();
					itemInfo.ReadCentralFileHeader(central);
					itemInfo.OriginalPath = input.Path;
					itemInfo.Serial = input.Serial;
					output.ItemInfo = itemInfo;
					output.Entry = Maybe<Pipe.Pipe>.Just(pipe);
				}
			}
			catch (Exception e)
			{
				pipeManager.ReleasePipe(pipe);
				output.Skipped = true;
				if (CompressionAbortionEvent != null)
					CompressionAbortionEvent(this, new CompressorAbortionArgs(e, input.Path));
			}
		}

		/// <summary>
		/// A folder is an entry of its own, its name ending in "/", with no data: the catalogue
		/// records its offset, through which a restore finds the folder's files.
		/// </summary>
		private void AddDirectory(OutputStreamInfo output)
		{
			InputStreamInfo input = output.Input;
			Pipe.Pipe pipe = pipeManager.GetPipe(1024);
			if (pipe == null)
			{
				output.Skipped = true;
				return;
			}
			ZipItemInfo itemInfo = new ZipItemInfo();
			itemInfo.file_name = (protectZipFileList ? ProtectName(input.PathInZip) : input.PathInZip).TrimEnd('/') + DefaultConstants.ZipDirectorySeparator;
			itemInfo.IsDirectory = true;
			itemInfo.compression_method = 0;
			Utilities.SysDateTimeToMSDOSDate(input.FileInfo.ModificationTime, ref itemInfo.last_mod_file_time, ref itemInfo.last_mod_file_date);
			itemInfo.OriginalPath = input.Path;
			itemInfo.FileInfo = input.FileInfo;
			itemInfo.Serial = input.Serial;
			itemInfo.WriteLocalFileHeader(new Pipe.PipeStream(pipe));
			output.ItemInfo = itemInfo;
			output.Entry = Maybe<Pipe.Pipe>.Just(pipe);
		}

		/// <summary>
		/// The name an entry takes when the file list is protected: the real name encrypted with
		/// the anonymizer, in hex.
		/// </summary>
		private static string ProtectName(string pathInZip)
		{
			byte[] name = System.Text.Encoding.UTF8.GetBytes(pathInZip);
			byte[] cipher;
			lock (Anonymizer)
				using (ICryptoTransform encryptor = Anonymizer.CreateEncryptor())
					cipher = encryptor.TransformFinalBlock(name, 0, name.Length);
			return BitConverter.ToString(cipher).Replace("-", string.Empty);
		}
	}
}
