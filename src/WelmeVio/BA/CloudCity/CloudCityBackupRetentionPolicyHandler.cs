using System;
using System.Collections.Generic;
using WelmeVio.CloudDirectories;
using WelmeVio.BA.BackupSchemes;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using WelmeVio.Logging;
using WelmeVio.Config;
using WelmeVio.Cloud;

namespace WelmeVio.BA.CloudCity
{
	/// <summary>
	/// Lazy singleton holding no state; retention flags are read once from the registry per
	/// process.
	/// </summary>
	class CloudCityBackupRetentionPolicyHandler
	{
		private CloudCityBackupRetentionPolicyHandler() { }

		private static Lazy<CloudCityBackupRetentionPolicyHandler> instance = new Lazy<CloudCityBackupRetentionPolicyHandler>(() => new CloudCityBackupRetentionPolicyHandler());

		public static CloudCityBackupRetentionPolicyHandler Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// Specifies if a specific retention policy rule is disabled.
		/// For internal use only, and for testing
		/// </summary>
		private static readonly Lazy<bool> _retentionPolicyDisabled = new Lazy<bool>(
			() => ConfigHelper.RegistryOnly.GetPropertyAsBool("", "TestCCRetentionPolicyDisabled", false)
		);
		public static bool RetentionPolicyDisabled { get { return _retentionPolicyDisabled.Value; } }

		/// <summary>
		/// Specifies if a backup will delete a backup with invalid properties when a Unique label retention policy is enabled
		/// This setting can be used to delete old backups done with old versions
		/// </summary>
		private static readonly Lazy<bool> _retentionPolicyRemoveWithInvalidProps = new Lazy<bool>(
			() => ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCRetentionPolicyRemoveWithInvalidProps", false)
		);
		public static bool RetentionPolicyRemoveWithInvalidProps { get { return _retentionPolicyRemoveWithInvalidProps.Value; } }

		/// <summary>
		/// Specifies if a backup will remove all previous backups with an empty label. By default it will remove only all but 1 most recent
		/// </summary>
		private static readonly Lazy<bool> _retentionPolicyRemoveAllWithEmptyLabel = new Lazy<bool>(
			() => ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCRetentionPolicyRemoveAllWithEmptyLabel", false)
		);
		public static bool RetentionPolicyRemoveAllWithEmptyLabel { get { return _retentionPolicyRemoveAllWithEmptyLabel.Value; } }

		/// <summary>
		/// Get list of backups to delete according to the retention policy being used
		/// </summary>
		/// <param name="prevBackupsNewerFirst">the list of backups available on the cloud storage</param>
		/// <returns>the list of backups to be deleted</returns>
		public async Task<List<BackupIdentifier>> GetBackupsToDelete(ICloudBackupManager cbm, CancellationToken cancellationToken, IBasicBackupRetentionPolicy retentionPolicy, IReadOnlyList<BackupIdentifier> prevBackupsNewerFirst)
		{
			// If there is no retention policy the function MUST return an empty list
			var backupsToDelete = new List<BackupIdentifier>();
			// A missing policy or manager means nothing is deleted.
			if (retentionPolicy == null || cbm == null)
			{
				return backupsToDelete;
			}

			if (RetentionPolicyDisabled)
			{
				return backupsToDelete;
			}

			// Plus one counts the backup now being made, which is not in the list.
			int backupsCount = prevBackupsNewerFirst.Count + 1;
			if (retentionPolicy.RetentionPolicyKind == BackupRetentionPolicyKind.PolicyBackups)
			{
				// Example: keep 3, with 4 earlier backups gives a count of 5, so the 2 oldest are
				// deleted.
				int maximumNumberOfBackupsToKeep = (int)retentionPolicy.MaximumNumberOfBackupsToKeep;
				// Oldest ones are first after the ToList() reverse.
				var backupsOldestFirst = prevBackupsNewerFirst.Reverse().ToList();

				LoggingHelper.LogDebug(this, string.Format("Retention policy: keep at most {0} backups. Current number of backups: {1}.", maximumNumberOfBackupsToKeep, backupsCount));

				if (backupsCount > maximumNumberOfBackupsToKeep)
				{
					int numberOfBackupsThatWillBeDeleted = backupsCount - maximumNumberOfBackupsToKeep;
					backupsToDelete = backupsOldestFirst.Take(numberOfBackupsThatWillBeDeleted).ToList();
				}
			}
			else
			{
				uint maximumNumberOfDaysToKeep = retentionPolicy.MaximumNumberOfDaysToKeep;
				DateTime dateTimeNow = DateTime.UtcNow;

				// A backup is deleted once its retain-until date has passed; when none is stored,
				// it is taken as end time plus the policy days plus 10.
				foreach (var backup in prevBackupsNewerFirst)
				{
					cancellationToken.ThrowIfCancellationRequested();

					DateTime maxWithoutValue = default(DateTime);
					DateTime max = await cbm.GetMaxRetainUntilDateForBackup(backup, cancellationToken);
					if (max != default(DateTime))
					{
						maxWithoutValue = max;
					}
					else
					{
						// If max retain until date is not defined for the backup, based on its end time and the number
						// of days to keep, we can calculate it. The 10 days are added based on one assumption.
						// Assumption: Max rentation until date for a backup is period of the retention policy + 10 days
						// based on our current version has this formula when it's defined: backup_end_time + current_retention_policy_days + 10.
						maxWithoutValue = CloudProperties.AddDaysToRetainUntilDate(backup.EndTime, maximumNumberOfDaysToKeep + 10);
					}

					// The retain-until date is compared in local time against UtcNow.
					TimeSpan timeDistance = dateTimeNow - maxWithoutValue.ToLocalTime();

					// Any positive gap, even under a minute, marks the backup as expired.
					if (timeDistance.TotalMinutes > 0)
					{
						backupsToDelete.Add(backup);
					}
				}

				Logging.LoggingHelper.LogDebug(this, string.Format("Retention policy: keep at most {0} days the backup. Current number of backups: {1}. Number of backups to be deleted: {2}", maximumNumberOfDaysToKeep, backupsCount, backupsToDelete.Count));
			}

			return backupsToDelete;
		}

