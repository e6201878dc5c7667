using System.Runtime.CompilerServices;

namespace WelmeVio.Traverser {
	/// <summary>
	/// A path which can also be expressed in CygWin form.
	/// </summary>
	public interface ICygwinPath : IPath, IPath<ICygwinPath> {
		/// <summary>
		/// Gets the full CygWin path.  e.g, convert C:\path to /cygdrive/c/path.
		/// </summary>
		/// <returns>The cygwin path.</returns>
		string CygwinPath { get; }

		/// <summary>
		/// Gets the cygwin dir path. Same as CygwinPath, but the name of the current file/dir is not included.
		/// </summary>
		string CygwinDirPath { get; }
	}
}
