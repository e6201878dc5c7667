/*
 * Serves exactly one report. The constructor rejects a null report, and FetchReportByKey returns
 * that report only for its own Key, throwing ArgumentException with the localized message for any
 * other key.
 */
using System;

using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	public class SingleReportProvider : IReportsProvider
	{
		[LocalizedSetting]
		private static string lsReportNotificationSettingsCannotFetchReport = "ReportNotificationSettings cannot fetch a report other than the one configured"; 

		private BackupReport report;

		static SingleReportProvider()
		{
			StaticSettings.Load( typeof( SingleReportProvider ) );
		}

		public SingleReportProvider( BackupReport report )
		{
			if( report == null )
			{
				throw new ArgumentNullException( "report" );
			}
			this.report = report;
		}

		public BackupReport FetchReportByKey(string reportKey)
		{
			// String inequality here is ordinal and case-sensitive, so a key differing only in
			// case is rejected.
			if( reportKey != report.Key )
			{
				throw new ArgumentException( lsReportNotificationSettingsCannotFetchReport );
			}
			return report;
		}
	}
}
