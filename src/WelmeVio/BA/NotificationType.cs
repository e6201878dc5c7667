/*
 * Lists notification kinds with localized descriptions; None is last (3), not 0, so a default
 * value is ReminderNotification.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA {
	namespace Notifications {
		[LocalizedSetting]
		[SettingContext("Types of notifications that can be sent, viewable in log messages only", "")]
		public enum NotificationType{
			[Description("Backup Reminder")]
			ReminderNotification,
			[Description("Report")]
			ReportNotification,
			[Description("Maintenance Reminder")]
			MaintenanceNotification,
			None
		}
	}
}
