/*
 * Where a snapshot is located; none is zero, so it is the default.
 */
using System.Windows.Forms;

using WelmeVio.Core;

using MountToolUI.MountImageWizard;

namespace MountToolUI.MountImageWizard {
	public enum SnapshotLocationType {

		none,
		localDrive,
		specifiedPath,
	}
}
