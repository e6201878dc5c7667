using System;
using System.Collections.Generic;
using WelmeVio.FileCatalogue;
using WelmeVio.IO;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using MountToolLib.Mountables;
using MountToolLib.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Restores files from an image backup: for the restore each backed up volume's disk image is
	/// mounted read only, and the files are copied from it as from a file backup. Where the backup
	/// kept a shadow copy of the destination, the images are read from that shadow copy.
	/// </summary>
	public class WinImageFileRestorer : FileReplicationRestorer
	{
		private readonly Dictionary<Path, MountableDrive> mountedVolumes = new Dictionary<Path, MountableDrive>();

		public WinImageFileRestorer(RestoreSelections selections)
			: base(selections, true)
		{
		}

		/// <summary>
		/// The folder holding the backup's disk images.
		/// </summary>
		public override Traverser.Traverser BackupLocationTraverser
		{
			get { return new FilesystemTraverser(ImageDirectory); }
		}

		private Path ImageDirectory
		{
			get
			{
				WinImageCatalogueMetadata metadata = Catalogue.WinImageMetadata;
				if (metadata.HasVSSSnapshot && !string.IsNullOrEmpty(metadata.OriginalVHDDirectory))
				{
					Path original = Path.FromString(metadata.OriginalVHDDirectory);
					return original.Reparent(original.VolumeRoot, Path.FromString(metadata.SnapshotProperties.SnapshotDeviceObject));
				}
				return Path.FromString(metadata.VHDDirectory);
			}
		}

		/// <summary>
		/// Mounts every volume image of the backup; if one fails, those mounted already are
		/// unmounted again.
		/// </summary>
		protected override void PreRestoreHook()
		{
			base.PreRestoreHook();
			WinImageCatalogueMetadata metadata = Catalogue.WinImageMetadata;
			Path directory = ImageDirectory;
			try
			{
				foreach (WinImageBackupVolumeInfo volume in metadata.BackedUpVolumes.GetAllVolumes())
				{
					Path image = VhdTraverser.LocateVhdOrVhdxFile(directory, volume.VolumeGUID.ToString());
					MountableDrive drive = new MountableDrive(image.LogicalPath);
					drive.Mount(true, false);
					mountedVolumes[OriginalRoot(volume)] = drive;
				}
			}
			catch
			{
				UnmountAll();
				throw;
			}
		}

		protected override void PostRestoreHook()
		{
			UnmountAll();
			base.PostRestoreHook();
		}

		/// <summary>
		/// A path of a backed up volume lies at the same place on that volume's mounted image.
		/// </summary>
		public override Path BackupPathFromOriginalPath(Path originalPath)
		{
			foreach (KeyValuePair<Path, MountableDrive> volume in mountedVolumes)
			{
				if (originalPath == volume.Key || originalPath.IsSubPath(volume.Key))
					return originalPath.Reparent(volume.Key, Path.FromString(volume.Value.VolumePath));
			}
			throw new PathNotFoundInBackupException(originalPath);
		}

		/// <summary>
		/// The volume's drive letter root where it had one, else its volume GUID path, as the
		/// catalogue names it.
		/// </summary>
		private static Path OriginalRoot(WinImageBackupVolumeInfo volume)
		{
			if (volume.DriveLetter != null && volume.DriveLetter != DriveLetter.None)
				return Path.FromDriveLetter(volume.DriveLetter, true);
			return Path.FromVolumeGuid(volume.VolumeGUID);
		}

		private void UnmountAll()
		{
			foreach (MountableDrive drive in mountedVolumes.Values)
			{
				try
				{
					drive.Unmount(true);
				}
				catch (Exception ex)
				{
					Logging.EventLog.AlternateLog("WinImageFileRestorer", string.Format("Error unmounting {0}: {1}", drive.SourcePath, ex.Message));
				}
			}
			mountedVolumes.Clear();
		}
	}
}
