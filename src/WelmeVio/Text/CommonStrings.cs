using WelmeVio.Globalization;

namespace WelmeVio.Text
{
	/// <summary>
	/// Localized words and messages several parts show alike.
	/// </summary>
	public static class CommonStrings
	{
		[LocalizedSetting]
		public static string Unknown = "unknown";

		[LocalizedSetting]
		public static string lsPasswordsDoNotMatch = "The passwords do not match.";

		[LocalizedSetting]
		public static string lsSubscriptionId = "Subscription ID";

		[LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
		public static string lsBackupFileNotFound = "The backup file '{0}' was not found.";

		static CommonStrings()
		{
			LocalizedSettings.Load(typeof(CommonStrings));
		}
	}
}
