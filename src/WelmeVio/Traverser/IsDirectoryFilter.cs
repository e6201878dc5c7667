/*
 * Rejects every file by name and accepts every directory, so combining it with & keeps only
 * directories.
 */
using System;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class IsDirectoryFilter : Filter
	{
		public IsDirectoryFilter()
			: base()
		{
		}

		protected override bool FilterFile(Path.Component fileName)
		{
			return false;
		}

		protected override bool FilterDirectory(Path.Component fileName)
		{
			return true;
		}
	}
}
