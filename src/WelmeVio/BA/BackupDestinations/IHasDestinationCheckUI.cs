/*
 * Write-only switch for showing the destination check UI.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IHasDestinationCheckUI
	{
		bool ShowDestinationCheckUI
		{
			set;
		}
	}
}
