/*
 * Override for SPM: none, force enabled, or force disabled.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public enum SPMHandling
	{
		None,
		ForceSPMEnabled,
		ForceSPMDisabled
	}
}
