using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Collections;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// A maintenance reminder (for example to clean the drive) sent each day at its time of day.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Performance)]
	public class MaintenanceNotificationSettings : NotificationSettings
	{
		public MaintenanceNotificationSettings()
		{
			this.Subject = NotificationDefault.DefaultReminderSubject;
			this.Message = string.Empty;
		}

		public MaintenanceNotificationSettings(MaintenanceNotificationSettings copy) : base(copy)
		{
			this.Time = copy.Time;
		}

		public override NotificationType NotificationType
		{
			get { return NotificationType.MaintenanceNotification; }
		}

		public override bool ShouldRunForJobBetween(BackupJob job, DateTime afterThisTime, DateTime beforeThisTime)
		{
			return IsTimeInDateRange(this.Time, afterThisTime, beforeThisTime);
		}

		/// <summary>
		/// The job's values fill the subject's and message's placeholders.
		/// </summary>
		public override bool Send(BackupJob job)
		{
			ExecutionDictionary dict = new ExecutionDictionary();
			dict.RegisterDictionaryClient(job, true);
			dict.RegisterDictionaryClient(this);
			this.Recipients.Send(this);
			return true;
		}

		public override string ToSubject()
		{
			return this.Subject;
		}

		public override string ToPlainText()
		{
			return this.Message;
		}

		public override string ToHTML()
		{
			return "<p>" + BackupReportSection.HTMLEncode(this.Message) + "</p>";
		}

		public override string ToSmallSummary()
		{
			return this.Subject;
		}

		public MaintenanceNotificationSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
