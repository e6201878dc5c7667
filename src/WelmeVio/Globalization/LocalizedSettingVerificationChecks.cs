namespace WelmeVio.Globalization
{
	// The checks a LocalizedSettingVerification attribute can name instead of a count of format
	// values; the translation check reads them from LocalizedSettingVerificationAttribute.Check.

	public enum LocalizedSettingVerificationType { NumberOfArguments, FormatString, Format, AllowBlank, NamedFormatItemsCountEqualTo }

	public enum LocalizedSettingVerificationMethod { Uncounted, ConstantString_OneParameter }

	public enum LocalizedSettingVerificationFlags { Format }

	public enum LocalizedSettingVerifyAction { LocalizationSanityCheckString }

	/// <summary>
	/// The [[NAME]] replacement patterns of the English text a translation must keep.
	/// </summary>
	public enum LocalizedState { RequiresReplacementPattern, RequiresAllReplacementPatterns }

	/// <summary>
	/// How the required strings are looked for in a translation.
	/// </summary>
	public enum Operator { Contains }

	public enum Method { Exists }

	public static class LocalizedSettingVerification
	{
		public enum Numbers { Zero, One, Two, Three }
	}
}
