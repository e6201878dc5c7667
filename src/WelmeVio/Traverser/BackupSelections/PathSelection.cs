/*
 * Holds one include-or-exclude choice for a Path, built either directly or from a string-based
 * ITraverserSelection, whose path text is converted through Path.FromString. The fields are set
 * only in the constructors. Equality compares the path, the directory flag and the include flag.
 */
using System;

namespace WelmeVio.Traverser.BackupSelections
{
	/// <summary>
	/// This represents a selection which may incdude or exlude a path in a backup operation.
	/// </summary>
	public class PathSelection : IPathSelection, IEquatable<PathSelection>
	{
		private bool isInclude;
		private bool isDirectory;
		private Path path;

		public PathSelection(bool isInclude, bool isDirectory, Path path)
		{
			this.isInclude = isInclude;
			this.isDirectory = isDirectory;
			this.path = path;
		}

		public PathSelection(ITraverserSelection selection)
			: this(selection.IsInclude,
				selection.IsDirectory,
				Path.FromString(selection.Path))
		{
		}

		public bool IsInclude
		{
			get
			{
				return this.isInclude;
			}
		}

		public bool IsDirectory
		{
			get
			{
				return this.isDirectory;
			}
		}

		public Path Path
		{
			get
			{
				return this.path;
			}
		}

		public bool Equals(PathSelection other)
		{
			return this.Path == other.Path &&
				this.IsDirectory == other.IsDirectory &&
				this.isInclude == other.isInclude;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is PathSelection)) return false;

			return Equals(obj as PathSelection);
		}

		/// <summary>
		/// Hashes only the full path, so selections that differ just in their flags share a hash;
		/// this stays consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Path.FullPath.GetHashCode();
		}

		/// <summary>
		/// Both operands are cast to object before the null test so that this overloaded operator
		/// is not called again on itself.
		/// </summary>
		public static bool operator ==(PathSelection a, PathSelection b)
		{
			if (ReferenceEquals(a, b)) return true;

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null)) return false;

			return a.Equals(b);
		}

		public static bool operator !=(PathSelection a, PathSelection b)
		{
			return !(a == b);
		}
	}
}
