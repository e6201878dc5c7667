using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.IO;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// The top of this machine's file systems: one FilesystemTraverser for each volume chosen
	/// (fixed, removable, and not yet mounted ones, or given drive letters) and for each network
	/// drive or share the provider names. It has no path of its own; each child is the root of
	/// its own branch. It also tells what those drives are.
	/// </summary>
	[Serializable]
	public class RootFilesystemTraverser : Traverser, IDriveInfoProvider
	{
		private readonly Func<System.IO.DriveInfo, bool> includeDrive;
		private readonly Maybe<IDriveInfoProvider> networkDrives;

		public RootFilesystemTraverser(bool includeUnmountedVolumes, bool includeRemovable, bool includeFixed, Maybe<IDriveInfoProvider> networkDrives)
		{
			includeDrive = d =>
				(includeUnmountedVolumes || IsReady(d)) &&
				((includeFixed && d.DriveType == System.IO.DriveType.Fixed) ||
				 (includeRemovable && (d.DriveType == System.IO.DriveType.Removable || d.DriveType == System.IO.DriveType.CDRom)));
			this.networkDrives = networkDrives;
		}

		public RootFilesystemTraverser(bool includeUnmountedVolumes, bool includeRemovable, bool includeFixed, IDriveInfoProvider networkDrives)
			: this(includeUnmountedVolumes, includeRemovable, includeFixed, Maybe.Create(networkDrives).Where(p => p != null))
		{
		}

		public RootFilesystemTraverser(IEnumerable<DriveLetter> driveLetters, Maybe<IDriveInfoProvider> networkDrives)
		{
			var roots = driveLetters.Select(l => Path.FromString(l.Path)).ToList();
			includeDrive = d => roots.Contains(Path.FromString(d.Name));
			this.networkDrives = networkDrives;
		}

		public RootFilesystemTraverser(IEnumerable<DriveLetter> driveLetters, IDriveInfoProvider networkDrives)
			: this(driveLetters, Maybe.Create(networkDrives).Where(p => p != null))
		{
		}

		/// <summary>
		/// The mounted fixed and removable drives, and the provider's network drives.
		/// </summary>
		public static RootFilesystemTraverser ForLogicalDrives(Maybe<IDriveInfoProvider> networkDrives)
		{
			return new RootFilesystemTraverser(false, true, true, networkDrives);
		}

		public static RootFilesystemTraverser ForLogicalDrives(IDriveInfoProvider networkDrives)
		{
			return new RootFilesystemTraverser(false, true, true, networkDrives);
		}

		/// <summary>
		/// The mounted fixed volumes only.
		/// </summary>
		public static RootFilesystemTraverser ForFixedServerFileSystemVolumes()
		{
			return new RootFilesystemTraverser(false, false, true, Maybe<IDriveInfoProvider>.Nothing);
		}

		static bool IsReady(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.IsReady;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}

		IEnumerable<System.IO.DriveInfo> Drives()
		{
			return System.IO.DriveInfo.GetDrives().Where(includeDrive);
		}

		IEnumerable<IDriveInfo> NetworkDrives()
		{
			return networkDrives.Select(p => (IEnumerable<IDriveInfo>)p.GetNetworkDriveInfos()).FromMaybe(Enumerable.Empty<IDriveInfo>());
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

		public override Traverser BaseTraverser => this;

		public override IEnumerator<Traverser> GetEnumerator()
		{
			var roots = Drives().Select(d => Path.FromString(d.Name))
				.Concat(NetworkDrives().Select(d => Path.FromString(string.IsNullOrEmpty(d.DriveLetter) ? d.UNCPath : d.DriveLetter + @"\")))
				.Distinct();
			foreach (var root in roots)
				yield return new FilesystemTraverser(root) { TraverseReparsePoints = TraverseReparsePoints };
		}

		#region IDriveInfoProvider

		public List<IDriveInfo> GetLocalDriveInfos()
		{
			return Drives().Select(d => (IDriveInfo)new WelmeVio.FileCatalogue.DriveInfo(
				d.Name.TrimEnd('\\'), string.Empty, IsReady(d) ? d.VolumeLabel : string.Empty, (WelmeVio.IO.DriveType)(uint)d.DriveType)).ToList();
		}

		public List<IDriveInfo> GetNetworkDriveInfos()
		{
			return NetworkDrives().ToList();
		}

		public List<IDriveInfo> GetAllDriveInfos()
		{
			return GetLocalDriveInfos().Concat(GetNetworkDriveInfos()).ToList();
		}

		#endregion
	}
}
