/*
 * Backup kinds, with unknown as the zero default.
 */
namespace WelmeVio.SupportedApplications {
public enum BackupType { unknown, full, incremental }
}
