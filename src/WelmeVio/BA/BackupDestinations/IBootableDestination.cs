/*
 * Destination that can make its media bootable and reports progress through an event.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IBootableDestination
	{
		event BootableDestinationProgressEventHandler ProgressEvent;
		bool MakeMediaBootable
		{
			get;
			set;
		}
	}
}
