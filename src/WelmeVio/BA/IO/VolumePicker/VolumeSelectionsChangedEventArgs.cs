/*
 * Event arguments that carry the container of selected volumes when a volume selection changes.
 */
using System;
using WelmeVio.BA.Properties;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using System.Windows.Forms;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Windows.Forms;


namespace WelmeVio.BA.IO.VolumePicker
{
	#region VolumeController

	[Serializable]
	public class VolumeSelectionsChangedEventArgs:EventArgs
	{
		/// <summary>
		/// Set by the constructor, but as a public field it can still be replaced by handlers.
		/// </summary>
		public IPathContainer SelectedVolumes;

		public VolumeSelectionsChangedEventArgs(IPathContainer selectedVolumes)
		{
			SelectedVolumes = selectedVolumes;
		}
    }

    #endregion VolumeController
}
