using System;
using WelmeVio.Globalization;
using WelmeVio.Logging;

namespace WelmeVio.BA.BackupVerification
{
	/// <summary>
	/// The log category of backup verification.
	/// </summary>
	[Serializable]
	public class BackupVerificationLC : ILogCategory
	{
		[LocalizedSetting]
		static private string category = "Backup verification";

		static BackupVerificationLC()
		{
			LocalizedSettings.Load(typeof(BackupVerificationLC));
		}

		public string Category
		{
			get { return category; }
		}
	}
}
