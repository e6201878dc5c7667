using WelmeVio.Core;
using WelmeVio.Zip;
using WelmeVio.Traverser;
namespace WelmeVio.Zip
{
    public enum ZipBackupMethod
    {
        /// <summary>
        /// Values are explicit and not contiguous: Copy is 4, and 3 is unused.
        /// </summary>
        Full = 0, 
        Differential = 1, 
        Incremental = 2, 
        Copy = 4,

    }

    public enum ZipBackupConditionEnum
    {
        /// <summary>
        /// Verification outcome codes with fixed numeric values, and they are not contiguous.
        /// </summary>
        BIV_FILE_NOT_FOUND_IN_BACKUP = 8201,
        BIV_DIRECTORY_NOT_FOUND_IN_BACKUP = 8205,
        BIV_ONE_OR_MORE_ITEMS_FAILED_VERIFICATION = 8207,
        // Damage found in an entry's data: the data itself, its data descriptor, or a
        // descriptor missing where a damaged entry ends.
        ZipDataError = 8210,
        ZipDataDescriptorError = 8211,
        DataDescriptorNotFoundAtEndOfCorruptedFile = 8212,
    }
}
