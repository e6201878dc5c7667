using System.Globalization;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// What the report and the log say about a condition: its localized description (the
	/// condition's Description), its number and title for the log, and its troubleshooting link.
	/// </summary>
	public static class BackupConditionData
	{
		/// <summary>
		/// The condition's localized description; the additional information is shown beside it
		/// by the report, so it is not part of the description.
		/// </summary>
		public static string GetDescription(BackupConditionEnum code, string additionalInfo)
		{
			return LocalizedEnums.ToString(code);
		}

		/// <summary>
		/// No troubleshooting page is known for a condition: the link is empty.
		/// </summary>
		public static string GetURL(BackupConditionEnum code)
		{
			return string.Empty;
		}

		public static string ToErrorNumber(BackupConditionEnum code)
		{
			return ((int)code).ToString(CultureInfo.InvariantCulture);
		}

		public static string ToErrorTitle(BackupConditionEnum code)
		{
			return GetDescription(code, null);
		}
	}
}
