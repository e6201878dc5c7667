/*
 * Combines filters with logical AND: Create simplifies the input into one flat AllFilter or a
 * simpler filter. Each check then asks the children in order and stops at the first rejection.
 * GetSubdirectoryFilter and Optimise rebuild through Filter.All, so the same simplification runs
 * again on the new children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Traverser
{
	[Serializable]
	internal class AllFilter : MultiFilter
	{
		private AllFilter(IEnumerable<Filter> filters)
			: base(filters)
		{
		}

		/// <summary>
		/// Builds the conjunction, comparing against True and False by reference. For example,
		/// [True, A, All(B, C)] yields AllFilter(A, B, C), any False yields False, and an empty
		/// list yields True.
		/// </summary>
		public static Filter Create(IEnumerable<Filter> filters)
		{
			var useful = new List<Filter>();
			foreach(var f in filters)
			{
				if (f == True)
					continue;
				if (f == False)
					return False;
				if (f is AllFilter)
					useful.AddRange((f as AllFilter).filters);
				else
					useful.Add(f);
			}
			
			if (useful.Count == 0)
				return True;
			if (useful.Count == 1)
				return useful[0];

			return new AllFilter(useful);
		}

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			foreach(var f in filters)
			{
				if (!f.FilterFile(dirPath, fileName, fileInfo))
					return false;
			}
			return true;
		}

		public override bool FilterDirectory(Path dirPath, Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			foreach(var f in filters)
			{
				if (!f.FilterDirectory(dirPath, fileName, lazyFileInfo))
					return false;
			}
			return true;
		}

		public override Filter GetSubdirectoryFilter(Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			return Filter.All(filters.Select(f => f.GetSubdirectoryFilter(fileName, lazyFileInfo)));
		}

		public override Filter Optimise(Path path)
		{
			bool change = false;
			var useful = new List<Filter>();
			foreach (var f in filters)
			{
				var newf = f.Optimise(path);
				if (newf != f)
					change = true;
				useful.Add(newf);
			}

			return change ? Filter.All(useful) : this;
		}
	}
}
