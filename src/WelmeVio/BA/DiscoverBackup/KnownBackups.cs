using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Preferences;

namespace WelmeVio.BA.DiscoverBackup
{
	/// <summary>
	/// The backups already known, as the summaries their catalogues hold: this machine's own
	/// catalogues (its jobs' folders in the catalogue folder), and with them those discovered on
	/// destinations and added by the user (its discovered and added folders). A catalogue without
	/// a readable summary is passed over.
	/// </summary>
	public class KnownBackups
	{
		private readonly List<BackupSummary> backups;

		private KnownBackups(IEnumerable<BackupSummary> backups)
		{
			this.backups = backups.ToList();
		}

		public IEnumerable<BackupSummary> Backups
		{
			get { return backups; }
		}

		/// <summary>
		/// The backups of this machine's own catalogues.
		/// </summary>
		public static KnownBackups LoadOnlyLocal()
		{
			return Load(false);
		}

		/// <summary>
		/// The backups of every catalogue known here, the discovered and added ones included.
		/// </summary>
		public static KnownBackups LoadAll()
		{
			return Load(true);
		}

		/// <summary>
		/// The backups holding components of the VSS application with the given writer.
		/// </summary>
		public IEnumerable<BackupSummary> GetVSSApplicationBackups(Guid writerId)
		{
			return backups.Where(backup => backup.VSSApplications.Any(application => application.WriterId == writerId));
		}

		/// <summary>
		/// A backed-up volume by its drive letter where it has one, else by its path.
		/// </summary>
		public static string GetVolumeName(VolumeBackedUp volume)
		{
			return volume.DriveLetter.Match(() => volume.FullPath.ToString(), driveLetter => driveLetter.ToString());
		}

		private static KnownBackups Load(bool withDiscoveredAndAdded)
		{
			BasicPreferences preferences = BasicPreferences.GetInstance();
			string cataloguesPath = preferences.CataloguesPath;
			List<BackupSummary> summaries = new List<BackupSummary>();
			if (Directory.Exists(cataloguesPath))
			{
				foreach (string catalogue in Directory.GetFiles(cataloguesPath, "*.bac", SearchOption.AllDirectories))
				{
					if (!withDiscoveredAndAdded && (catalogue.StartsWith(preferences.DiscoveredCataloguesPath + Path.DirectorySeparatorChar) || catalogue.StartsWith(preferences.AddedCataloguesPath + Path.DirectorySeparatorChar)))
						continue;
					foreach (BackupSummary summary in BackupSummary.FromFileCatalogue(WelmeVio.Traverser.Path.FromString(catalogue)))
						summaries.Add(summary);
				}
			}
			return new KnownBackups(summaries);
		}
	}
}
