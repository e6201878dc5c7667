/*
 * Tracks the progress of one zip run: counters for files and bytes, the status, and the start and
 * end times from which duration and throughput are derived. Start sets the start time. SetStatus
 * records the end time once the status counts as finished, which freezes RunningTime.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Activities;

namespace WelmeVio.Zip
{
	[Serializable]
	[ActivityDetailDisplay("WelmeVio.BA.BackupEngines.Zip.ZipProgressDetail, WelmeVio.BA.BackupEngines")]
	public class ZipProgress
	{
		private string drive;
		private ZipProgressStatus status;
		private DateTime startTime;
		private DateTime endTime;
		private ulong files;
		private ulong bytes;
		private ulong compressedBytes;
		private string executionKey;
		private string fileBeingProcessed;

		public ZipProgress()
		{
			// Set required defaults
			bytes= 0;
			compressedBytes= 0;
			files= 0;
			status= ZipProgressStatus.notStarted;
			fileBeingProcessed= "";
			drive= "";
		}

		public string FileBeingProcessed
		{
			get
			{
				return fileBeingProcessed;
			}
			set
			{
				fileBeingProcessed= value;
			}
		}

		public string ExecutionKey
		{
			get
			{
				return executionKey;
			}
			set
			{
				this.executionKey= value;
			}
		}

		public bool IsFinished
		{
			get
			{
				// Cancelled and every status ordered after it in the enum count as finished.
				return status >= ZipProgressStatus.cancelled;
			}
		}

		public string Drive
		{
			get
			{
				return drive;
			}
			set
			{
				drive= value;
			}		
		}

		public string StatusString
		{
			get
			{
				return LocalizedEnums.ToString(status);
			}
		}

		public ZipProgressStatus Status
		{
			get
			{
				return status;
			}
		}

		public ulong Files
		{
			get
			{
				return files;
			}
		}

		public ulong Bytes
		{
			get
			{
				return bytes;
			}
		}
				
		public ulong CompressedBytes
		{
			get
			{
				return compressedBytes;
			}
			set
			{
				compressedBytes= value;
			}	
		}

		public void Start()
		{
			startTime= DateTimeEx.Now;
		}

		public void IncrementFile()
		{
			files++;
		}

		public void IncrementBytes(ulong numBytes)
		{
			bytes+= numBytes;
		}

		public double MbPerSec
		{
			get
			{				
				// Example: 10,485,760 bytes over 5 seconds gives 2,097,152 bytes per second, which
				// is 2 MB/s; with zero elapsed seconds the division yields infinity or NaN.
				return (bytes / RunningTimeInSec) / 1024 / 1024;
			}
		}

		public TimeSpan RunningTime
		{
			get
			{
				// Before Start, the start time is DateTime's default value, so the span runs from
				// that value up to now.
				if (IsFinished)
					return endTime - startTime;
				else
					return DateTimeEx.Now - startTime;
			}
		}

				
		public double RunningTimeInSec
		{
			get
			{
				return RunningTime.TotalSeconds;
			}
		}

		public void SetStatus(ZipProgressStatus status)
		{
			this.status= status;
			// Setting a finished status again overwrites the end time.
			if (IsFinished)
				endTime= DateTimeEx.Now;
		}
	}

}
