using System;
using System.Runtime.Serialization;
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
	}
}
