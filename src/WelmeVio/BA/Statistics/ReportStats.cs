using System;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// The sizes and counts of one backup report, as BackupReport.GenerateStatistics reads them.
	/// </summary>
	[Serializable]
	public class ReportStats
	{
		private long files;
		private long directories;
		private long dataSize;
		private long dataTransferred;
		private long thisBackupSpaceOnMedium;
		private long bytesChanged;
		private long allBackupsSizeOnMedium;
		private long destinationUsedSpace;

		public ReportStats(long files, long directories, long dataSize, long dataTransferred, long thisBackupSpaceOnMedium, long bytesChanged, long allBackupsSizeOnMedium, long destinationUsedSpace)
		{
			this.files = files;
			this.directories = directories;
			this.dataSize = dataSize;
			this.dataTransferred = dataTransferred;
			this.thisBackupSpaceOnMedium = thisBackupSpaceOnMedium;
			this.bytesChanged = bytesChanged;
			this.allBackupsSizeOnMedium = allBackupsSizeOnMedium;
			this.destinationUsedSpace = destinationUsedSpace;
		}

		public long Files
		{
			get { return files; }
		}

		public long Directories
		{
			get { return directories; }
		}

		public long DataSize
		{
			get { return dataSize; }
		}

		public long DataTransferred
		{
			get { return dataTransferred; }
		}

		public long ThisBackupSpaceOnMedium
		{
			get { return thisBackupSpaceOnMedium; }
		}

		public long BytesChanged
		{
			get { return bytesChanged; }
		}

		public long AllBackupsSizeOnMedium
		{
			get { return allBackupsSizeOnMedium; }
		}

		public long DestinationUsedSpace
		{
			get { return destinationUsedSpace; }
		}
	}
}
