using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Newtonsoft.Json;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.WebAPI.Helpers
{
	/// <summary>
	/// Runs a recovery outside the Web API, as BAExecutorWinApp does for "r &lt;RecoveryId&gt;
	/// &lt;Settings file&gt;": the selections are read from the JSON file the recovery was saved to, and
	/// the restore runs as the Recovery controller runs it. RecoveryCompleted is raised when the
	/// restore has ended, whether or not it succeeded, and also when it could not be started.
	/// </summary>
	public class RecoveryHelper
	{
		public event EventHandler RecoveryCompleted;

		public RestoreProgressController RestoreController { get; private set; }

		/// <summary>
		/// The selections saved for the recovery, as the Web API's JSON. Throws when the file
		/// holds none.
		/// </summary>
		public RecoverySelections LoadRecoverySelectionsFromFile(string recoverySelectionsJsonPath, string recoveryId)
		{
			RecoverySelections selections = JsonConvert.DeserializeObject<RecoverySelections>(File.ReadAllText(recoverySelectionsJsonPath));
			if (selections == null)
			{
				throw new InvalidDataException(string.Format("Recovery {0}: no recovery selections in '{1}'.", recoveryId, recoverySelectionsJsonPath));
			}

			return selections;
		}

		/// <summary>
		/// Starts the restore of the selections; runInBackground runs it on a task of its own and
		/// returns at once, otherwise it returns when the restore has ended. False when the
		/// catalogue could not be loaded: nothing is restored then.
		/// </summary>
		public bool StartRecovery(RecoverySelections selections, string recoveryId, bool runInBackground)
		{
			try
			{
				RestoreController = SetUpRestore(selections, "RecoveryHelper", $"Recovery {recoveryId}: ");
				if (RestoreController == null)
				{
					OnRecoveryCompleted();
					return false;
				}
			}
			catch (Exception)
			{
				OnRecoveryCompleted();
				throw;
			}

			if (runInBackground)
			{
				Task.Run(() => DoRecovery(selections, recoveryId));
			}
			else
			{
				DoRecovery(selections, recoveryId);
			}

			return true;
		}

		/// <summary>
		/// The restore controller set up for the selections, as the Recovery controller and the
		/// executor start a recovery; null (logged under the category) when the catalogue could
		/// not be loaded.
		/// </summary>
		public static RestoreProgressController SetUpRestore(RecoverySelections selections, string category, string logPrefix = "")
		{
			var selectionsCollection = FormSelectionsCollection(selections.Selections ?? Enumerable.Empty<RecoverySelection>());

			FileCatalogueTraverser fileCatalogueTraverser;
			WriterMetadataCollection vssWriterMetadata;
			string syncErrorMessage;

			HttpStatusCode httpStatusCode = FileCatalogueHelper.GetRootCatalogueTraverser(selections.CatalogueId, out fileCatalogueTraverser, out vssWriterMetadata, out syncErrorMessage);

			if (httpStatusCode != HttpStatusCode.OK)
			{
				EventLog.LogError(ErrorLevel.Warning, category, "", $"{logPrefix}Failed to load FileCatalogue {selections.CatalogueId}. statusCode: {httpStatusCode}, errorMessage: {syncErrorMessage}");
				return null;
			}

			var restoreController = new RestoreProgressController(true, selections.IsReconstruction);
			restoreController.Password = selections.Password ?? string.Empty;

			var passwordPrompter = new ConstantPasswordPrompter<CatalogueID>(selections.Password ?? string.Empty);
			RestoreOptions restoreOptions = new RestoreOptions
			{
				RestoreToOriginalLocation = selections.RecoverToOriginalLocation,
				DryRun = false,
				EnableVSS = false,
				OverwriteFileType = selections.OverwriteOption,
				RestoreNTFSStreams = selections.RestoreSecurityAttributes,
				SpecificRestoreDestinationPath = Path.FromString(selections.AlternateLocation ?? string.Empty),
				TakeOwnership = selections.TakeOwnerShip,
				VerboseOutput = false,
				WarnAboutSkippingReparsePoints = false,
				IsReconstruction = selections.IsReconstruction || ProductConfig.ForceReconstructionRecovery,
				IsCloudRestoreLimitEnabled = selections.DownloadSpeedLimitEnabled,
				DownloadSpeedLimitBytesPerSecond = selections.DownloadSpeedLimit_BytesPerSecond,
				NewOwnerName = selections.CurrentUser
			};

			restoreController.SetupParameters(selectionsCollection, restoreOptions, fileCatalogueTraverser, passwordPrompter, new EmptyTraverser());

			return restoreController;
		}

		private void DoRecovery(RecoverySelections selections, string recoveryId)
		{
			// With no UI the controller answers a failed location check itself; a request to
			// change medium is ignored rather than answered.
			RestoreController.ChangeOfMediumRequired += (sender, args) => args.Ignore = true;

			try
			{
				BackupDestinations.BackupDestination destination;

				// An alternate source given with the selections comes first; otherwise the
				// destination kept with the catalogue's summary.
				if (selections.AlternateSourceLocation != null)
				{
					destination = MapperHelper.Instance.Map<BackupDestinations.BackupDestination>(selections.AlternateSourceLocation);
				}
				else
				{
					var selectedSummary = BackupSummaryCache.AllCataloguesCache.GetBackupSummary(selections.CatalogueId);
					destination = selectedSummary?.BackupDestination as BackupDestinations.BackupDestination;
				}

				RestoreController.AlternateSourceLocation = destination;

				RestoreController.DoActivities(true);
			}
			catch (Exception ex)
			{
				EventLog.LogDebug("RecoveryHelper", $"Recovery {recoveryId}: 'RestoreController.DoActivities(true)' has thrown exception: {ex}");
			}
			finally
			{
				try
				{
					RestoreController.Unmount();
				}
				catch (Exception ex)
				{
					EventLog.LogDebug("RecoveryHelper", $"Recovery {recoveryId}: 'RestoreController.Unmount()' has thrown exception: {ex}");
				}
				finally
				{
					// A catalogue recovered from discovery leaves the discovered folder prepared
					// again, as after a recovery through the Web API.
					var selectedCatalogue = BackupDiscoveryHelper.Instance.DiscoveredBackupSummariesCache?.GetBackupSummary(selections.CatalogueId);
					if (selectedCatalogue != null)
					{
						BackupDiscoveryHelper.Instance.PrepareDiscoveredCataloguesDirectory();
					}

					OnRecoveryCompleted();
				}
			}
		}

		private void OnRecoveryCompleted()
		{
			RecoveryCompleted?.Invoke(this, EventArgs.Empty);
		}

		private static BA.BackupSelections.SelectionsCollection FormSelectionsCollection(IEnumerable<RecoverySelection> recoverySelections)
		{
			List<BA.BackupSelections.BackupSelectionsBase> selectionsCollection = new List<BA.BackupSelections.BackupSelectionsBase>();

			var foldersSelections = recoverySelections.Where(x => x.SelectionType == RecoverySelectionType.Folders).SelectMany(x => x.Inclusions.Select(Path.FromString));
			var filesSelections = recoverySelections.Where(x => x.SelectionType == RecoverySelectionType.Files).SelectMany(x => x.Inclusions.Select(Path.FromString));

			var fileSelections = BA.BackupSelections.SelectionsCollectionFactory.Instance.CreateFileSelectionsFromPaths(filesSelections, foldersSelections);
			selectionsCollection.Add(fileSelections);

			var vssWriterSelections = recoverySelections.Where(x => x.SelectionType == RecoverySelectionType.VSS).Select(x => MapperHelper.Instance.Map<BA.BackupSelections.VssSelections>(x));
			selectionsCollection.AddRange(vssWriterSelections);

			return new BA.BackupSelections.SelectionsCollection(selectionsCollection.ToArray());
		}
	}
}
