/*
 * Destination mounted at a volume root path, with a validity check and cleanup.
 */
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupDestinations
{
	public interface IMountableDestination
	{
	    Path VolumeRoot { get; }

		void EnsureVolumeRootIsValid();
		void CleanUp();
	}
}
