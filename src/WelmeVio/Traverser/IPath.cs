using System.Runtime.CompilerServices;

namespace WelmeVio.Traverser {
	/// <summary>
	/// A path whose base is local to some drive or drives.
	/// 
	/// e.g., can address D:\local_dir or E:\local_dir; equivalent to either.
	/// By convention, the underlying representation is transformed to an invariant
	/// path representation (otherwise, equals may not work).
	/// </summary>

	public interface IPath {
		/// <summary>
		/// Gets the stem name of the path; i.e., what goes after the last \.
		/// </summary>
		Path.Component FileName { get; }
		/// <summary>
		/// The object is local to a drive --- this represents the entire path, but obscuring
		/// the current drive name.
		/// </summary>
		/// <value>The local path.</value>
		Path LocalPath { get; }
		/// <summary>
		/// Gets the native path.
		/// </summary>
		/// <value>The native path.</value>
		string NativePath { get; }
	}

	/// <summary>
	/// Operations on a path which yield a path of the same kind.
	/// </summary>

	public interface IPath<T> {
		/// <summary>
		/// Gets the parent of the current directory; basically, this is the effect of removing
		/// the last component of the local path.
		/// </summary>
		/// <value>The parent.</value>
		T Parent { get; }
		/// <summary>
		/// Construct a path with the same local path, but with an additional final component which is 
		/// treated as a file.  E.g., LocalPath("foo").Construct("bar") == LocalPath("foo\bar")
		/// </summary>
		/// <returns>The construct.</returns>
		/// <param name="component">Component.</param>
		T Construct(Path.Component component);
		
		/// <summary>
		/// Replaces the local path with the given local component.
		/// </summary>
		/// <returns>The local path.</returns>
		/// <param name="localPath">Local path.</param>
		T WithLocalPath(Path localPath);
	}
}
