/*
 * Combines filters with logical OR: Create drops False, returns True as soon as one child is True,
 * and flattens nested AnyFilters. Checks accept at the first child that accepts, and subdirectory
 * filters and optimisation rebuild through Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Traverser
{
	[Serializable]
	internal class AnyFilter : MultiFilter
	{
		public AnyFilter(IEnumerable<Filter> filters)
			: base(filters)
		{
		}

		/// <summary>
		/// For example, [False, A, Any(B, C)] yields AnyFilter(A, B, C); an empty or all-False list
		/// yields False, and a single survivor is returned unwrapped.
		/// </summary>
		public static Filter Create(IEnumerable<Filter> filters)
		{
			var useful = new List<Filter>();
			foreach(var f in filters)
			{
				if (f == False)
					continue;
				if (f == True)
					return True;
				if (f is AnyFilter)
					useful.AddRange((f as AnyFilter).filters);
				else
					useful.Add(f);
			}

			if (useful.Count == 0)
				return False;
			if (useful.Count == 1)
				return useful[0];
			
			return new AnyFilter(useful);
		}

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			foreach(var f in filters)
			{
				if (f.FilterFile(dirPath, fileName, fileInfo))
					return true;
			}
			return false;
		}

		public override bool FilterDirectory(Path dirPath, Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			foreach(var f in filters)
			{
				if (f.FilterDirectory(dirPath, fileName, lazyFileInfo))
					return true;
			}
			return false;
		}

		public override Filter GetSubdirectoryFilter(Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			return Filter.Any(filters.Select(f => f.GetSubdirectoryFilter(fileName, lazyFileInfo)));
		}

		/// <summary>
		/// Keeps this instance when every child optimises to itself, so an unchanged result can be
		/// recognised by reference.
		/// </summary>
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

			return change ? Create(useful) : this;
		}
	}
}
