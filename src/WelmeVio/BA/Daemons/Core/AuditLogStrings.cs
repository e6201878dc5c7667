using WelmeVio.Globalization;

namespace WelmeVio.BA.Daemons.Core
{
	/// <summary>
	/// The audit log's lines for the changes clients make to the jobs.
	/// </summary>
	public static class AuditLogStrings
	{
		[LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
		public static string lsAddJob = "Job '{0}' added with key '{1}'";

		[LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
		public static string lsCloneJob = "Job with key '{0}' cloned to the job with key '{1}'";

		[LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
		public static string lsDeleteJob = "Job '{0}' with key '{1}' deleted";

		[LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
		public static string lsBackupJobStarted = "Job '{0}' with key '{1}' started (run {2})";

		static AuditLogStrings()
		{
			LocalizedSettings.Load(typeof(AuditLogStrings));
		}
	}
}
