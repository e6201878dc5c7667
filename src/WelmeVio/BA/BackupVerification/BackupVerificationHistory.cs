using System;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupVerification
{
	/// <summary>
	/// The verification (restore test) state kept for the whole installation, as settings; new
	/// jobs take their restore-test default from it.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.General)]
	public class BackupVerificationHistory : SettingsBase
	{
		[NonSetting]
		private static BackupVerificationHistory instance;

		[NonSetting]
		private static readonly object staticLock = new object();

		[Setting]
		private bool isVerificationTurnedOnByDefault = true;

		/// <summary>
		/// One entry a job, in the order the jobs were first verified.
		/// </summary>
		[Setting]
		private VerificationStats[] verificationStats = new VerificationStats[0];

		private BackupVerificationHistory()
		{
			LoadSettings();
		}

		public BackupVerificationHistory(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public static BackupVerificationHistory Instance
		{
			get
			{
				lock (staticLock)
				{
					if (instance == null)
					{
						instance = new BackupVerificationHistory();
					}
					return instance;
				}
			}
		}

		public bool IsVerificationTurnedOnByDefault
		{
			get { return isVerificationTurnedOnByDefault; }
		}

		public VerificationStats[] AllVerificationStats
		{
			get
			{
				lock (staticLock)
				{
					return (VerificationStats[])(verificationStats ?? new VerificationStats[0]).Clone();
				}
			}
		}

		/// <summary>
		/// Counts a verification of the job: whether the whole session and the restore test section
		/// passed, how many files the restore test took, and the engine and destination kind.
		/// </summary>
		public void AnalyzeVerificationReport(string jobKey, bool sessionSucceeded, bool reportSectionOk, RestoreTestSection restoreTestSection,
			BackupEngineType backupEngineType, DestinationType destinationType, bool isContainer, bool isBitLocker)
		{
			lock (staticLock)
			{
				VerificationStats stats = (verificationStats ?? new VerificationStats[0]).FirstOrDefault(s => s.JobKey == jobKey);
				if (stats == null)
				{
					stats = new VerificationStats(jobKey);
					verificationStats = (verificationStats ?? new VerificationStats[0]).Concat(new[] { stats }).ToArray();
				}
				stats.Add(sessionSucceeded, reportSectionOk, restoreTestSection == null ? 0 : restoreTestSection.NumberOfFilesSelected,
					backupEngineType, destinationType, isContainer, isBitLocker);
			}
		}

		public void Save()
		{
			lock (staticLock)
			{
				SaveSettings();
			}
		}
	}
}
