/*
 * Opens a catalogue by id for browsing and returns its root traverser plus VSS writer metadata,
 * reporting failures as HTTP status codes with a message. GetRootCatalogueTraverser reuses a
 * traverser held in FileCatalogueCache under the ROOT path. Otherwise it resolves the file through
 * GetCataloguePath, opens it with a prompter from PasswordPrompterFactory, and caches the new
 * traverser. It then attaches the backup summary and destination, and takes VSS metadata from the
 * cache or reads it from the catalogue and caches it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Data.Zip;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.WebAPI.Helpers
{
	public class FileCatalogueHelper
	{
		[LocalizedSetting]
		[LocalizedSettingVerification(Method.Exists)]
		private static string lsBackupCatalogueNotFound = "Catalogue \"{0}\" not found.";
		[LocalizedSetting]
		[LocalizedSettingVerification(Method.Exists)]
		private static string lsBackupCatalogueInvalidPassword = "Invalid password for catalogue \"{0}\".";

		/// <summary>
		/// Path key under which the root traverser is stored in and looked up from
		/// FileCatalogueCache.
		/// </summary>
		public const string CatalogueRootPath = "ROOT";

		static FileCatalogueHelper()
		{
			LocalizedSettings.Load(typeof(FileCatalogueHelper));
		}

		public static HttpStatusCode GetRootCatalogueTraverser(
			string catalogueId,
			out FileCatalogueTraverser traverser,
			out WriterMetadataCollection writerMetadataCollection,
			out string errorMessage)
		{
			LoggingHelper.LogVerbose(
				() => $"Begin. catalogueId: {catalogueId}");
			HttpStatusCode result = HttpStatusCode.OK;
			traverser = null;
			writerMetadataCollection = null;
			errorMessage = string.Empty;
			//
			traverser = FileCatalogueCache.Instance.GetTraverser(catalogueId, CatalogueRootPath) as FileCatalogueTraverser;
			FileCatalogue.FileCatalogue catalogue = null;
			string cataloguePath = null;
			if (traverser == null)
			{
				LoggingHelper.LogVerbose(
					() =>
					$"Catalogue {catalogueId} is not in the catalogue cache.");
				cataloguePath = GetCataloguePath(catalogueId);
				if (!string.IsNullOrWhiteSpace(cataloguePath) && File.Exists(cataloguePath))
				{
					catalogue = new FileCatalogue.FileCatalogue(cataloguePath, false);
					IPasswordPrompter<CatalogueID> passwordPrompter = PasswordPrompterFactory.Instance.CreateCataloguePasswordPrompter(catalogueId);
					try
					{
						catalogue.Open(passwordPrompter);
					}
					catch (InvalidDecryptionPasswordException)
					{
						errorMessage = lsBackupCatalogueInvalidPassword.FormatWith(cataloguePath);
						// A wrong password returns at once with traverser and metadata still null,
						// and the opened catalogue is not cached.
						return HttpStatusCode.Unauthorized;
					}
					var newTraverser = new FileCatalogueTraverser(catalogue, passwordPrompter, true);
					traverser = newTraverser;

					FileCatalogueCache.Instance.AddOrUpdateTraverser(
						catalogueId,
						CatalogueRootPath,
						newTraverser);
				}
			}
			else
			{
				LoggingHelper.LogVerbose(
					() =>
					$"Catalogue {catalogueId} is in the catalogue cache.");
				catalogue = traverser.FileCatalogue;
			}
			// Pass these through irrespective of if we just loaded the catalogue, or if it was already open.
			BackupSummary backupSummary = BackupSummaryCache.AllCataloguesCache.GetBackupSummary(catalogueId);
			// Summary and destination are set on every call, cached catalogues included; if no
			// summary is found, they are left as they were.
			if (backupSummary != null && catalogue != null)
			{
				catalogue.BackupSummary = backupSummary;
				catalogue.SetBackupDestination(backupSummary.BackupDestination);
			}

			// Populate VSS meta-data
			writerMetadataCollection = FileCatalogueCache.Instance.GetVssMetadata(catalogueId);
			// When the catalogue could not be found, catalogue is null, so only metadata already
			// in the cache is returned.
			if ((writerMetadataCollection == null) && (catalogue != null))
			{
				VssFactory.GetMetadataOptions getMetadataOptions = new VssFactory.GetMetadataOptions();
				writerMetadataCollection = VssFactory.GetBackedUpMetadata(catalogue, getMetadataOptions);
				FileCatalogueCache.Instance.AddOrUpdateVssMetadata(catalogueId, writerMetadataCollection, catalogue);
			}

			// NotFound covers both an unknown id and a resolved path whose file is missing; the
			// message is formatted with cataloguePath, which is null when no cache knows the id.
			if (traverser == null)
			{
				errorMessage = lsBackupCatalogueNotFound.FormatWith(
					cataloguePath);

				result = HttpStatusCode.NotFound;
			}

			LoggingHelper.LogVerbose(
				() => $"End. catalogueId: {catalogueId}, result status: {result}");

			return result;
		}

		public static string GetCataloguePath(string catalogueId)
		{
			// The all-catalogues cache is asked first and the local one only when it has no path;
			// the result is null when neither knows the id.
			Path cataloguePath = BackupSummaryCache.AllCataloguesCache.GetCataloguePath(catalogueId) ??
				BackupSummaryCache.LocalCataloguesCache.GetCataloguePath(catalogueId);
			return cataloguePath?.NormalPath;
		}
	}

	internal class BackupJobsContainer
	{
		public BackupJobsContainer(IEnumerable<BackupJob> jobs)
		{
			Jobs = jobs;
		}

		public IEnumerable<BackupJob> Jobs { get; }
	}
}
