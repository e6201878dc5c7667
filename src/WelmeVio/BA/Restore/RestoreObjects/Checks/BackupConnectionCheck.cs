/*
 * Checks whether the restorer's destination context, when it is a backup destination, can be
 * reached, and marks the result a major error when it cannot. The test runs only if at least one
 * file is selected, and never more than once.
 */
namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
	using System.Collections.Generic;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.Images;
	using WelmeVio.BA.Restore.Reporting;
	using WelmeVio.Restore;
	using WelmeVio.Traverser;
	using WelmeVio.Logging;

	public partial class BackupConnectionCheck : IRestoreCheck
	{
		#region IRestoreCheck Members

		public CheckType CheckType
		{
			get { return CheckType.BackupLocationConnection; }
		}

		public Result PerformCheck(Restorer restorer)
		{
			Result result = new Result();

			foreach (KeyValuePair<Path, FileInfo> kvp in restorer.SelectedFilesAndFileInfos)
			{
				BackupDestination backupDestination = restorer.DestinationContext as BackupDestination;
				// A context that is no backup destination is not tested and passes with the default result.
				if (backupDestination != null)
				{
					string message = string.Empty;
					// Connected means a status ranked below Errors, so a status of Errors or worse
					// fails the check.
					bool isConnected = backupDestination.TestConnection(ref message, null, null, null).Status < BackupReporting.BackupReportStatus.Errors;
					if (isConnected) message = string.Empty;
					resultMessage = message ?? string.Empty;
					EventLog.AlternateLog("BackupConnectionCheck", string.IsNullOrWhiteSpace(message)
						? "Backup destination is connected"
						: "Backup destination is not connected: " + message);

					if (!isConnected)
						result.ResultType = ResultImagesType.MajorError;
				}

				// Only the first entry matters: the loop just makes the test depend on there being
				// a selection.
				break;
			}

			EventLog.AlternateLog("BackupConnectionCheck", "Returning connection check result of " + ImageTypeToString(result.ResultType));
			return result;
		}

		#endregion
	}
}
