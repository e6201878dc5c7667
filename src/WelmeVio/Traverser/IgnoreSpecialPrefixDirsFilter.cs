/*
 * Rejects entries by name prefix; files are always checked, while directories are checked only
 * when FilterDirectories is left true.
 */
using System;
using System.IO;

namespace WelmeVio.Traverser
{
	// Skips names starting with '.', '#', '~' or '@'

	public class IgnoreSpecialPrefixDirsFilter : Filter
	{
		bool recursive = true;
		bool filterDirectories = true;

		public bool Recursive
		{
			set { recursive = value; }
		}

		public bool FilterDirectories
		{
			set { filterDirectories = value; }
		}

		protected override bool FilterFile(Path.Component fileName)
		{
			return !IsSpecialPrefix(fileName.Name);
		}

		protected override bool FilterDirectory(Path.Component fileName)
		{
			return !filterDirectories || !IsSpecialPrefix(fileName.Name);
		}

		private static bool IsSpecialPrefix(string name)
		{
			return name.StartsWith(".") || name.StartsWith("#") || name.StartsWith("~") || name.StartsWith("@");
		}

		/// <summary>
		/// With Recursive set to false, subdirectories get Filter.True, so only entries directly
		/// under the starting directory are checked.
		/// </summary>
		protected override Filter GetSubdirectoryFilter(Path.Component fileName)
		{
			if (recursive)
				return this;
			else
				return Filter.True;
		}
	}
}
