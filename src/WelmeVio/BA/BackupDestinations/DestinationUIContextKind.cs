/*
 * Contexts a destination UI can run in, such as backup, restore or recovery.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public enum DestinationUIContextKind
	{
		Backup,
		BackupSimplified,
		Restore,
		Recovery,
		WFHTemplateCreate,
		WFHTemplateApply,
		MovedBackupLocation,
	}
}
