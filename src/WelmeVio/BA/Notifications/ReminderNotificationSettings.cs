using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// A reminder sent at its time of day before the job's next backup (for example to change the
	/// medium), naming that backup.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Performance)]
	public class ReminderNotificationSettings : NotificationSettings
	{
		public ReminderNotificationSettings()
		{
			this.Subject = NotificationDefault.DefaultReminderSubject;
			this.Message = string.Empty;
		}

		public ReminderNotificationSettings(ReminderNotificationSettings copy) : base(copy)
		{
			this.Time = copy.Time;
		}

		public override NotificationType NotificationType
		{
			get { return NotificationType.ReminderNotification; }
		}

		/// <summary>
		/// Due when its time of day falls in the window and the job has a backup still to come.
		/// </summary>
		public override bool ShouldRunForJobBetween(BackupJob job, DateTime afterThisTime, DateTime beforeThisTime)
		{
			return IsTimeInDateRange(this.Time, afterThisTime, beforeThisTime) && job.GetNextBackupTime() != DateTime.MaxValue;
		}

		/// <summary>
		/// Sends the reminder for the job's next backup; false when the job has none.
		/// </summary>
		public override bool Send(BackupJob job)
		{
			DateTime next = job.GetNextBackupTime();
			if (next == DateTime.MaxValue || job.Destination == null || job.Destination.BackupScheme == null)
			{
				return false;
			}
			RuntimeInstance instance = job.Destination.BackupScheme.GetRuntimeInstanceForDateTime(next, job.Suspended);
			if (instance == null)
			{
				return false;
			}
			return new ReminderNotificationInstance(this, job, instance).Send(job);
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

		public ReminderNotificationSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
