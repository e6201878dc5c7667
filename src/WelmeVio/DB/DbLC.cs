/*
 * Supplies the log category name and the string event codes used with it when logging database
 * work. The category starts as a default text, and the static constructor has LocalizedSettings
 * load values into fields marked [LocalizedSetting].
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.Settings;
using WelmeVio.Logging;


namespace WelmeVio.DB
{
	/// <summary>
	/// Class containing constants used in logging throughout the DB assembly.
	/// </summary>
	[Serializable, SettingContext("Log category, used in some event messages", "")]
	public class DbLC : ILogCategory
	{
		[LocalizedSetting]
		static string category = "Database";

		/// <summary>
		/// Runs once before the first DbLC is created, so Category returns the loaded value rather
		/// than only the initializer.
		/// </summary>
		static DbLC()
		{
			// load the localized settings for our static strings
			LocalizedSettings.Load(typeof(DbLC));
		}

		#region ILogCategory Members

		public string Category {get{return category;}}

		#endregion

		#region Errors
		public readonly string ErrorConnectionOpenFailed = "1";
		public readonly string ErrorExecuteReaderFailed = "2";
		public readonly string ErrorExecuteNonQueryFailed = "3";
		public readonly string ErrorUnknownBackupType = "4";
		public readonly string ErrorNoDatabaseProvided = "5";
		public readonly string ErrorUnknownRestoreType = "6";

		public readonly string WarningTailLogNotBackedUp = "3159";
		#endregion
		public readonly string WarningKillingProcessForRestore = "7";
		public readonly string ErrorFetchingDatabases = "8";

        public readonly string ErrorRestoreFailed = "9";
    }
}
