/*
 * Exposes a destination's display name as a read-only string.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IDestinationWithName
	{
		string DestinationName
		{
			get;
		}
	}
}
