using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;

namespace WelmeVio.Data.GZip
{
	/// <summary>
	/// For each item found in a folder's contents, returns a QuickGZipItem when the item is a
	/// GZippedFile and null otherwise.
	/// </summary>
	internal class QuickGZipCompression : AbstractQuickAction
	{
		override protected AbstractQuickActionItem OnGetFolderContentItemFound( 
			FileSystemItem aFileSystemItem )
		{
			AbstractQuickActionItem actionItem = null;

			if( aFileSystemItem is GZippedFile )
				actionItem = new QuickGZipItem( ( GZippedFile )aFileSystemItem ); 

			return actionItem; 
		}
	}
}
