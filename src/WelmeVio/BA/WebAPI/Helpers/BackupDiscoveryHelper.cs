/*
 * Copies catalogue files found under a backup location into one local working folder and exposes
 * the summaries read back from that folder. DiscoverCatalogues drives the flow: it wipes and
 * recreates the folder through PrepareDiscoveredCataloguesDirectory and copies each catalogue,
 * plus the job key file for encrypted ones, after a free-space check. It then reads the folder
 * back through its summary cache and points each summary at a destination built from the caller's
 * backup location. The single instance and its folder path are fixed on first use, and every
 * method works on that folder and its cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Win32;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.WebAPI.Helpers
{
	public class BackupDiscoveryHelper
	{
		[LocalizedSetting]
		[LocalizedSettingVerification(Method.Exists)]
		private static string lsLocateBackupErrorInvalidPath = "Error connecting to \"{0}\".  Please ensure that path is valid.";
		[LocalizedSetting]
		[LocalizedSettingVerification(Method.Exists)]
		private static string lsLocateBackupErrorInvalidCredentials = "Error connecting to \"{0}\".  Please provide valid credentials and try again.";

		private static readonly BackupDiscoveryHelper _instance;
		private Path _discoveredCataloguesDirectory;

		/// <summary>
		/// Loads the localized message strings first, then builds the one instance that Instance
		/// returns.
		/// </summary>
		static BackupDiscoveryHelper()
		{
			LocalizedSettings.Load(typeof (BackupDiscoveryHelper));
			_instance = new BackupDiscoveryHelper();
		}

		private BackupDiscoveryHelper()
		{
			// The folder path is read from preferences once, so later changes to
			// DiscoveredCataloguesPath do not move it for this process.
			_discoveredCataloguesDirectory = WelmeVio.Traverser.Path.FromString(BasicPreferences.GetInstance().DiscoveredCataloguesPath);
		}

		public static BackupDiscoveryHelper Instance
		{
			get { return _instance; }
		}

		public Path DiscoveredCataloguesDirectory
		{
			get { return _discoveredCataloguesDirectory; }
		}

		public IEnumerable<BackupSummary> DiscoverCatalogues(Path discoverySourceDirectory, IBackupDestinationForFileCatalogues backupsLocation)
		{
			BackupSummaryCache.LocalCataloguesCache.Refresh();
			BackupSummaryCache.LocalCataloguesCache.BackupSummaries.Select(s => s.CatalogueUId);

			// Rediscovering from the working folder itself skips the wipe and copy, since the wipe
			// would delete the files being read; only the read-back below runs.
			if (discoverySourceDirectory != DiscoveredCataloguesDirectory) // don't copy if we're discovering catalogues that we've already discovered
			{
				PrepareDiscoveredCataloguesDirectory();

				// Catalogues are looked for under the BackupSubFolder of the given location, not
				// its root. If that subfolder is absent, nothing is copied, but the emptied
				// working folder is still read.
				discoverySourceDirectory /= (Path.Component) BackupDestination.BackupSubFolder;
				if (discoverySourceDirectory.IsDirectory())
				{
					IBackupSummaryCache sourceCache = BackupSummaryCache.GetCacheForDirectory(discoverySourceDirectory,
						true);
					// The as-cast yields null for caches that are not IDisposable, and using on
					// null does nothing, so only disposable caches are released.
					using (sourceCache as IDisposable)
					{
						CopyCataloguesToDiscoveredCataloguesDirectory(sourceCache.BackupSummaries);
					}
				}
			}

			// Refresh rereads the folder so the summaries reflect the files just copied.
			IBackupSummaryCache destinationCache = BackupSummaryCache.GetCacheForDirectory(DiscoveredCataloguesDirectory, true);
			destinationCache.Refresh();
			foreach (BackupSummary backupSummary in destinationCache.BackupSummaries)
			{
				// Each summary gets its own clone of backupsLocation, with the summary's stored
				// destination assigned onto it. Both casts throw InvalidCastException if the
				// objects are not BackupDestination instances.
				var backupDestination = SettingsBase.CloneLocal((BackupDestination) backupsLocation);
				backupDestination.Assign((BackupDestination) backupSummary.BackupDestination);
				backupSummary.SetBackupDestination(backupDestination);
				if (backupSummary.IsCatalogueEncrypted)
				{
					backupSummary.CataloguePasswordPrompter = new ConstantPasswordPrompter<CatalogueID>(null);
				}
			}

			// Returns the same summary objects that were updated in the loop.
			return destinationCache.BackupSummaries;
		}

		public void PrepareDiscoveredCataloguesDirectory()
		{
			if (DiscoveredCataloguesDirectory.IsDirectory())
			{
				try
				{
					try
					{
						Directory.Delete(DiscoveredCataloguesDirectory.NormalPath, true);
					}
					finally
					{
						// Refreshing in finally lets the cache drop summaries for deleted files
						// even when the delete fails partway.
						BackupSummaryCache.GetCacheForDirectory(DiscoveredCataloguesDirectory, true).Refresh();
					}
				}
				catch (Exception ex)
				{
					// A failed delete is only logged, so old files may remain; CreateDirectory
					// below succeeds on an existing folder.
					LoggingHelper.LogError(this, "Error preparing the discovered catalogues temporary folder", ex);
				}
			}

			Directory.CreateDirectory(DiscoveredCataloguesDirectory.NormalPath);
		}

		public void TestAccessToPath(string destinationPath)
		{
			try
			{
				var di = new DirectoryInfo(destinationPath);
				// Reading the ACL makes a real request against the path. InvalidOperationException
				// maps to the invalid-path message and UnauthorizedAccessException to the
				// credentials message, each keeping the original as inner exception; any other
				// exception propagates unchanged.
				di.GetAccessControl();
			}
			catch (InvalidOperationException ex)
			{
				throw new Exception(lsLocateBackupErrorInvalidPath.FormatWith(destinationPath), ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new Exception(lsLocateBackupErrorInvalidCredentials.FormatWith(destinationPath), ex);
			}
		}

		/// <summary>
		/// Registers the discovered folder's cache and reads the summaries there, so that
		/// DiscoveredBackupSummariesCache (and the all-catalogues cache) find them in a process that
		/// did not discover them itself.
		/// </summary>
		public void PopulateDiscoveredBackupSummariesCache()
		{
			BackupSummaryCache.GetCacheForDirectory(DiscoveredCataloguesDirectory, true).Refresh();
		}

		public IBackupSummaryCache DiscoveredBackupSummariesCache
		{
			// TryGetCacheForDirectory is used instead of GetCacheForDirectory(..., true), so this
			// sees the folder's cache only after DiscoverCatalogues or
			// PopulateDiscoveredBackupSummariesCache has run in this process.
			get { return BackupSummaryCache.TryGetCacheForDirectory(Instance.DiscoveredCataloguesDirectory); }
		}

		private void CopyCataloguesToDiscoveredCataloguesDirectory(IEnumerable<BackupSummary> backupSummaries)
		{
			foreach (BackupSummary backupSummary in backupSummaries)
			{
				// Summaries whose catalogue file is missing are skipped with a debug message and
				// keep their original path.
				if (!backupSummary.CataloguePath.IsFile())
				{
					LoggingHelper.LogDebug(this, $"Discovered catalogue '{backupSummary.CataloguePath}' not found.");
					continue;
				}

				try
				{
					CopyCatalogueToDiscoveredCataloguesDirectory(backupSummary);
				}
				catch (Exception ex)
				{
					// A failed copy is logged and the loop moves on, so one bad catalogue does not
					// stop the rest; that summary keeps its source CataloguePath.
					LoggingHelper.LogError(this,
						$"Couldn't copy discovered catalogue '{backupSummary.CataloguePath}' into '{DiscoveredCataloguesDirectory}'.", ex);
				}
			}
		}

		private void CopyCatalogueToDiscoveredCataloguesDirectory(BackupSummary backupSummary)
		{
			Path sourceCataloguePath = backupSummary.CataloguePath;
			// Each catalogue goes into a subfolder named by its CatalogueUId, so catalogues with
			// the same file name do not collide. For example, UId X with file name f lands at the
			// working folder's X\f.
			Path destFolder = DiscoveredCataloguesDirectory /
			                  (Path.Component) (backupSummary.CatalogueUId.ToString());

			Directory.CreateDirectory(destFolder.NormalPath);

			Path destCataloguePath = destFolder / sourceCataloguePath.FileName;

			if (backupSummary.IsCatalogueEncrypted)
			{
				Path setOfBackupsPath = sourceCataloguePath.Parent.Parent; // BAS\G:\CATALOGUES\LUs - up two levels to where the job key is stored
				Path sourceKeyPath = EncryptionAesJobEncryptionKeyHelper.GetKeyFileAtBackupLocation(backupSummary.JobKey, setOfBackupsPath.NormalPath);
				if (sourceKeyPath.IsFile())
				{
					CheckFreeSpaceForFile(DiscoveredCataloguesDirectory, sourceKeyPath);
					// The key file is copied into the root of the working folder, not the
					// catalogue's subfolder. A missing key file is skipped, and the catalogue is
					// still copied.
					EncryptionAesJobEncryptionKeyHelper.CopyKeyFileBetweenBackups(backupSummary.JobKey, sourceKeyPath.LogicalPath, DiscoveredCataloguesDirectory.NormalPath);
				}
			}
			CheckFreeSpaceForFile(DiscoveredCataloguesDirectory, sourceCataloguePath);
			// File.Copy is called without overwrite, so an existing destination file throws, and
			// the caller logs it.
			File.Copy(sourceCataloguePath.NormalPath, destCataloguePath.NormalPath);

			// The paths are swapped only after a successful copy; OriginalCataloguePath keeps the
			// source location.
			backupSummary.OriginalCataloguePath = backupSummary.CataloguePath.NormalPath;
			backupSummary.CataloguePath = destCataloguePath;
		}

		private static void CheckFreeSpaceForFile(Path directoryPath, Path filePath)
		{
			var fileSizeOnDisk = Convert.ToUInt64(FileRoutines.GetFileSizeOnDisk(filePath.NormalPath));
			var freeSpaceOnTargetDisk = Drive.GetDiskFreeSpace(directoryPath.NormalPath);

			// Each file is checked on its own against the free space at that moment, so the key
			// file and the catalogue are not summed. For example, a 10 MB file with 8 MB free
			// throws ERROR_DISK_FULL.
			if (freeSpaceOnTargetDisk < fileSizeOnDisk)
				throw new Win32ExceptionEx(SystemErrorCodes.ERROR_DISK_FULL);
		}
	}
}
