/*
 * Matches files by a wildcard in one directory, or in its whole subtree when recursive. A
 * directory passes if it is an ancestor of that directory, the directory itself, or lies below it
 * when recursive, so the walk can still reach the target. Optimise gives False elsewhere.
 */
using System;
using WelmeVio.Text.RegularExpressions;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class FileDescFilter : Filter
	{
		Path path;
		Wildcard fileSpec;
		bool recursive;

		public FileDescFilter(Path path, Wildcard fileSpec, bool recursive)
		{
			this.path = path;
			this.fileSpec = fileSpec;
			this.recursive = recursive;
		}

		protected override bool FilterFile(Path dirPath, Path.Component fileName)
		{
			return (dirPath == path || (recursive && dirPath.IsSubPath(path))) && fileSpec.IsMatch(fileName.Name);
		}

		protected override bool FilterDirectory(Path dirPath, Path.Component dirName)
		{
			var p = dirPath / dirName;
			return filterDirectory(p);
		}

		private bool filterDirectory(Path p)
		{
			return path.IsSubPath(p) || path == p || (recursive && p.IsSubPath(path));
		}

		public override Filter Optimise(Path path)
		{
			if (filterDirectory(path))
				return this;
			return False;
		}

		public override string ToString()
		{
			return string.Format("'{0}', '{1}', recusrsive: {2}", path.NormalPath, fileSpec, recursive);
		}
	}
}
