using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Holds one file system item in a public field that the constructor sets.
	/// </summary>
	public class MetadataItemParameter
	{
		public FileSystemItem Item;

		public MetadataItemParameter( FileSystemItem item )
		{
			Item = item;
		}
	}
}
