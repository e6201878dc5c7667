using System;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Functional;
using Xunit;
using TPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.Destinations
{
	/// <summary>
	/// The medium's cache as the file based engine takes it (a LocalBackupCache over the medium
	/// folder, with the backup's catalogues): what the folder holds is read from the disk, and
	/// the oldest backups go, with their catalogues, to keep the number set.
	/// </summary>
	public class BackupCacheTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-cache-" + Guid.NewGuid().ToString("N"));

		public BackupCacheTests()
		{
			Directory.CreateDirectory(m_root);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		private string Make(string name, int daysOld)
		{
			string file = Path.Combine(m_root, name);
			File.WriteAllText(file, name);
			File.SetLastWriteTime(file, DateTime.Now.AddDays(-daysOld));
			return file;
		}

		[Fact]
		public void KeepingTwoBackupsRemovesTheOldestWithTheirCataloguesAndLeavesOtherFiles()
		{
			Make("mon.bkf", 4);
			Make("mon.cat", 4);
			Make("tue.bkf.zip", 3);
			Make("wed.bkf", 2);
			Make("thu.ZIP", 1);
			Make("notes.txt", 9);

			BackupCache medium = new BackupCache { Type = BackupCacheType.KeepNumberOfBackups, NumberOfBackupsToKeep = 2 };
			LocalBackupCache cache = new LocalBackupCache(medium, backup =>
				new[] { TPath.FromString(Path.Combine(m_root, Path.GetFileNameWithoutExtension(backup.Name) + ".cat")) });
			cache.Directory = m_root;

			cache.ActivateCache();

			// Room is made for the backup about to be written: one of the two kept is its place.
			Assert.Equal(new[] { "mon.bkf", "tue.bkf.zip", "wed.bkf" }, cache.SuccessfullyDeleted.Select(Path.GetFileName).ToArray());
			Assert.Empty(cache.UnsuccessfullyDeleted);
			Assert.Equal(new[] { "notes.txt", "thu.ZIP" }, Directory.GetFiles(m_root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
		}

		/// <summary>
		/// The file copy engine's cache (each backup a folder) keeping seven days of backups named
		/// by their weekday, before next Monday's run: last Monday's backup, the one expired, is
		/// deleted (it isn't renamed onto its own name, which fails).
		/// </summary>
		[Fact]
		public void KeepingSevenDaysDeletesTheExpiredBackupOfTheNextRunsName()
		{
			string[] days = { "Monday", "Tuesday", "Wednesday" };
			for (int i = 0; i < days.Length; i++)
			{
				string folder = Path.Combine(m_root, days[i]);
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, "report.txt"), days[i]);
				Directory.SetLastWriteTime(folder, DateTime.Now.AddDays(i - 7));
			}

			BackupCache medium = new BackupCache { Type = BackupCacheType.KeepNumberOfDaysOld, NumberOfDaysToKeep = 7 };
			LocalBackupCacheForDirectory cache = new LocalBackupCacheForDirectory(medium, backup => new TPath[0]) { Directory = m_root };
			cache.PerformStartupCheck(Maybe<TPath.Component>.Just(new TPath.Component("Monday")));

			Assert.Equal(new[] { "Monday" }, cache.SuccessfullyDeleted.Select(Path.GetFileName).ToArray());
			Assert.Empty(cache.UnsuccessfullyDeleted);
			Assert.Equal(new[] { "Tuesday", "Wednesday" }, Directory.GetDirectories(m_root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
		}

		/// <summary>
		/// The same cache where a file already holds the next run's name: the expired backup
		/// can't be renamed onto it, so it stays under its old name, and so does its catalogue.
		/// </summary>
		[Fact]
		public void AnExpiredBackupThatCannotBeRenamedKeepsItsCatalogue()
		{
			string folder = Path.Combine(m_root, "Monday");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "report.txt"), "Monday");
			Directory.SetLastWriteTime(folder, DateTime.Now.AddDays(-7));
			string catalogue = Make("Monday.cat", 7);
			Make("Friday", 0);

			BackupCache medium = new BackupCache { Type = BackupCacheType.KeepNumberOfDaysOld, NumberOfDaysToKeep = 7 };
			LocalBackupCacheForDirectory cache = new LocalBackupCacheForDirectory(medium, backup =>
				new[] { TPath.FromString(Path.Combine(m_root, backup.Name + ".cat")) }) { Directory = m_root };
			cache.PerformStartupCheck(Maybe<TPath.Component>.Just(new TPath.Component("Friday")));

			Assert.Empty(cache.SuccessfullyDeleted);
			Assert.Single(cache.UnsuccessfullyDeleted);
			Assert.True(Directory.Exists(folder));
			Assert.True(File.Exists(catalogue));
		}
	}
}
