using System;
using System.Collections.Generic;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// A volume mounted on this machine as a hard drive pool sees it: its name, drive letter,
	/// label and the id of the prepared medium on it (empty where it was never prepared).
	/// </summary>
	public class MountedVolume
	{
		private MountedVolume(string volumeName, DriveLetter driveLetter, string rootPath)
		{
			this.VolumeName = volumeName;
			this.DriveLetter = driveLetter;
			this.Label = Volume.GetVolumeLabel(rootPath);
			this.MediumId = MediumId.ContainsMediumIdFile(rootPath) ? MediumId.LoadFromDirectory(rootPath) : MediumId.EmptyId();
		}

		public string VolumeName { get; private set; }

		public DriveLetter DriveLetter { get; private set; }

		public string Label { get; private set; }

		public MediumId MediumId { get; private set; }

		/// <summary>
		/// The volume mounted at the mount point (e.g. "E:\").
		/// </summary>
		public static MountedVolume GetMountedVolumeFromMountPoint(string mountPoint)
		{
			string volumeName = Volume.GetVolumeNameFromMountPoint(mountPoint);
			if (string.IsNullOrEmpty(volumeName))
			{
				volumeName = mountPoint;
			}
			string root = PathHandler.AddTrailingDirectorySeparator(mountPoint);
			DriveLetter letter = root.Length == 3 && root[1] == ':' && char.IsLetter(root[0]) ? new DriveLetter(root[0]) : DriveLetter.None;
			return new MountedVolume(volumeName, letter, root);
		}

		/// <summary>
		/// Every volume mounted at a drive letter.
		/// </summary>
		public static IEnumerable<MountedVolume> GetAllMountedVolumes()
		{
			List<MountedVolume> volumes = new List<MountedVolume>();
			foreach (string volumeName in Volume.GetVolumes())
			{
				DriveLetter letter = Volume.GetDriveLetter(volumeName);
				if (letter == DriveLetter.None)
				{
					continue;
				}
				volumes.Add(new MountedVolume(volumeName, letter, letter.Path));
			}
			return volumes;
		}
	}
}
