/*
 * Negates one inner filter for file, directory and subdirectory checks, building results through
 * Create or the ! operator so that double negation and constant negation collapse.
 */
using System;

namespace WelmeVio.Traverser
{
	[Serializable]
	internal class NotFilter : NestedFilter
	{
		private NotFilter(Filter filter)
			: base(filter)
		{
		}

		/// <summary>
		/// Negating False gives True, and negating any NotFilter unwraps its inner filter, so !!A
		/// returns A.
		/// </summary>
		public static Filter Create(Filter filter)
		{
			if (filter == False)
				return True;
			if (filter is NotFilter)
				return (filter as NotFilter).filter1;

			return new NotFilter(filter);
		}

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			return !filter1.FilterFile(dirPath, fileName, fileInfo);
		}

		public override bool FilterDirectory(Path dirPath, Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			return !filter1.FilterDirectory(dirPath, fileName, lazyFileInfo);
		}

		public override Filter GetSubdirectoryFilter(Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			return !filter1.GetSubdirectoryFilter(fileName, lazyFileInfo);
		}

		public override Filter Optimise(Path path)
		{
			var f = filter1.Optimise(path);
			return f == filter1 ? this : !f;
		}
	}
}
