using System;
using System.IO;
using System.Threading;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;

namespace WelmeVio.Zip
{
	/// <summary>
	/// The output thread: appends each entry the compressors finished to the archive, moves its
	/// central header to the entry's offset in the archive, and records every item in the report,
	/// the progress and the file catalogue. Sets the finished event when the compressors are done
	/// and their entries written.
	/// </summary>
	public class OutputStreamer
	{
		private readonly QueueOnWait<OutputStreamInfo> queueOutputStreamInfo;
		private readonly Pipe.PipeManager pipeManager;
		private readonly EventWaitHandle exitThreadEvent;
		private readonly GlobalSynchronisation globSync;
		private readonly ZipFile zipFile;

		public Maybe<FileCatalogueBuilderForZip> CatalogueBuilder { get; set; }

		public event Action<string> NTFSStreamTooLongEvent;
		public event ThreadExceptionEventHandler ThreadException;

		public OutputStreamer(QueueOnWait<OutputStreamInfo> queueOutputStreamInfo, Pipe.PipeManager pipeManager, EventWaitHandle exitThreadEvent, GlobalSynchronisation globSync, ZipFile zipFile)
		{
			this.queueOutputStreamInfo = queueOutputStreamInfo;
			this.pipeManager = pipeManager;
			this.exitThreadEvent = exitThreadEvent;
			this.globSync = globSync;
			this.zipFile = zipFile;
			CatalogueBuilder = Maybe<FileCatalogueBuilderForZip>.Nothing;
		}

		public void ThreadRun()
		{
			try
			{
				OutputStreamInfo output;
				while (queueOutputStreamInfo.Dequeue(exitThreadEvent, out output))
					Write(output);
			}
			catch (Exception e)
			{
				if (ThreadException != null)
					ThreadException(this, new ThreadExceptionEventArgs(e));
			}
			finally
			{
				globSync.OutputStreamerThreadFinishedEvent.Set();
			}
		}

		private void Write(OutputStreamInfo output)
		{
			InputStreamInfo input = output.Input;
			string path = input.Path.LogicalPath;
			if (output.Skipped)
			{
				globSync.zipReport.AddSkippedFile(path);
				foreach (FileCatalogueBuilderForZip builder in CatalogueBuilder)
					builder.SkipItem(input.Serial);
				return;
			}

			ulong offset = 0;
			foreach (Pipe.Pipe pipe in output.Entry)
			{
				try
				{
					Stream archive = zipFile.InnerStream;
					offset = (ulong)archive.Position;
					Stream entry = new Pipe.PipeStream(pipe);
					byte[] buffer = new byte[DefaultConstants.DeflateBlockSize];
					int read;
					while ((read = entry.Read(buffer, 0, buffer.Length)) > 0)
						archive.Write(buffer, 0, read);

					ZipItemInfo itemInfo = output.ItemInfo;
					itemInfo.OffsetLocalFileHeader = offset + itemInfo.OffsetLocalFileHeader;
					itemInfo.NTFSStreamsTooLong += OnNTFSStreamTooLong;
					itemInfo.WriteCentralFileHeader(zipFile.TempCentralFileStream[0]);
					zipFile.TotalNumberOfEntries++;
					zipFile.totalNumberOfEntriesInCentralDirectory++;
					zipFile.totalNumberOfEntriesInCentralDirectoryOnThisDisk++;

					if (itemInfo.IsDirectory)
						globSync.zipReport.AddDirectory(path);
					else
					{
						globSync.zipProgress.IncrementFile();
						globSync.zipProgress.IncrementBytes(itemInfo.UncompressedSize);
						globSync.zipProgress.CompressedBytes += itemInfo.CompressedSize;
						globSync.zipReport.AddFile(path, itemInfo.UncompressedSize);
					}
				}
				finally
				{
					pipeManager.ReleasePipe(pipe);
				}
			}
			foreach (FileCatalogueBuilderForZip builder in CatalogueBuilder)
				builder.AddItem(input.Serial, input.Path, input.FileInfo, offset, input.IncludeInBackup);
		}

		private void OnNTFSStreamTooLong(string filePath)
		{
			if (NTFSStreamTooLongEvent != null)
				NTFSStreamTooLongEvent(filePath);
		}
	}
}
