/*
 * Read-write job key carried by a destination.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IHaveJobKey
	{
		string JobKey
		{
			get;
			set;
		}
	}
}
