using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupVerification
{
	/// <summary>
	/// What the verifications (restore tests) of one job came to: how many ran, how many of them
	/// passed (the whole session and the restore test section), and what the last one tested, with
	/// the engine and the kind of destination the job uses.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.ByValue)]
	public class VerificationStats : WelmeVio.Settings.SettingsBase
	{
		[Setting]
		private string jobKey = string.Empty;

		[Setting]
		private BackupEngineType backupEngineType;

		[Setting]
		private DestinationType destinationType;

		[Setting]
		private bool isContainer;

		[Setting]
		private bool isBitLocker;

		[Setting]
		private int verifications;

		[Setting]
		private int successfulSessions;

		[Setting]
		private int successfulRestoreTests;

		[Setting]
		private DateTime lastVerification;

		[Setting]
		private bool lastSessionSucceeded;

		[Setting]
		private uint lastFilesSelected;

		public VerificationStats(string jobKey)
		{
			this.jobKey = jobKey;
		}

		public VerificationStats(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public string JobKey { get { return jobKey; } }
		public BackupEngineType BackupEngineType { get { return backupEngineType; } }
		public DestinationType DestinationType { get { return destinationType; } }
		public bool IsContainer { get { return isContainer; } }
		public bool IsBitLocker { get { return isBitLocker; } }
		public int Verifications { get { return verifications; } }
		public int SuccessfulSessions { get { return successfulSessions; } }
		public int SuccessfulRestoreTests { get { return successfulRestoreTests; } }
		public DateTime LastVerification { get { return lastVerification; } }
		public bool LastSessionSucceeded { get { return lastSessionSucceeded; } }
		public uint LastFilesSelected { get { return lastFilesSelected; } }

		/// <summary>
		/// Counts one more verification of the job, done now.
		/// </summary>
		public void Add(bool sessionSucceeded, bool restoreTestSucceeded, uint filesSelected, BackupEngineType engineType,
			DestinationType destType, bool container, bool bitLocker)
		{
			verifications++;
			if (sessionSucceeded)
				successfulSessions++;
			if (restoreTestSucceeded)
				successfulRestoreTests++;
			lastVerification = DateTimeEx.UtcNow;
			lastSessionSucceeded = sessionSucceeded;
			lastFilesSelected = filesSelected;
			backupEngineType = engineType;
			destinationType = destType;
			isContainer = container;
			isBitLocker = bitLocker;
		}
	}
}
