using System.IO;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Tar
{
	public partial class TarArchive
	{
		/// <summary>
		/// Initializes a new instance of the TarArchive class bound to the specified tar file; the
		/// events receive what happens while the tar file is read.
		/// </summary>
		public TarArchive(FileSystemEvents events, object userData, AbstractFile tarFile)
			: base(events, userData, tarFile, Path.DirectorySeparatorChar.ToString())
		{
		}

		/// <summary>
		/// The root of a tar file whose handler is already open.
		/// </summary>
		internal TarArchive(TarStorageHandler handler)
			: base(handler, Path.DirectorySeparatorChar.ToString())
		{
		}
	}
}
