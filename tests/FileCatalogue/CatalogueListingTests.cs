using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.DiscoverBackup;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
using Xunit;
using TPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.FileCatalogue
{
	/// <summary>
	/// A job's backups of a folder whose contents change between runs, made as the file copy
	/// engine makes them, each with its catalogue in the job's catalogue folder: the catalogues
	/// as the restore side lists and searches them, and each backup as the Web API finds it.
	/// </summary>
	[Collection("Settings directory")]
	public class CatalogueListingTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-catalogues-" + Guid.NewGuid().ToString("N"));

		public CatalogueListingTests(SettingsDirectory directory)
		{
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void AJobsBackupsAreListedNewestFirstEachVersionOfAFileIsFoundAndEachBackupByItsId()
		{
			var backup = new FileCopyStyleBackup(m_root, "61", "61.1", "report.txt");
			string report = System.IO.Path.Combine(backup.Source, "report.txt");
			string[] names = { "Monday", "Tuesday", "Wednesday" };
			var catalogues = new List<TPath>();
			for (int i = 0; i < names.Length; i++)
			{
				File.WriteAllText(report, new string('x', i + 1));
				if (i == 1)
					File.WriteAllText(System.IO.Path.Combine(backup.Source, "new.txt"), "new");
				catalogues.Add(backup.BackUp(false, names[i]));
				Thread.Sleep(50);
			}

			// The latest two, newest first; then all of them, sorted by their runs' times.
			var repository = new FileCatalogueRepository(new ConstantPasswordPrompter<CatalogueID>(string.Empty));
			repository.SetMetadataCacheEnabled(true);
			var latest = repository.LookForCatalogue(catalogues[0].Parent, true, 2, new ProgressState(), Maybe<IEnumerable<string>>.Nothing);
			Assert.Equal(new[] { catalogues[2].LogicalPath, catalogues[1].LogicalPath }, latest.Select(found => found.Value.LogicalPath));
			repository.LookForCatalogue(catalogues[0].Parent, new ProgressState(), Maybe<IEnumerable<string>>.Nothing);
			repository.PreSortProcessing();
			repository.SortRepositoryByJobDate(false);
			Assert.Equal(Enumerable.Reverse(names), repository.GetAllCatalogueID().Select(id => id.Name));

			// Each version of the changed file, in its backup; the unchanged file once.
			var versions = repository.SearchFiles(new FilePathFilterWildcard("report.txt"));
			Assert.Equal(new[] { "Wednesday 3", "Tuesday 2", "Monday 1" }, versions.Select(found => found.BackupLocation + " " + found.FileInfo.Size));
			Assert.Equal("Wednesday", repository.SearchFiles(new FilePathFilterWildcard("new.txt")).Single().BackupLocation);

			// As the Web API finds them: each backup by its catalogue's id in the catalogues
			// folder's summary cache (a recovery's catalogue), and among this machine's own backups
			// (the backups for recovery).
			IBackupSummaryCache cache = BackupSummaryCache.GetCacheForDirectory(TPath.FromString(BasicPreferences.GetInstance().CataloguesPath));
			foreach (TPath catalogue in catalogues)
			{
				Guid id = BackupSummary.FromFileCatalogue(catalogue).FromMaybe(null).CatalogueUId;
				Assert.Equal(catalogue.LogicalPath, cache.GetCataloguePath(id.ToString())?.LogicalPath);
			}
			// Next week's Monday, its catalogue written again in place: found by its new id.
			TPath again = backup.BackUp(false, names[0]);
			Assert.Equal(again.LogicalPath, cache.GetCataloguePath(BackupSummary.FromFileCatalogue(again).FromMaybe(null).CatalogueUId.ToString())?.LogicalPath);
			Assert.Equal(catalogues.Select(catalogue => catalogue.LogicalPath), KnownBackups.LoadOnlyLocal().Backups.Where(summary => summary.JobKey == "61").Select(summary => summary.CataloguePath.LogicalPath).OrderBy(path => path, StringComparer.Ordinal));
		}
	}
}
