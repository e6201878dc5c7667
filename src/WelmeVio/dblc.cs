/*
 * Supplies a shared log category name for database events, plus fixed string identifiers for
 * database errors and warnings. Readers get the category through the instance property.
 */
using System;

using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio
{
	[Serializable]
	[SettingContext("Log category, used in some event messages", "")]
	public class DbLC : ILogCategory
	{
		/// <summary>
		/// Static, so every DbLC instance reports the same category value through Category.
		/// </summary>
		[LocalizedSetting]
		private static string category;

		public string Category
		{
			get { return category; }
		}

		/// <summary>
		/// Sets the default category first, then runs the localized settings load for this type
		/// once, before the type is first used.
		/// </summary>
		static DbLC()
		{
			category = "Database";

			WelmeVio.Globalization.LocalizedSettings.Load(typeof(WelmeVio.DbLC));
		}

		/// <summary>
		/// These identifiers are instance readonly fields, so reading them requires a DbLC
		/// instance.
		/// </summary>
		public readonly string ErrorConnectionOpenFailed = "1";
		public readonly string ErrorExecuteReaderFailed = "2";
		public readonly string ErrorExecuteNonQueryFailed = "3";
		public readonly string ErrorUnknownBackupType = "4";
		public readonly string ErrorNoDatabaseProvided = "5";
		public readonly string ErrorUnknownRestoreType = "6";

		public readonly string WarningTailLogNotBackedUp = "3159";
		public readonly string WarningKillingProcessForRestore = "7";

		public readonly string ErrorFetchingDatabases = "8";
		public readonly string ErrorRestoreFailed = "9";
	}
}
