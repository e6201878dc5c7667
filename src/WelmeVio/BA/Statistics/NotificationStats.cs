using System;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// How many e-mail and printer notifications a job has of one kind; BackupStats adds the
	/// kinds up into one entry of type All.
	/// </summary>
	[Serializable]
	public class NotificationStats
	{
		public enum TypeOfNotification
		{
			All,
			Backup,
			Maintenance,
			Reminder
		}

		private TypeOfNotification notificationType;
		private int emailCount;
		private int printerCount;

		public NotificationStats(TypeOfNotification notificationType, int emailCount, int printerCount)
		{
			this.notificationType = notificationType;
			this.emailCount = emailCount;
			this.printerCount = printerCount;
		}

		public TypeOfNotification NotificationType
		{
			get { return notificationType; }
		}

		public int EmailCount
		{
			get { return emailCount; }
		}

		public int PrinterCount
		{
			get { return printerCount; }
		}

		public void Add(int emailCount, int printerCount)
		{
			this.emailCount += emailCount;
			this.printerCount += printerCount;
		}
	}
}