		/// <summary>
		/// Get list of backups to delete according to the retention policy being used
		/// </summary>
		/// <param name="retentionPolicy">retention policy to be used</param>
		/// <param name="cBackupLabel">the current backup label</param>
		/// <param name="prevBackupsNewerFirst">the list of backups available on the cloud storages</param>
		public async Task<List<BackupIdentifier>> GetBackupsToDelete(ICloudBackupManager cbm, CancellationToken cancellationToken, IUniqueLabelBackupRetentionPolicy retentionPolicy, string cBackupLabel, IReadOnlyList<BackupIdentifier> prevBackupsNewerFirst)
		{
			// If there is no retention policy the function MUST return an empty list
			var backupsToDelete = new List<BackupIdentifier>();
			if (retentionPolicy == null || cbm == null || cBackupLabel == null)
			{
				return backupsToDelete;
			}

			if (RetentionPolicyDisabled)
			{
				return backupsToDelete;
			}

			Logging.LoggingHelper.LogDebug(this, string.Format("Retention policy: overwrite '{0}' backup. Current number of backups: {1}.", cBackupLabel, prevBackupsNewerFirst.Count + 1));

			uint yearsToKeep = retentionPolicy.YearsOfBackupsToKeep;

			int currentYear = 0;
			if (yearsToKeep > 0)
			{
				currentYear = DateTimeEx.UtcNow.Year;
			}

			BackupIdentifier lastEmptyLabelBackup = default(BackupIdentifier);

			// Walks oldest first, so the last empty label seen is the most recent; by default only
			// that one is kept.
			foreach (BackupIdentifier backupId in prevBackupsNewerFirst.Reverse())
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (yearsToKeep > 0)
				{
					// remove backups older than 1 calendar year based on the YearsOfBackupsToKeep parameter
					if (currentYear - backupId.StartTime.Year >= yearsToKeep)
					{
						backupsToDelete.Add(backupId);
						continue;
					}
				}

				string backupLabel;
				try
				{
					backupLabel = await cbm.GetBackupLabelAsync(backupId, cancellationToken);
				}
				catch (Exception ex)
				{
					// A failure caused by cancellation propagates instead of being logged as
					// unreadable properties.
					cancellationToken.ThrowIfCancellationRequested();

					LoggingHelper.LogError(ex, string.Format("Properties of backup '{0}' are inaccessible.", backupId), ErrorLevel.Warning);

					// The backup identifier will not have any backup label to use in base of the next if rule
					// The following if is used to detect backups with invalid properties
					if (RetentionPolicyRemoveWithInvalidProps)
					{
						backupsToDelete.Add(backupId);
					}

					// By default a backup whose label cannot be read is kept.
					continue;
				}

				if (string.IsNullOrEmpty(backupLabel))
				{
					// add all empty label backups except the most recent one
					if (RetentionPolicyRemoveAllWithEmptyLabel)
					{
						backupsToDelete.Add(backupId);
					}
					else
					{
						if (lastEmptyLabelBackup != null)
						{
							backupsToDelete.Add(lastEmptyLabelBackup);
						}
						lastEmptyLabelBackup = backupId;
					}
				}
				else if (backupLabel == cBackupLabel)
				{
					// Same label as the current backup: it is replaced by the new one.
					backupsToDelete.Add(backupId);
				}
			}

			if (yearsToKeep > 0)
			{
				Logging.LoggingHelper.LogDebug(this, string.Format("Years retention policy: keep {0} year(s) of backups. Current year: {1}. Backups to delete: {2}.", yearsToKeep, currentYear, backupsToDelete.Count));
			}

			return backupsToDelete;
		}
	}
}
