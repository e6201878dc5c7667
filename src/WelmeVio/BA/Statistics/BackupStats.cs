/*
 * Builds a serializable statistics snapshot of one finished backup job execution. The constructor
 * first copies identifying values, engine, destination, encryption and selection flags from the
 * execution and counts its conditions, then turns report sections and the job's notification
 * settings into nested statistics objects. After construction the values are only read through
 * getters, and no setters exist. Several nested statistics fields stay null when the report has no
 * matching section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupJobs.Dependencies;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Notifications;
using WelmeVio.Statistics;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// When a formatter that honours this attribute serializes the object, every field goes with
	/// it, including the nested statistics objects and arrays.
	/// </summary>
	[Serializable]
	public class BackupStats
	{
		private BackupEngineType engineType;
		private DestinationType destinationType;
		private string destinationName;
        private bool isBitLocker;
        private bool isDataContainer;
		private bool encrypted;
		/// <summary>
		/// Holds the scheme's runtime type name, not a display name.
		/// </summary>
		private string backupScheme;
		private DateTime startTime;
		private DateTime endTime;
		private BackupReportStatus reportStatus;
		private bool exchangeSelected;
		private bool hyperVSelected;
		private bool sqlSelected;
		private bool otherVssSelected;
		private bool allCriticalSelected;
		private bool networkPathSelected;
		private ReportStats reportStats;
		private BackupEngineStats backupEngineStats;
		private RestoreStats restoreStats;
		private RecoveryStats recoveryStats;
		private HyperVStats hyperVStats;
		/// <summary>
		/// Holds one entry per distinct condition code found in the report.
		/// </summary>
		private ConditionStats[] conditionInfo;
		/// <summary>
		/// Holds the Backup, Maintenance and Reminder entries, followed by the combined All entry.
		/// </summary>
		private NotificationStats[] notificationInfo;
		private CryptoSafeGuardStats cryptoSafeGuardStats;
		private string jobNumber;
		private int sequenceNumber;

		/// <summary>
		/// UpdateFromBackupJobExecution must run before the report-based updates; it reads the
		/// execution's engine, destination and selections, which must all be set.
		/// </summary>
		public BackupStats(BackupJobExecution execution)
		{
			UpdateFromBackupJobExecution(execution);

			// Each helper from here on writes a different field and reads only the report or the
			// job's notifications, so their order among themselves does not change the result.
			UpdateReportStats(execution.BackupReport);
			UpdateBackupEngineStats(execution.BackupReport);
			UpdateRestoreStats(execution.BackupReport);
			UpdateRecoveryStats(execution.BackupReport);
			UpdateHyperVStats(execution.BackupReport);
			// Notification counts come from the job's configuration, not from the report.
			UpdateNotificationStats(execution.BackupJob.Notifications);
			UpdateCryptoSafeGuardStats(execution.BackupReport);
		}

		private void UpdateFromBackupJobExecution(BackupJobExecution execution)
		{
			sequenceNumber = execution.JobSequence;
			jobNumber = execution.JobKey;
			engineType = execution.BackupEngine.BackupEngineType;
			// The inner destination's type is recorded, while the name and the BitLocker and
			// container checks use the outer destination's class.
			destinationType = ((BackupDestination)execution.BackupDestination.InnerDestination).DestinationType;
			// GetType().ToString() gives the namespace-qualified class name, so the substring
			// checks below also match text in the namespace.
			string destType = execution.BackupDestination.GetType().ToString();

			// The name comes from the outer destination when it exposes one; otherwise the name of
			// the inner destination's type enum is used.
			if (execution.BackupDestination is IDestinationWithName)
			{
				destinationName = ((IDestinationWithName)execution.BackupDestination).DestinationName;
			}
			else
			{
				destinationName = destinationType.ToString();
			}

            // These flags depend on the runtime class name containing these substrings, so
            // renaming a destination class changes the statistics.
            isBitLocker = destType.Contains("BitLocker");
            isDataContainer = destType.Contains("VHDContainer");
            // This stores the runtime type name of the destination's scheme object.
            backupScheme = execution.BackupDestination.BackupScheme.GetType().ToString();
			// Times are stored as DateTime and only turned into strings when they are read.
			startTime = execution.BackupReport.StartDateTime;
			endTime = execution.BackupReport.EndDateTime;
			reportStatus = execution.BackupReport.Status;

			// BitLocker destinations always count as encrypted. Otherwise the engine's encryption
			// setting takes precedence over the destination's, and encrypted stays false when
			// neither supports encryption.
			if (isBitLocker)
			{
				encrypted = true;
			}
			else
			{
				ISupportsEncryption fullTrueEncryption = execution.BackupEngine as ISupportsEncryption;
				if (fullTrueEncryption == null)
				{
					fullTrueEncryption = execution.BackupDestination as ISupportsEncryption;
				}
				if (fullTrueEncryption != null)
				{
					encrypted = fullTrueEncryption.IsEncryptionEnabled;
				}
			}

			// A single call fills all four VSS flags through out parameters.
			VSSDependency.GetInstance().CheckVssSelections(execution.Selections, out hyperVSelected, out exchangeSelected, out sqlSelected, out otherVssSelected);
			// This is true when any SystemSelections entry has active selections, and false when
			// there are none.
			allCriticalSelected = HasSelections(execution.Selections, typeof(SystemSelections));
			// Each FileSelections entry is cast and checked for network-path file selections; an
			// empty collection gives false.
			networkPathSelected = execution.Selections.GetSelections(typeof(FileSelections)).Any(x => (x as FileSelections).GetNetworkPathFileSelections().Count > 0);

			// Conditions are counted here, so conditionInfo is set before any report-section
			// helper runs.
			AnalyzeConditions(execution.BackupReport);
		}

		private void UpdateReportStats(BackupReport report)
		{
			// This is always assigned, unlike the section-based statistics that follow.
			reportStats = report.GenerateStatistics();
		}

		private void UpdateBackupEngineStats(BackupReport report)
		{
			
			var backupEngine = report.GetBackupEngineSection();
			// A report without an engine section leaves backupEngineStats null.
			if (backupEngine != null)
			{
                backupEngineStats = backupEngine.GenerateStatistics();
			}
		}

		private void UpdateRestoreStats(BackupReport report)
		{
			// When a report has several sections of this kind, the last one wins; with none, the
			// value stays null.
			foreach (RestoreSection section in report.GetSections<RestoreSection>())
			{
				restoreStats = section.GenerateStatistics();
			}
		}

		private void UpdateRecoveryStats(BackupReport report)
		{
			// The last recovery section wins, and with none recoveryStats stays null.
			foreach (RecoverySection section in report.GetSections<RecoverySection>())
			{
				recoveryStats = section.GenerateStatistics();
			}
		}

		private void UpdateHyperVStats(BackupReport report)
		{
			// The same last-one-wins rule applies; this section type produces its statistics
			// through GenerateStats.
			foreach (HyperVSection section in report.GetSections<HyperVSection>())
			{
				hyperVStats = section.GenerateStats();
			}
		}

		/// <param name="report">The backup report to be analysed</param>
		private void UpdateCryptoSafeGuardStats(BackupReport report)
		{
			// Only the first section is used. When there is none, a zero-valued entry is stored so
			// the value is never null.
			foreach (CryptoSafeGuardSection section in report.GetSections<CryptoSafeGuardSection>())
			{
				cryptoSafeGuardStats = section.GenerateStats();
				// The early return skips the zero-valued fallback below.
				return;
			}
			cryptoSafeGuardStats = new CryptoSafeGuardStats(TimeSpan.Zero, 0, CryptoSafeGuardResult.None);
		}

		private void UpdateNotificationStats(NotificationCollection notifications)
		{
			List<NotificationStats> statsList = new List<NotificationStats>();

			// The combined totals go last, after the Backup, Maintenance and Reminder entries.
			// Recipients that are neither email nor printer are not counted.
			NotificationStats allStats = new NotificationStats(NotificationStats.TypeOfNotification.All, 0, 0);

			// Each kind filters its list twice, once for email and once for printer recipients;
			// for example, two email and one printer report notification give Backup with 2 and 1.
			statsList.Add(new NotificationStats(
                NotificationStats.TypeOfNotification.Backup,
			    notifications.ReportNotifications
                    .Where(x=>x.Recipients.KeysListType == KeysListType.Email).Count(),
                notifications.ReportNotifications
                    .Where(x => x.Recipients.KeysListType == KeysListType.Printer).Count())
            );

            statsList.Add(new NotificationStats(
                NotificationStats.TypeOfNotification.Maintenance,
                notifications.MaintenanceNotifications.Where(x=>x.Recipients.KeysListType == KeysListType.Email).Count(),
                notifications.MaintenanceNotifications.Where(x => x.Recipients.KeysListType == KeysListType.Printer).Count())
            );

            statsList.Add(new NotificationStats(
                NotificationStats.TypeOfNotification.Reminder,
                notifications.ReminderNotifications.Where(x =>  x.Recipients.KeysListType == KeysListType.Email).Count(),
                notifications.ReminderNotifications.Where(x => x.Recipients.KeysListType == KeysListType.Printer).Count())
            );

			// The three per-kind entries are passed to allStats before it is appended, so the
			// totals never include themselves.
			foreach (NotificationStats stats in statsList)
			{
				allStats.Add(stats.EmailCount, stats.PrinterCount);
			}

			statsList.Add(allStats);

			notificationInfo = statsList.ToArray();
		}

		private bool HasSelections(SelectionsCollection sc, Type selectionsType)
		{
			// Any returns false on an empty result, so a missing selections type counts as not
			// selected.
			return sc.GetSelections(selectionsType).Any(x => x.HasActiveSelections);
		}

		private void AnalyzeConditions(BackupReport report)
		{
		    // The dictionary is keyed by the formatted code string, not by the numeric code.
		    var conds = new Dictionary<string, int>();
			foreach (BackupCondition condition in report.Conditions)
			{
				var code = (int)condition.Code;

				// Codes are keyed as "BA" plus the number and counted per code; for example, code
				// 12 seen twice gives ("BA12", 2).
				var conditionCode = string.Format("BA{0}", code);
				if (!conds.ContainsKey(conditionCode))
				{
					conds[conditionCode] = 0;
				}

				conds[conditionCode]++;
			}

			// An empty condition list gives an empty array, not null.
			conditionInfo = conds.Select(x => (new ConditionStats(x.Key, x.Value))).ToArray();
		}

		public BackupEngineType EngineType
		{
			get { return engineType; }
		}

		public DestinationType DestinationType
		{
			get { return destinationType; }
		}

		public string DestinationName
		{
			get { return destinationName; }
		}

        public bool IsBitLocker
        {
            get { return isBitLocker; }
        }

        public bool IsDataContainer
        {
            get { return isDataContainer; }
        }

		public bool Encrypted
		{
			get { return encrypted; }
		}

		public string BackupScheme
		{
			get { return backupScheme; }
		}

		public string StartTime
		{
			// Times are exposed as ISO 8601 UTC strings rather than as DateTime values.
			get { return startTime.ToISO8601UtcString(); }
		}

		public string EndTime
		{
			// The end time is converted on each read in the same way as StartTime.
			get { return endTime.ToISO8601UtcString(); }
		}

		public BackupReportStatus ReportStatus
		{
			get { return reportStatus; }
		}

		public bool ExchangeSelected
		{
			get { return exchangeSelected; }
		}

		public bool HyperVSelected
		{
			get { return hyperVSelected; }
		}

		public bool SqlSelected
		{
			get { return sqlSelected; }
		}

		public bool OtherVssSelected
		{
			get { return otherVssSelected; }
		}

		public bool AllCriticalSelected
		{
			get { return allCriticalSelected; }
		}

		public bool NetworkPathSelected
		{
			get { return networkPathSelected; }
		}

		public ReportStats ReportStats
		{
			get { return reportStats; }
		}

		public BackupEngineStats BackupEngineStats
		{
			// This is null when the report has no engine section.
			get { return backupEngineStats; }
		}

		public RestoreStats RestoreStats
		{
			// This is null when the report has no restore section.
			get { return restoreStats; }
		}

		public RecoveryStats RecoveryStats
		{
			// This is null when the report has no recovery section.
			get { return recoveryStats; }
		}

		public HyperVStats HyperVStats
		{
			// This is null when the report has no Hyper-V section.
			get { return hyperVStats; }
		}

		public ConditionStats[] ConditionInfo
		{
			get { return conditionInfo; }
		}

		public CryptoSafeGuardStats CryptoSafeGuardStats
		{
			// This is never null after construction, because a zero-valued entry stands in when
			// the report has no such section.
			get { return cryptoSafeGuardStats; }
		}

		public NotificationStats[] NotificationInfo
		{
			get { return notificationInfo; }
		}

		public string JobNumber
		{
			get { return jobNumber; }
		}

		public int SequenceNumber
		{
			get { return sequenceNumber; }
		}
	}
}
