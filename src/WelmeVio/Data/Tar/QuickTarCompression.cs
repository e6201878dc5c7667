using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;



namespace WelmeVio.Data.Tar
{
	/// <summary>
	/// This class is used by static methods to perform quick activities.
	/// </summary>
	internal class QuickTarCompression : AbstractQuickAction
	{
		/// <summary>
		/// This method returns a quick tar item built from the found item, or null when the item is not a tarred file.
		/// </summary>
		protected override AbstractQuickActionItem OnGetFolderContentItemFound(FileSystemItem aFileSystemItem)
		{
			// Stays null for anything that is not a TarredFile, and a null result leaves that item
			// out of the listing.
			AbstractQuickActionItem quickActionItem = null;

			// If the item is an instance of TarredFile, just create a new QuickTarItem, otherwise
			// the item is certainly an instance of TarredFolder and we do not want them...
			if(aFileSystemItem is TarredFile)
				quickActionItem = new QuickTarItem((TarredFile)aFileSystemItem);

			// Only tarred files are returned; folder entries are left out of the listing.
			return quickActionItem;
		}
	}
}
