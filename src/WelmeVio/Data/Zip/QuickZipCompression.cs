/*
 * Maps each item found while listing an archive folder to a QuickZipItem when it is a ZippedFile;
 * any other item yields null.
 */
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;
using WelmeVio.Data.Zip.Sfx;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Zip
{
	internal class QuickZipCompression : AbstractQuickAction
	{
		protected override AbstractQuickActionItem OnGetFolderContentItemFound( FileSystemItem fileSystemItem )
		{
			if ( fileSystemItem is ZippedFile )
			{
				return new QuickZipItem( (ZippedFile)fileSystemItem );
			}

			return null;
		}
	}
}
