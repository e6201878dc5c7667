using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Walks a folder of this machine's file system: its files, and a FilesystemTraverser for
	/// each sub-folder, in name order. A sub-folder that is a reparse point (link) is listed but
	/// only entered when TraverseReparsePoints is set.
	/// </summary>
	[Serializable]
	public class FilesystemTraverser : Traverser
	{
		private readonly Path path;

		public FilesystemTraverser(Path path)
		{
			this.path = path;
		}

		public static bool FileExists(Path path)
		{
			return path.IsFile();
		}

		public static bool DirectoryExists(Path path)
		{
			return path.IsDirectory();
		}

		public static bool FileOrDirectoryExists(Path path)
		{
			return FileExists(path) || DirectoryExists(path);
		}

		public override Path GetPath()
		{
			return path;
		}

		public override Path.Component GetName()
		{
			return path.FileName;
		}

		public override bool DirectoryExists()
		{
			return DirectoryExists(path);
		}

		public override bool FileExists()
		{
			return FileExists(path);
		}

		public override FileInfo GetFileInfo()
		{
			return FileInfo.MaybeFromPath(path).FromMaybe(FileInfo.Empty);
		}

		public override Traverser BaseTraverser => this;

		public override IFileDictionary GetFiles()
		{
			var files = new FileDictionary();
			if (!DirectoryExists())
				return files;
			foreach (var file in new DirectoryInfo(path.NormalPath).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
				files[new Path.Component(file.Name)] = FileInfo.FromSystemInfo(file, (ulong)file.Length);
			return files;
		}

		public override IEnumerator<Traverser> GetEnumerator()
		{
			if (!DirectoryExists() || (GetFileInfo().IsReparsePoint && !TraverseReparsePoints && !path.IsVolumeRoot))
				yield break;
			foreach (var directory in new DirectoryInfo(path.NormalPath).GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal))
				yield return new FilesystemTraverser(path / new Path.Component(directory.Name)) { TraverseReparsePoints = TraverseReparsePoints };
		}
	}
}
