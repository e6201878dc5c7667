/*
 * Contract for a control that raises an event when the snapshot selection changes and exposes the
 * chosen snapshot read-only; callers can also get and set a host snapshot.
 */
using System;
using System.Windows.Forms;

using WelmeVio.Core;
using WelmeVio.Traverser;
using WelmeVio.Globalization;
using MountToolLib;
using MountToolUI.Helpers;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep {
	public interface ISelectSnapshotControl {

		event EventHandler<SnapshotSelectionChangedArgs> SnapshotSelectionChanged;
		
		IBackupInformation SelectedSnapshot { get; }

		IBackupInformation HostSnapshot { get; set; }
	}
}
