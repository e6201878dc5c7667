using System;
using System.Collections.Generic;
using System.Linq;
using MountToolLib.Mountables;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Restore.Exchange;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.Restore
{
	/// <summary>
	/// The files of a Hyper-V guest in a backup. The first time the tree is read, the guest's
	/// virtual disks (or only the one selected) are brought out of the backup and mounted read
	/// only; each mounted volume is then a child, the root of its own branch, as the volumes of
	/// this machine are under a RootFilesystemTraverser. Dispose unmounts them and ends the access
	/// to the backup.
	/// </summary>
	public class HyperVGuestTraverser : Traverser.Traverser, IDisposable
	{
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string lsOpeningGuestDisks = "Opening the virtual disks of {0} from the backup...";

		readonly AccessFileInBackup access;
		readonly HyperVGuest guest;
		readonly Path selectedVhd;
		readonly OpeningFileFromBackupDlg loadingPopup;
		List<MountableDrive> mountedDrives;

		public HyperVGuestTraverser(Path cataloguePath, ISaveFileAsPrompter saveFileAsPrompter, IPasswordPrompter<CatalogueID> passwordPrompter, HyperVGuest guest, Path selectedVhd)
			: this(new FileCatalogue.FileCatalogue(cataloguePath.LogicalPath, false), saveFileAsPrompter, passwordPrompter, guest, selectedVhd, null)
		{
		}

		public HyperVGuestTraverser(FileCatalogue.FileCatalogue catalogue, ISaveFileAsPrompter saveFileAsPrompter, IPasswordPrompter<CatalogueID> passwordPrompter, HyperVGuest guest, Path selectedVhd, OpeningFileFromBackupDlg loadingPopup)
		{
			access = new AccessFileInBackup(catalogue, saveFileAsPrompter, passwordPrompter, true);
			this.guest = guest;
			this.selectedVhd = selectedVhd;
			this.loadingPopup = loadingPopup;
		}

		static HyperVGuestTraverser()
		{
			LocalizedSettings.Load(typeof(HyperVGuestTraverser));
		}

		public HyperVGuest Guest
		{
			get { return guest; }
		}

		/// <summary>
		/// An empty selected disk means every disk of the guest.
		/// </summary>
		IEnumerable<MountableDrive> MountedDrives()
		{
			if (mountedDrives != null)
				return mountedDrives;
			mountedDrives = new List<MountableDrive>();
			var vhds = selectedVhd == null || selectedVhd.IsEmpty
				? guest.VirtualDisksNotOrdered.Select(Path.FromString).ToList()
				: new List<Path> { selectedVhd };
			if (loadingPopup != null)
				loadingPopup.UpdateText(string.Format(lsOpeningGuestDisks, guest.UI_GuestName));
			var context = access.BeginBackupAccess(vhds);
			foreach (var accessed in context.AccessedPaths.Values.Where(p => p != null))
			{
				var drive = new MountableDrive(accessed.LogicalPath);
				drive.Mount(true, true);
				mountedDrives.Add(drive);
			}
			return mountedDrives;
		}

		public override Path GetPath()
		{
			return Path.Empty;
		}

		/// <summary>
		/// Null: each child is the root of its own branch.
		/// </summary>
		public override Path GetRootPath()
		{
			return null;
		}

		public override Path.Component GetName()
		{
			return new Path.Component(string.Empty);
		}

		public override bool DirectoryExists()
		{
			return true;
		}

		public override bool FileExists()
		{
			return false;
		}

		public override FileInfo GetFileInfo()
		{
			return FileInfo.EmptyDirectory;
		}

		public override IFileDictionary GetFiles()
		{
			return new FileDictionary();
		}

		public override Traverser.Traverser BaseTraverser => this;

		public override IEnumerator<Traverser.Traverser> GetEnumerator()
		{
			foreach (var drive in MountedDrives())
				yield return new FilesystemTraverser(Path.FromString(drive.ExposedPath));
		}

		public void Dispose()
		{
			if (mountedDrives != null)
			{
				foreach (var drive in mountedDrives)
					drive.Unmount(true);
				mountedDrives = null;
			}
			access.EndAccess(false);
		}
	}
}
