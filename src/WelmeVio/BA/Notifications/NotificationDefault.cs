/*
 * Holds a default subject and message pair, which NotificationSettings.DefaultText copies into a
 * notification. The static reminder and report subjects are field initializers. Because
 * initializers run before the static constructor, StaticSettings.Load can override them with saved
 * values.
 */
using System;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// Summary description for NotificationDefault.
	/// </summary>
	[Serializable]
	[SettingContext("Defaults for setting up new notifications", "JS_notifs_msg.jpg")]
	public class NotificationDefault
	{
		public NotificationDefault()
		{
			DefaultMessage = string.Empty;
			DefaultSubject = string.Empty;
		}

		public NotificationDefault(string subject, string message)
		{
			this.DefaultSubject = subject;
			this.DefaultMessage = message;
		}

		[LocalizedSetting] public static string DefaultReminderSubject = "PrineRex reminder";
		/// <summary>
		/// Builds two %-delimited tokens from BackupJob.nJobName and BackupReport.nStatus,
		/// separated by a space.
		/// </summary>
		[LocalizedSetting] public static string DefaultReportSubject = string.Format("%{0}% %{1}%", BackupJob.nJobName, BackupReport.nStatus);
		
		public string DefaultSubject;
		public string DefaultMessage;

		static NotificationDefault()
		{
			StaticSettings.Load(typeof(NotificationDefault));
		}
	}  

}
