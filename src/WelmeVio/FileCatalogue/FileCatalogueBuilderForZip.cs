using System;
using WelmeVio.Traverser;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Functional;
using WelmeVio.Encryption;
using WelmeVio.Logging;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    // Inheritors: none
    /// <summary>Build a file catalog file by extracting the catalogue
    /// records from a zip archive.
    /// </summary>
    [Serializable]
    public class FileCatalogueBuilderForZip : FileCatalogueBuilder
    {
        /// <summary>
        /// Resolves where each file not included in this backup actually lives; built from the
        /// catalogue directory in the constructor.
        /// </summary>
        private IncZipManager incZipManager;
        private List<Path> filesNotFoundInMostRecentCatalogue;
        private IDictionary<FileCatalogueErrorType, IEnumerable<Path>> catalogueErrorRecords;
        private Path catalogueSerialRecordDirectory;
        private BinaryWriter CatSerialWriter;

        /// <summary>
        /// Records keyed by serial number, held until every lower serial has arrived so they are
        /// written in serial order. Nothing marks a skipped serial.
        /// </summary>
        private SortedDictionary<UInt64, Maybe<Info>> dict = new SortedDictionary<ulong, Maybe<Info>>();
        /// <summary>
        /// Serials start at 1; the first call to updateCatalogue writes nothing until serial 1 has
        /// been added or skipped.
        /// </summary>
        private UInt64 nextSerialNumber = 1;

        public FileCatalogueBuilderForZip(FileCatalogueBuilder.Instructions instructions)
            : base(instructions)
        {
            incZipManager = new IncZipManager();
            IPasswordPrompter<CatalogueID> passwordPrompter = new NullPasswordPrompter<CatalogueID>();
            incZipManager.CompileCatalogueRepository(instructions.CatalogueDirectory, passwordPrompter);
            catalogueErrorRecords = incZipManager.Errors;
            // The new catalogue takes the next free serial after those already in the catalogue
            // directory, so older archives keep their own indices.
            this.instructions.Serial = incZipManager.NextAvailableSerial;
            Serial = this.instructions.Serial;
            // A private temporary directory holds the per-file serial record until Dispose copies
            // it into the catalogue.
            catalogueSerialRecordDirectory = WelmeVio.Traverser.Path.GetRandomTempFilePath("FCBFZ01");
            Directory.CreateDirectory(catalogueSerialRecordDirectory.LogicalPath);
            // Receives one ushort per file record, in the same order as AddFile calls, so the nth
            // value names the archive for the nth file.
            CatSerialWriter = new BinaryWriter(new FileStream(catalogueSerialRecordFullPath.LogicalPath, FileMode.Create));
            filesNotFoundInMostRecentCatalogue = new List<Path>();
        }

        public List<Path> FilesNotFoundInMostRecentCatalogue
        {
            get { return filesNotFoundInMostRecentCatalogue; }
        }

        public IDictionary<FileCatalogueErrorType, IEnumerable<Path>> CatalogueErrorRecords
        {
            get { return catalogueErrorRecords; }
        }

        public IncZipManager IncZipManager
        {
            get { return incZipManager; }
        }

        public ushort CurrentCatalogueIndex
        {
            get
            {
                return instructions.Serial;
            }
        }

        /// <param name="serialNumber">a serial number making it possible to be robust against the case where
        /// the zip archive (which is supplied by the user) delivers its items in a different order than
        /// when this file catalogue was created.  This will have happened, for example, if the source
        /// directory subtree of the zip archive is sorted by write time.</param>
        public void AddItem(UInt64 serialNumber, Path path, WelmeVio.Traverser.FileInfo fileInfo, UInt64 offset, bool includeInBackup)
        {
            // A repeated serial number overwrites the earlier entry if it has not been written out
            // yet; once written, a later duplicate stays in dict and is never flushed.
            dict[serialNumber] = Maybe<Info>.Just(new Info(path, fileInfo, offset, includeInBackup));
            updateCatalogue();
        }

        public void SkipItem(UInt64 serialNumber)
        {
            // A skipped serial still has to fill its slot, or every higher serial would wait in
            // dict forever.
            dict[serialNumber] = Maybe<Info>.Nothing;
            updateCatalogue();
        }

        private class Info
        {
            public Path path;
            public WelmeVio.Traverser.FileInfo fileInfo;
            public UInt64 offset;
            public bool includeInBackup;

            public Info(Path path, WelmeVio.Traverser.FileInfo fileInfo, UInt64 offset, bool includeInBackup)
            {
                this.path = path;
                this.fileInfo = fileInfo;
                this.offset = offset;
                this.includeInBackup = includeInBackup;
            }
        }

        /// <summary>
        /// Flushes the contiguous run of serials starting at nextSerialNumber. Example: with 1 and
        /// 3 present and nextSerialNumber at 1, only 1 is written; 3 waits until 2 arrives.
        /// </summary>
        private void updateCatalogue()
        {
            // write out all of the records up to the first missing serial number
            while (dict.ContainsKey(nextSerialNumber))
            {
                // Maybe enumerates zero or one Info, so a skipped serial writes nothing but still
                // advances the counter.
                foreach (Info info in dict[nextSerialNumber])
                {
                    if (info.fileInfo.IsDirectory)
                    {
                        AddDirectory(info.path, info.fileInfo, new LocationInZIP(info.offset));
                    }
                    else
                    {
                        // Only files get a serial entry; directories add none, so the serial file
                        // stays aligned with file records alone.
                        AddFile(info.path.FileName, info.fileInfo, new LocationInZIP(info.offset));
                        // serial number logic - Needed so that it is known which component ZIP archive
                        // to get the corresponding file from.
                        if (info.includeInBackup)
                        {
                            // file is in this zip archive, so its Serial is retained.
                            CatSerialWriter.Write(CurrentCatalogueIndex);
                        }
                        else
                        {
                            // File is in an older zip archive.  Get its actual index.
                            // It would be very odd if the following string wasn't in pathCatalogueDict...
                            string actualPathString = info.path.LogicalPath;
                            // Lookup is by the exact LogicalPath string, so a path that differs in
                            // form from the one stored by IncZipManager is treated as not found.
                            if (incZipManager.PathCatalogueDict.ContainsKey(actualPathString))
                            {
                                // the file was found in another zip archive
                                CatSerialWriter.Write(incZipManager.PathCatalogueDict[actualPathString]);
                            }
                            else
                            {
                                // The file wasn't found in any of the zip archives.
                                CatSerialWriter.Write((ushort)0);
                                // A zero serial marks a file present in the listing but absent
                                // from every archive; callers can read this list to report it.
                                filesNotFoundInMostRecentCatalogue.Add(info.path);
                            }
                        }
                    }
                }
                // remove key from dict and increment nextSerialNumber
                dict.Remove(nextSerialNumber);
                ++nextSerialNumber;

            }// end of while loop
        }

        public void SetBackupIsEncrypted(bool value)
        {
            fc.SetBackupIsEncrypted(value);
        }

        public void SetZipNumberOfThisDisk(UInt32 value)
        {
            fc.catalogueMetadata.ZipNumberOfThisDisk = value;
        }

        public void SetZipNumberOfDiskWithStartOfCentralDirectory(UInt32 value)
        {
            fc.catalogueMetadata.ZipNumberOfDiskWithStartOfCentralDirectory = value;
        }

        public void SetZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk(UInt64 value)
        {
            fc.catalogueMetadata.ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk = value;
        }

        public void SetZipTotalNumberOfEntriesInCentralDirectory(UInt64 value)
        {
            fc.catalogueMetadata.ZipTotalNumberOfEntriesInCentralDirectory = value;
        }

        public void SetZipSizeOfCentralDirectory(UInt64 value)
        {
            fc.catalogueMetadata.ZipSizeOfCentralDirectory = value;
        }

        public void SetZipOffsetOfStartOfCentralDirectory(UInt64 value)
        {
            fc.catalogueMetadata.ZipOffsetOfStartOfCentralDirectory = value;
        }

        public void SetZipZipFileCommentLength(UInt16 value)
        {
            fc.catalogueMetadata.ZipZipFileCommentLength = value;
        }

        public void SetZipSizeOfZip64EndOfCentralDirectoryRecord(UInt64 value)
        {
            fc.catalogueMetadata.ZipSizeOfZip64EndOfCentralDirectoryRecord = value;
        }

        public void SetZipVersionMadeBy(UInt16 value)
        {
            fc.catalogueMetadata.ZipVersionMadeBy = value;
        }

        public void SetZipVersionNeededToExtract(UInt16 value)
        {
            fc.catalogueMetadata.ZipVersionNeededToExtract = value;
        }

        private Path catalogueSerialRecordFullPath
        {
            get { return catalogueSerialRecordDirectory.Construct(new Path.Component("catserial.bin")); }
        }


        #region IDisposable Members

        /// <summary>
        /// The writer must be closed before the copy so that buffered serials reach the file. The
        /// temporary directory is removed even if the copy or disposal throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (CatSerialWriter != null)
                {
                    CatSerialWriter.Close();
                }
                fc.CopyFileToCatalogue(catalogueSerialRecordFullPath);
                incZipManager.Dispose(); 

                base.Dispose();
            }
            finally
            {
                // Deletion failures are ignored so they cannot hide an exception from the try
                // block.
                try { Directory.Delete(catalogueSerialRecordDirectory.LogicalPath, true); }
                catch { }
            }

        }
        #endregion
    }
}
