using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// A job's report notification: when a run of the job ends its report goes to the recipients,
	/// under the subject and with the message set here.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Performance)]
	public class ReportNotificationSettings : NotificationSettings
	{
		/// <summary>
		/// The report of the run being sent; set on the instance made for that run.
		/// </summary>
		[NonSetting]
		protected BackupReport report;

		public ReportNotificationSettings()
		{
			this.Subject = NotificationDefault.DefaultReportSubject;
			this.Message = string.Empty;
		}

		public ReportNotificationSettings(ReportNotificationSettings copy) : base(copy)
		{
		}

		public override NotificationType NotificationType
		{
			get { return NotificationType.ReportNotification; }
		}

		/// <summary>
		/// Reports go out when a run ends, never at a time of day.
		/// </summary>
		public override bool ShouldRunForJobBetween(BackupJob job, DateTime afterThisTime, DateTime beforeThisTime)
		{
			return false;
		}

		/// <summary>
		/// Sends the report of the job's last finished run; false when it has none.
		/// </summary>
		public override bool Send(BackupJob job)
		{
			BackupJobExecution last = job.RuntimeState.LastCompletedExecution;
			if (last == null || last.BackupReport == null)
			{
				return false;
			}
			Send(last);
			return true;
		}

		public void Send(BackupJobExecution execution)
		{
			new ReportNotificationInstance(this, execution).Send();
		}

		public override string ToSubject()
		{
			return this.Subject;
		}

		public override string ToPlainText()
		{
			string text = this.report == null ? string.Empty : this.report.ToPlainText();
			return string.IsNullOrEmpty(this.Message) ? text : this.Message + Environment.NewLine + Environment.NewLine + text;
		}

		public override string ToHTML()
		{
			string html = this.report == null ? string.Empty : this.report.ToHTML();
			return string.IsNullOrEmpty(this.Message) ? html : "<p>" + BackupReportSection.HTMLEncode(this.Message) + "</p>" + html;
		}

		public override string ToSmallSummary()
		{
			return this.report == null ? this.Subject : this.report.ToSmallSummary();
		}

		public ReportNotificationSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
