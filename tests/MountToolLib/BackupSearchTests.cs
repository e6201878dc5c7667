using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MountToolLib;
using MountToolLib.Information;
using Xunit;

namespace WelmeVio.Tests.MountToolLib
{
	public class BackupSearchTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-backupsearch-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private void Backup(string machine, string folder, bool withImage = true)
		{
			string backup = Path.Combine(root, "WindowsImageBackup", machine, folder);
			Directory.CreateDirectory(backup);
			if (withImage)
				File.WriteAllBytes(Path.Combine(backup, Guid.NewGuid() + ".vhdx"), new byte[512]);
		}

		/// <summary>
		/// A search keeps each machine's newest backups up to the limit and counts the rest as
		/// skipped; with no limit it lists them all. A backup folder without a backup time in its
		/// name or without a disk image is reported as corrupted, not listed; a folder holding no
		/// image backups gives none.
		/// </summary>
		[Fact]
		public void TheSearchLimitsEachMachineAndReportsUnreadableBackups()
		{
			Backup("PC1", "Backup 2020-01-01 100000");
			Backup("PC1", "Backup 2021-01-01 100000");
			Backup("PC1", "Backup 2022-01-01 100000");
			Backup("PC2", "Backup 2019-06-01 080000");
			Backup("PC2", "Backup 2023-06-01 080000", false);
			Backup("PC2", "Logs");
			BackupSearch search = new BackupSearch { MaxRestorePoints = 2 };
			int skipped;
			Dictionary<IBackupLocationProperties, Exception> corrupted;

			List<IBackupInformation> found = search.GetAvailableBackups(root, SnapshotTypes.EFS, out skipped, out corrupted);

			Assert.Equal(new[] { "PC1 2022", "PC1 2021", "PC2 2019" }, found.Select(b => b.OriginalMachineName + " " + b.DateTime.Year));
			Assert.Equal(1, skipped);
			Assert.Equal(new[] { "Backup 2023-06-01 080000", "Logs" }, corrupted.Keys.Select(k => Path.GetFileName(k.BackupLocation)).OrderBy(n => n));
			Assert.Single(found[0].AvailableDrives);

			search.MaxRestorePoints = 0;
			Assert.Equal(4, search.GetAvailableBackups(root, SnapshotTypes.EFS, out skipped, out corrupted).Count);
			Assert.Equal(0, skipped);
			Assert.Empty(search.GetAvailableBackups(Path.Combine(root, "nothing"), SnapshotTypes.EFS, out skipped, out corrupted));
		}
	}
}
