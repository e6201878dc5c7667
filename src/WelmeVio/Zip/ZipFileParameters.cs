/*
 * Holds the values of a ZIP end-of-central-directory record and its Zip64 counterpart, plus a
 * total size, as plain mutable fields with no logic.
 */
namespace WelmeVio.Zip
{
    public class ZipFileParameters
    {
        public ulong TotalBackupSizeInBytes;
        public uint ZipNumberOfThisDisk;
        public uint ZipNumberOfDiskWithStartOfCentralDirectory;
        public ulong ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk;
        public ulong ZipTotalNumberOfEntriesInCentralDirectory;
        public ulong ZipSizeOfCentralDirectory;
        public ulong ZipOffsetOfStartOfCentralDirectory;
        public ushort ZipZipFileCommentLength;
        /// <summary>
        /// The ZIP format counts this size without the record's leading 12 bytes, so a fixed
        /// 56-byte Zip64 record gives 44.
        /// </summary>
        public ulong ZipSizeOfZip64EndOfCentralDirectoryRecord = 44;
        public ushort ZipVersionMadeBy = 10;
        public ushort ZipVersionNeededToExtract = 14;
    }
}
