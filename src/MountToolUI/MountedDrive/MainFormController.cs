using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.DiscoverBackup;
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
		private readonly List<KnownBackups> knownBackups = new List<KnownBackups>();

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
		/// Mounts each drive on the letter set on it, one after the other; a failure is logged and
		/// shown over owner, stops the rest and gives false.
		/// </summary>
		public bool MountDrives(IWin32Window owner, params IMountableDrive[] mountableDrives)
		{
			foreach (IMountableDrive drive in mountableDrives)
			{
				try
				{
					this.mountTool.Mount(drive, false, false);
				}
				catch (Exception e)
				{
					EventLog.LogError(ErrorLevel.High, "MountToolUI", "402", drive.SourcePath, e);
					MountableDrive onLetter = drive as MountableDrive;
					ErrorPopup.Show(lsMountFailedTitle, string.Format(lsMountFailedFormat, drive.SourcePath, onLetter == null ? null : onLetter.MountedDriveLetter, e.Message), false, false, owner);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The drives holding Windows image backups (a WindowsImageBackup folder at their root);
		/// removable drives only when asked.
		/// </summary>
		public List<DriveLetter> GetDrivesWithSnapshots(bool searchRemovableMedia)
		{
			List<DriveLetter> drives = new List<DriveLetter>();
			foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
			{
				if (drive.Name.Length < 2 || drive.Name[1] != ':' || !char.IsLetter(drive.Name[0]))
					continue;
				if (drive.DriveType == System.IO.DriveType.Removable && !searchRemovableMedia)
					continue;
				if (System.IO.Directory.Exists(System.IO.Path.Combine(drive.Name, "WindowsImageBackup")))
					drives.Add(new DriveLetter(drive.Name[0]));
			}
			return drives;
		}

		/// <summary>
		/// The backups known here besides those a search finds.
		/// </summary>
		public List<KnownBackups> KnownBackups
		{
			get { return this.knownBackups; }
		}

		/// <summary>
		/// The execution keys of the known backups.
		/// </summary>
		public string[] GetExecutionKeys()
		{
			return this.knownBackups.SelectMany(known => known.Backups).Select(backup => backup.ExecutionKey).ToArray();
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
