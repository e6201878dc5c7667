/*
 * Accepts the UI context kind a destination is running in.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IRunInDestinationUIContext
	{
		void SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind);
	}
}
