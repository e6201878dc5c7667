/*
 * Destination whose drive letter may change; a temporary letter can be enabled and disabled, and
 * the original letter stays available.
 */
using WelmeVio.IO;

namespace WelmeVio.BA.BackupDestinations
{
	public interface IHaveChangeableDriveLetter
	{
		bool DriveLetterHasChanged
		{
			get;
		}

		void EnableTemporaryDriveLetter(DriveLetter temporaryDriveLetter);
		void DisableTemporaryDriveLetter();

		DriveLetter OriginalDriveLetter
		{
			get;
		}
	}
}
