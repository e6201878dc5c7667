/*
 * Computes concurrency limits and a buffer size, each read from configuration with a built-in
 * default chosen by context. Restore and Default share one set of fixed defaults. Backup defaults
 * start from their own values, are halved for slower computers, and are halved again for slower
 * destinations, for upload and chunk sync limits only. Configured values override the computed
 * defaults, and all final values go to the alternate log.
 */
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
	public class InternalOptions : IInternalOptions
	{
		public int MaxOpenFiles { get; set; }

		public int MaxDirectoryWidth { get; set; }

		public int MaxFileConcurrentTasks { get; set; }

		public int MaxFileNonCompactChunkUploadTasks { get; set; }

		public int MaxFileNonCompactChunkSyncTasks { get; set; }

		public int MaxParallelUploads { get; set; }

		public int MaxDownloadQueue { get; set; }

		public int MaxParallelDownloads { get; set; }

		public int CopyToBufferSize { get; set; }

		public int MaxErrors { get; set; }
		
		public InternalOptions(
				OptionsContext context,
				bool reduceThreadingForSlowerComputers,
				bool reduceThreadingForSlowerDestinations)
		{
			// Fixed at 100 and not read from configuration in any context.
			MaxErrors = 100;
			// A context matching no case leaves every limit except MaxErrors at 0.
			switch (context)
			{
			case OptionsContext.Default:
			case OptionsContext.Restore:
			{
				// These defaults are fixed numbers; the reduce flags have no effect in this
				// branch.
				this.MaxOpenFiles = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxOpenFilesForRestore", 20);
				this.MaxDirectoryWidth = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxDirectoryWidthForRestore", 20);
				this.MaxFileConcurrentTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileConcurrentTasksForRestore", 250);
				this.MaxFileNonCompactChunkUploadTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileNonCompactChunkUploadTasksForRestore", 20);
				this.MaxFileNonCompactChunkSyncTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileNonCompactChunkSyncTasksForRestore", 160);
				this.MaxParallelUploads = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxParallelUploadsForRestore", 500);
				this.MaxDownloadQueue = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxDownloadQueueForRestore", 20);
				this.MaxParallelDownloads = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxParallelDownloadsForRestore", 500);
				this.CopyToBufferSize = Config.ConfigHelper.GetPropertyAsInt("", "CCCopyToBufferSizeForRestore", 4 * 1024);
				break;
			}
			case OptionsContext.Backup:
			{
				// Has no property key of its own; it seeds the default for MaxFileConcurrentTasks.
				int DefMaxFileUploadTasks = 500;
				int DefMaxOpenFiles = 10;
				int DefMaxDirectoryWidth = 10;
				int DefMaxFileConcurrentTasks = 10;
				int DefMaxFileNonCompactChunkUploadTasks = 20;
				int DefMaxFileNonCompactChunkSyncTasks = 320;
				int DefMaxParallelUploads = 250;
				// The download queue default follows the open-file default and is then halved
				// separately below.
				int DefMaxDownloadQueue = DefMaxOpenFiles;
				int DefMaxParallelDownloads = 20;

				// Integer division rounds down. Example with both flags: DefMaxFileUploadTasks
				// goes 500 to 250 to 125, DefMaxParallelUploads goes 250 to 125 to 62, and
				// DefMaxOpenFiles goes 10 to 5 and stays there.
				if (reduceThreadingForSlowerComputers)
				{
					DefMaxFileUploadTasks /= 2;
					DefMaxFileConcurrentTasks /= 2;
					DefMaxOpenFiles /= 2;
					DefMaxDirectoryWidth /= 2;
					DefMaxFileNonCompactChunkUploadTasks /= 2;
					DefMaxFileNonCompactChunkSyncTasks /= 2;
					DefMaxParallelUploads /= 2;
					DefMaxDownloadQueue /= 2;
					DefMaxParallelDownloads /= 2;
				}
				// Only upload and chunk sync defaults shrink here; open files, directory width,
				// the download queue and parallel downloads keep the values from the step above.
				if (reduceThreadingForSlowerDestinations)
				{
					DefMaxFileUploadTasks /= 2;
					DefMaxFileNonCompactChunkUploadTasks /= 2;
					DefMaxFileNonCompactChunkSyncTasks /= 2;
					DefMaxParallelUploads /= 2;
				}

				this.MaxOpenFiles = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxOpenFilesForBackup", DefMaxOpenFiles);
				this.MaxDirectoryWidth = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxDirectoryWidthForBackup", DefMaxDirectoryWidth);
				// CCMaxFileUploadTasksForBackup is read first, and
				// CCMaxFileConcurrentTasksForBackup is consulted only when that yields exactly the
				// default. Example: with a default of 500, leaving the first key unset and setting
				// the second to 40 gives 40, while setting the first key to 60 gives 60.
				this.MaxFileConcurrentTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileUploadTasksForBackup", DefMaxFileUploadTasks);
				if (this.MaxFileConcurrentTasks == DefMaxFileUploadTasks)
				{
					this.MaxFileConcurrentTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileConcurrentTasksForBackup", DefMaxFileUploadTasks);
				}
				this.MaxFileNonCompactChunkUploadTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileNonCompactChunkUploadTasksForBackup", DefMaxFileNonCompactChunkUploadTasks);
				this.MaxFileNonCompactChunkSyncTasks = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxFileNonCompactChunkSyncTasksForBackup", DefMaxFileNonCompactChunkSyncTasks);
				this.MaxParallelUploads = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxParallelUploadsForBackup", DefMaxParallelUploads);
				this.MaxDownloadQueue = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxDownloadQueueForBackup", DefMaxDownloadQueue);
				this.MaxParallelDownloads = Config.ConfigHelper.GetPropertyAsInt("", "CCMaxParallelDownloadsForBackup", DefMaxParallelDownloads);
				// The default is 4096 in both branches and is unaffected by the reduce flags.
				this.CopyToBufferSize = Config.ConfigHelper.GetPropertyAsInt("", "CCCopyToBufferSizeForBackup", 4 * 1024);
				break;
			}
			}

			// Logged on every construction, including zeros from an unmatched context.
			EventLog.AlternateLog(nameof(InternalOptions), $"Context: {context}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxOpenFiles)}: {MaxOpenFiles}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxDirectoryWidth)}: {MaxDirectoryWidth}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxFileConcurrentTasks)}: {MaxFileConcurrentTasks}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxFileNonCompactChunkUploadTasks)}: {MaxFileNonCompactChunkUploadTasks}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxFileNonCompactChunkSyncTasks)}: {MaxFileNonCompactChunkSyncTasks}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxParallelUploads)}: {MaxParallelUploads}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxDownloadQueue)}: {MaxDownloadQueue}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(MaxParallelDownloads)}: {MaxParallelDownloads}");
			EventLog.AlternateLog(nameof(InternalOptions), $"{nameof(CopyToBufferSize)}: {CopyToBufferSize}");
		}
	}
}
