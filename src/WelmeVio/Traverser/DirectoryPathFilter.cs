/*
 * Decides on each subdirectory by applying the caller's predicate to its full path, formed by
 * joining the parent path and the entry name.
 */
using System;

namespace WelmeVio.Traverser {
	[System.Serializable]
	public class DirectoryPathFilter : Filter {
		private Func<Path, bool> pred;

		public DirectoryPathFilter (Func<Path, bool> pred)
		{
			this.pred = pred;
		}

		protected override bool FilterDirectory (Path dirPath, Path.Component fileName)
		{
			return pred(dirPath / fileName);
		}
	}
}
