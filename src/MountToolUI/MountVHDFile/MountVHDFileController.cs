/*
 * A thin layer that passes mounting, the drive-letter query and the drive-letters-changed event
 * straight through to a MainFormController, so the mount control has no direct dependency on the
 * main controller.
 */
using WelmeVio.IO;
using MountToolUI.MountedDrive;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MountToolUI.MountVHDFile
{
	public class MountVHDFileController
	{
		private MainFormController mountedDriveController;
		public MountVHDFileController(MainFormController mountedDriveController)
		{
			this.mountedDriveController = mountedDriveController;
		}

		public bool Mount(string path, DriveLetter driveLetter, IWin32Window owner)
		{
			// Returns the main controller's result unchanged; the control clears its path only
			// when this is true.
			return mountedDriveController.MountDrive(path, driveLetter, owner);
		}

		public List<DriveLetter> GetAvailableDriveLetters()
		{
			return mountedDriveController.GetAvailableDriveLetters();
		}

		public event EventHandler<DriveLettersAvailableChangedEventArgs> DriveLettersAvailableChanged
		{
			add { mountedDriveController.DriveLettersAvailableChanged += value; }
			remove { mountedDriveController.DriveLettersAvailableChanged -= value; }
		}
	}
}
