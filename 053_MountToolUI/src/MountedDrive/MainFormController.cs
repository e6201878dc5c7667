using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Windows.Forms.Popups;
using MountToolLib;
using MountToolLib.Mountables;
using MountToolUI.SelectSinglePartition;

namespace MountToolUI.MountedDrive
{
	/// <summary>
	/// The main form's controller: mounts what its pages ask for through the process's mount tool
	/// and tells them which drive letters are still free whenever the mounts change.
	/// </summary>
	public class MainFormController
	{
		[LocalizedSetting]
		static string lsMountFailedTitle = "Mount failed";

		[LocalizedSetting]
		static string lsMountFailedFormat = "{0} could not be mounted as {1}: {2}";

		static MainFormController()
		{
			LocalizedSettings.Load(typeof(MainFormController));
		}

		private readonly MountToolService mountTool = MountToolConfiguration.Instance;
		private readonly MountType mountType;

		public event EventHandler<DriveLettersAvailableChangedEventArgs> DriveLettersAvailableChanged;

		public MainFormController(MountType mountType)
		{
			this.mountType = mountType;
			this.mountTool.DataChanged += mountTool_DataChanged;
		}

		public MountType MountType
		{
			get { return this.mountType; }
		}

		/// <summary>
		/// The letters no drive uses, in alphabetical order.
		/// </summary>
		public List<DriveLetter> GetAvailableDriveLetters()
		{
			return Volume.GetFreeDriveLetters(Volume.DriveLetterTypes.AllLetters).Select(letter => new DriveLetter(letter[0])).ToList();
		}

		/// <summary>
		/// Mounts the VHD file at path on driveLetter (the user picks the volume of a disk that holds
		/// several); a failure is logged and shown over owner, and gives false.
		/// </summary>
		public bool MountDrive(string path, DriveLetter driveLetter, IWin32Window owner)
		{
			MountableDrive drive = (MountableDrive)this.mountTool.GetMountableForSingleVHD(path);
			drive.MountedDriveLetter = driveLetter;
			drive.HandleMultipleVolumes += delegate(object sender, MultipleVolumesEventArgs e)
			{
				using (SelectSinglePartitionForm selectPartition = new SelectSinglePartitionForm())
				{
					selectPartition.Init(e.IVHDMountable, driveLetter);
					selectPartition.ShowDialog(owner);
					e.SelectedPartition = selectPartition.SinglePartitionImpl.SelectedPartition;
				}
			};
			try
			{
				this.mountTool.Mount(drive, false, false);
				return true;
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.High, "MountToolUI", "402", path, e);
				ErrorPopup.Show(lsMountFailedTitle, string.Format(lsMountFailedFormat, path, driveLetter, e.Message), false, false, owner);
				return false;
			}
		}

		/// <summary>
		/// Stops telling this controller's listeners about the mount tool's changes.
		/// </summary>
		public void Detach()
		{
			this.mountTool.DataChanged -= mountTool_DataChanged;
		}

		private void mountTool_DataChanged(object sender, EventArgs e)
		{
			EventHandler<DriveLettersAvailableChangedEventArgs> handler = this.DriveLettersAvailableChanged;
			if (handler != null)
				handler(this, new DriveLettersAvailableChangedEventArgs(this.GetAvailableDriveLetters()));
		}
	}
}
