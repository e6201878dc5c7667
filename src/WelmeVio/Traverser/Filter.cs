using System;
using System.IO;
using System.Collections.Generic;
using WelmeVio.Functional;

namespace WelmeVio.Traverser
{
	//
	// The base filter class
	//
	
	[Serializable]
	public class Filter
	{
		/// <summary>
		/// True and False are compared by reference throughout, so they must stay the only
		/// instances used as constants.
		/// </summary>
		public static readonly Filter True = new Filter();
		/// <summary>
		/// Built with ! so False is a NotFilter around True, which makes it reject every file and
		/// directory.
		/// </summary>
		public static readonly Filter False = !True;

		/// <summary>
		///	Whether the given file should be filtered (no attributes, idealy)
		/// </summary>
		public virtual bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			// A file passes only if all three hooks return true; they are evaluated left to right
			// and stop at the first false.
			return FilterFile(fileName) && FilterFile(fileInfo) && FilterFile(dirPath, fileName);
		}

		/// <summary>
		///	Whether the given directory should be filtered (basic properties, name)
		/// </summary>
		public virtual bool FilterDirectory(Path dirPath, Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			// Same short-circuit as for files: the lazy file info is only read if the name check
			// passes first.
			return FilterDirectory(fileName) && FilterDirectory(dirPath, lazyFileInfo) && FilterDirectory(dirPath, fileName);
		}

		/// <summary>
		///	Whether the given directory should be filtered (basic properties, name)
		/// </summary>
		public bool FilterDirectory(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			// Wraps an already-known FileInfo so overrides can share the lazy path without a
			// second lookup.
			return FilterDirectory(dirPath, fileName, new Lazy<FileInfo>(() => fileInfo));
		}


		/// <summary>
		///	Whether the given file name is filtered for a directory
		/// </summary>
		protected virtual bool FilterDirectory(Path.Component fileName)
		{
			// By default a directory name is judged by the same rule as a file name.
			return FilterFile(fileName);
		}

		/// <summary>
		///	Whether the given file info is filtered for a directory
		/// </summary>
		protected virtual bool FilterDirectory(Path dirPath, Lazy<FileInfo> lazyFileInfo)
		{
			return true;
		}


		/// <summary>
		///	Whether the given file name is filtered for a directory.
		/// </summary>
		protected virtual bool FilterDirectory(Path dirPath, Path.Component fileName)
		{
			return true;
		}

		/// <summary>
		///	Possibly reduce the set of contents of a sub-directory, using for example fileName or root-relative path information.
		/// </summary>
		public virtual Filter GetSubdirectoryFilter(Path.Component fileName, Lazy<FileInfo> lazyFileInfo)
		{
			// Public entry point; subclasses that only need the name override the protected
			// overload below.
			return GetSubdirectoryFilter(fileName);
		}

		/// <summary>
		///	Possibly reduce the set of contents of a sub-directory, using for example fileName or root-relative path information.
		/// </summary>
		protected virtual Filter GetSubdirectoryFilter(Path.Component fileName)
		{
			// Returning this keeps the same filter for every level below.
			return this;
		}

		/// <summary>
		/// Overrides return a simpler filter for the given path, or this when nothing changes;
		/// callers compare by reference to detect a change.
		/// </summary>
		public virtual Filter Optimise(Path path)
		{
			return this;
		}

		// For subclasses
		protected virtual bool FilterFile(Path.Component fileName)
		{
			return true;
		}

		// For subclasses
		protected virtual bool FilterFile(FileInfo fileInfo)
		{
			return true;
		}

		// For subclasses
		protected virtual bool FilterFile(Path dirPath, Path.Component fileName)
		{
			return true;
		}

		protected Filter()
		{
		}

		#region Composition
		public static Filter operator &(Filter filter1, Filter filter2)
		{
			return All(new Filter[] { filter1, filter2 });
		}

		public static Filter operator |(Filter filter1, Filter filter2)
		{
			return Any(new Filter[] { filter1, filter2 });
		}

		public static Filter operator !(Filter filter)
		{
			return NotFilter.Create(filter);
		}

		public static Filter Implies(Filter filter1, Filter filter2)
		{
			// Material implication: passes wherever filter1 fails or filter2 passes.
			return !filter1 | filter2;
		}

		public static Filter All(IEnumerable<Filter> filters)
		{
			return AllFilter.Create(filters);
		}

		public static Filter Any(IEnumerable<Filter> filters)
		{
			return AnyFilter.Create(filters);
		}
		#endregion
	}

	public static class FilterExtensions
	{
		public static bool IsEmpty(this Filter filter)
		{
			// Reference comparison only; a composed filter that behaves like True is not treated
			// as empty.
			return filter == Filter.True || filter == Filter.False;
		}
	}
}
