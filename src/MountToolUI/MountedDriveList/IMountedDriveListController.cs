/*
 * Contract for acting on one mountable drive: opening it with an owner window, or unmounting it
 * for a bool result.
 */
using System.Windows.Forms;

using MountToolUI.SelectSinglePartition;

using WelmeVio.Restore;
using MountToolLib;

namespace MountToolUI.MountedDriveList {
	public interface IMountedDriveListController {

		void OpenMountedDrive(IMountableDrive  mountedDrive, IWin32Window owner);

		bool UnmountDrive(IMountableDrive  mountedDrive);
	}
}
