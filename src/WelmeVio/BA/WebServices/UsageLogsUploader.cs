/*
 * Uploads finished usage logs in the background through one shared instance, then removes each
 * uploaded file. UploadLogsAsync starts the worker, or, if a pass is already running, sets
 * repeatAgain so the running loop scans again. Each pass takes a snapshot of the completed logs
 * and posts them one at a time through UsageLogsWebQuery. After a Success response the file is
 * deleted, or renamed if the delete fails. After any other response the error is logged and the
 * file is deleted only once it is older than 14 days.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

using WelmeVio.Logging;
using WelmeVio.BA.WebServices;

namespace WelmeVio.BA.WebServices
{
	public class UsageLogsUploader
	{
		/// <summary>
		/// Lazy creation with a protected constructor gives one shared worker, so passes cannot
		/// overlap.
		/// </summary>
		private static Lazy<UsageLogsUploader> instance = new Lazy<UsageLogsUploader>(() => new UsageLogsUploader());
		public static UsageLogsUploader Instance { get { return instance.Value; } }

		public void UploadLogsAsync()
		{
			if (!bkgFindAndUploadLogs.IsBusy)
			{
				bkgFindAndUploadLogs.RunWorkerAsync();
			}
			else
			{
				// Starting no second worker here means a request made mid-pass is served by one
				// more loop iteration.
				repeatAgain = true;
			}
		}

		public void CancelAsync()
		{
			// Cancellation is checked only before each file, so an upload already in progress
			// still finishes.
			bkgFindAndUploadLogs.CancelAsync();
		}

		private static TimeSpan removeLogsIfOlderThen = TimeSpan.FromDays(14);
		private volatile bool repeatAgain;

		private BackgroundWorker bkgFindAndUploadLogs = new BackgroundWorker();

		protected UsageLogsUploader()
		{
			bkgFindAndUploadLogs.DoWork += new DoWorkEventHandler(bkgFindAndUploadLogs_DoWork);
			bkgFindAndUploadLogs.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkgFindAndUploadLogs_Completed);
			bkgFindAndUploadLogs.WorkerSupportsCancellation = true;
		}

		private void bkgFindAndUploadLogs_DoWork(object sender, DoWorkEventArgs e)
		{
			do
			{
				// Cleared before the snapshot, so a request that arrives during this pass causes
				// one more scan.
				repeatAgain = false;
				string[] completedLogs = UsageLogs.GetCompletedOnly().ToArray();

				foreach (string logFullName in completedLogs)
				{
					if (bkgFindAndUploadLogs.CancellationPending)
					{
						return;
					}

					var response = UsageLogsWebQuery.UploadUsageLog(logFullName);

					if (response.ContentType == UsageLogsWebQuery.ContentTypeEnum.Success)
					{
						EventLog.LogEvent(EventLevel.Debug, "UsageLogsUploader", "Usage logs upload succeeded.");

						if (!DeleteLog(logFullName))
						{
							// Appends "~", so "a.log" becomes "a.log~".
							RenameLog(logFullName);
						}

						continue;
					}

					EventLog.LogError(ErrorLevel.Error, "UsageLogsUploader", response.ContentType.ToString(), 
						string.Format("Unexpected response for usage logs upload: {0}", response.Text));

					// It fails to send but it checks and if the file is older than 14 days, delete them to cleanup.
					DeleteLogIfOld(logFullName);
				}
			}
			while(repeatAgain);
		}

		/// <summary>
		/// Only an exception that escaped DoWork arrives here, and that exception has already ended
		/// the pass, leaving the remaining files unprocessed.
		/// </summary>
		private void bkgFindAndUploadLogs_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				EventLog.LogError(ErrorLevel.Error, "UsageLogsUploader", "", "Unexpected error",
					e.Error);
			}
		}

		/// <summary>
		/// Returns false only when File.Delete threw; the reason goes to AlternateLog, not the
		/// normal event log.
		/// </summary>
		private static bool DeleteLog(string logFullPath)
		{
			var returnVal = true;
			try
			{
				File.Delete(logFullPath);
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("UsageLogsUploader", 
					string.Format("Failed to remove the log {0}. Error: {1}", logFullPath, ex.Message));
				returnVal = false;
			}

			return returnVal;
		}

		private static void DeleteLogIfOld(string logFullPath)
		{
			if (File.Exists(logFullPath))
			{
				// Uses creation time with a strict comparison, so a file 15 days old is deleted
				// and one exactly 14 days old is kept.
				if (DateTime.UtcNow - File.GetCreationTimeUtc(logFullPath) > removeLogsIfOlderThen)
				{
					DeleteLog(logFullPath);
				}
			}
		}

		private static void RenameLog(string logFullPath)
		{
			try
			{
				File.Move(logFullPath, logFullPath + "~");
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("UsageLogsUploader", 
						string.Format("Failed to rename the log {0}. Error: {1}", logFullPath, ex.Message));
			}
		}
	}
}
