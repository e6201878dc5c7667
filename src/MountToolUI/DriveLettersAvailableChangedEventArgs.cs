using System;
using System.Collections.Generic;
using WelmeVio.IO;

namespace MountToolUI
{
	/// <summary>
	/// Carries the drive letters still free to mount on, after a mount or unmount changed them.
	/// </summary>
	public class DriveLettersAvailableChangedEventArgs : EventArgs
	{
		private List<DriveLetter> driveLettersAvailable;

		public DriveLettersAvailableChangedEventArgs(List<DriveLetter> driveLettersAvailable)
		{
			this.driveLettersAvailable = driveLettersAvailable;
		}

		public List<DriveLetter> DriveLettersAvailable
		{
			get { return this.driveLettersAvailable; }
		}
	}
}
