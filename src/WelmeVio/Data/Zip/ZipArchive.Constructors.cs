using System.IO;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
	public partial class ZipArchive
	{
		/// <summary>
		/// Initializes a new instance of the ZipArchive class bound to the specified physical zip
		/// file; the events receive what happens while the zip file is read.
		/// </summary>
		public ZipArchive(FileSystemEvents events, object userData, AbstractFile zipFile)
			: base(events, userData, zipFile, Path.DirectorySeparatorChar.ToString())
		{
		}

		/// <summary>
		/// The root of a zip file whose handler is already open.
		/// </summary>
		internal ZipArchive(ZipHandler handler)
			: base(handler, Path.DirectorySeparatorChar.ToString())
		{
		}
	}
}
