/*
 * Writes and reads zip archives, including Zip64 and AES-encrypted entries, on a single inner
 * stream. In zip mode, ZipFromStream appends a local header, raw deflate or stored data and a data
 * descriptor for each entry, and writes the matching central header into one temporary stream per
 * thread; FinishZip then appends those temp streams in thread order, then the Zip64 records when
 * needed, then the end record. In unzip mode the constructor finds the end records and copies the
 * central directory into temp stream 0. Extraction reads central headers from there, seeks the
 * inner stream to each local header, and inflates, decrypts and CRC-checks the data into a restore
 * path. The catalogue path maps local header offsets to central header positions, collects the
 * wanted items and extracts them in ascending archive offset, reporting progress and failures
 * through events.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System;
using System.Security.Principal;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using WelmeVio.Data;
using WelmeVio.Globalization;
using WelmeVio.Traverser;
using IO = System.IO;
using WelmeVio.Zip.Crypto;
using System.Linq;
using WelmeVio.Replicator;
using System.IO;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Restore;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue;
using Path = WelmeVio.Traverser.Path;
using FileInfo = System.IO.FileInfo;


namespace WelmeVio.Zip
{
    /// <summary>
    /// Implements ICancelManager by forwarding to a CancelManager. Dispose only calls Close, which
    /// closes the temp central directory streams but not the inner stream.
    /// </summary>
    public class ZipFile :IDisposable, ICancelManager
    {
        /// <summary>
        /// Message for the ZipException thrown when the CRC-32 computed over extracted bytes
        /// differs from the value in the central directory header.
        /// </summary>
        [LocalizedSetting]
        static string lsErrorCRC = "CRC check failed. Please try to restore this file again. Try different backup if error persists.";

        /// <summary>
        /// Holds cancellation state from registered cancellers; ExtractInOrder checks Cancelled
        /// before each item and sets CancelAcknowledged once it has stopped.
        /// </summary>
        private CancelManager cancelManager = new CancelManager();

        private bool Cancelled { get { return cancelManager.Cancelled; } }
        private bool CancelAcknowledged { set { cancelManager.CancelAcknowledged = value; } }

        /// <summary>
        /// Forwards to the shared CancelManager, so any registered canceller can stop
        /// ExtractInOrder between items.
        /// </summary>
        public void RegisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.RegisterCanceller(canceller);
        }
        public void UnregisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.UnregisterCanceller(canceller);
        }
        /// <summary>
        /// Set only by the constructor that takes an existing central directory file; it stops
        /// Close from deleting that file.
        /// </summary>
        private bool centralDirectoryIsProvided = false;
        /// <summary>
        /// Chooses between MemoryStreams and temp files for the central directory streams; Close
        /// deletes the files only when this is false.
        /// </summary>
        private bool useMemoryForTempCentralDirectory = false;
        /// <summary>
        /// Temp file names, one per thread, kept so ReadCentralDirectory can reopen slot 0 and
        /// Close can delete them.
        /// </summary>
        private string[] tmpFilenameCentralDirectory;
        /// <summary>
        /// Number of per-thread temp central directory streams, and so the range of the threadNum
        /// argument of ZipFromStream.
        /// </summary>
        private int totalThreads = 0;
        /// <summary>
        /// Set when the AES engine is started by the first encrypted extraction, so the engine
        /// starts once and Close shuts it down.
        /// </summary>
        private bool gladmanEngineCreatedForDecryption;
        /// <summary>
        /// Built by GenerateOffsetDictionary: the key is an entry's local header offset in the
        /// archive, the value holds a hash of its name and the position of its central header
        /// within temp stream 0.
        /// </summary>
        private SortedDictionary<ulong, OffsetDictItem> offsetDict;
        private LocalFileReplicator localFileReplicator;
        /// <summary>
        /// Set by CreateHardLinkErrorHandler when a hard link cannot be made; ExtractZipItem clears
        /// it before each attempt and extracts a full copy if it ends up set.
        /// </summary>
        private bool createHardLinkError = false;
        /// <summary>
        /// Items chosen by one UnzipUsingCatalogue call, keyed by local header offset so
        /// ExtractInOrder walks the archive front to back; null outside that call.
        /// </summary>
        private SortedDictionary<ulong, ZipOffsetAndPathPair> sortedOffsets = null;

        /// <summary>
        /// When true, extraction links an entry whose UniqueFileID was already restored to that
        /// first copy instead of writing the data again.
        /// </summary>
        private bool createHardLink;

        public bool CreateHardLink
        {
            get { return this.createHardLink; }
            set { this.createHardLink = value; }
        }


        /// <summary>
        /// ZipFromStream gives an item this encoding only when it differs from
        /// DefaultConstants.DefaultEncoding.
        /// </summary>
        public Encoding TextEncoding
        {
            get { return this.encoding; }
            set { encoding = value; }
        }
        private static readonly Encoding defaultEncoding = DefaultConstants.DefaultEncoding;
        private Encoding encoding = defaultEncoding;
        /// <summary>
        /// Read size for the source in compression and chunk size for copying the central
        /// directory; deflate output buffers are twice this.
        /// </summary>
        private readonly int ZLibBlockSize = 16 * 1024;   // 16 kBytes
        private bool forceZip64;

        /// <summary>
        /// Maps a UniqueFileID to the path its first entry was restored to during this object's
        /// life, so later entries with the same ID become hard links to it.
        /// </summary>
        private Dictionary<UniqueFileID, Path> dictHardLink =
            new Dictionary<UniqueFileID, Path>();

        /// <summary>
        /// Makes FinishZip write the Zip64 end record and locator even when no value reaches the
        /// classic limits.
        /// </summary>
        public bool ForceZip64
        {
            get { return this.forceZip64; }
            set { this.forceZip64 = value; }
        }

        /// <summary>
        /// The setter opens a fresh stream per thread each time it runs, so totalThreads and both
        /// arrays must be set first, as the first constructor does; file streams get new temp names
        /// and FileMode.Create.
        /// </summary>
        private bool UseMemoryForTempCentralDirectory
        {
            get { return this.useMemoryForTempCentralDirectory; }
            set
            {
                this.useMemoryForTempCentralDirectory = value;
                if (this.useMemoryForTempCentralDirectory)
                    for (int i = 0; i < this.totalThreads; i++)
                        TempCentralFileStream[i] = new MemoryStream();
                else
                    for (int i = 0; i < this.totalThreads; i++)
                    {
                        tmpFilenameCentralDirectory[i] = WelmeVio.Preferences.BasicPreferences.GetInstance().GetTempFileName("ZF01");
                        TempCentralFileStream[i] = new FileStream(
                            tmpFilenameCentralDirectory[i], FileMode.Create);
                    }
            }
        }

        /// <summary>
        /// True builds an archive; false makes the constructor read the end records and central
        /// directory, and makes SizeOfCentralDirectory return the stored value.
        /// </summary>
        private bool zipping = true;  // or unzip
        private Stream innerStream;

        /// <summary>
        /// The archive stream; its position moves with every entry written or read, as
        /// ExtractZipItem seeks to each local header.
        /// </summary>
        public Stream InnerStream
        {
            get { return this.innerStream; }
        }


        Stream memStreamCentralFile = new MemoryStream();

        private bool isEncrypted;

        /// <summary>
        /// In zip mode this makes each later ZipFromStream call write an AES entry; extraction uses
        /// each entry's own flag, while catalogue dry runs use this to skip the name hash check.
        /// </summary>
        public bool IsEncrypted
        {
            get { return this.isEncrypted; }
            set { isEncrypted = value; }
        }

        /// <summary>
        /// Used as the AES password both for encrypting new entries and for decrypting on
        /// extraction.
        /// </summary>
        private string password = "";

        public string Password
        {
            get { return this.password; }
            set { password = value; }
        }
        private Stream[] tempCentralFileStream;
        /// <summary>
        /// Index i belongs to thread i; in unzip mode only index 0 is used and holds the copied
        /// central directory.
        /// </summary>
        internal Stream[] TempCentralFileStream
        {
            get { return this.tempCentralFileStream; }
        }
        /// <summary>
        /// Dry-run filter in unzipUsingCatalogue: when set, files for which it returns false are
        /// left out of verification.
        /// </summary>
        public Func<Path, Boolean> ShouldVerifyFile = null;

        /// <summary>
        /// Opens the per-thread temp central directory streams before anything else uses them; in
        /// unzip mode it also loads the end records and central directory from the stream.
        /// </summary>
        public ZipFile(Stream stream, int totalThreads, bool zipping, bool useRAMforCentralDirectory)
            : this()
        {
            this.zipping = zipping;
            this.totalThreads = totalThreads;
            this.innerStream = stream;

            this.tmpFilenameCentralDirectory = new string[this.totalThreads];
            this.tempCentralFileStream = new Stream[this.totalThreads];

            // Must follow the array allocations above, since the setter fills
            // tempCentralFileStream and, for files, tmpFilenameCentralDirectory.
            this.UseMemoryForTempCentralDirectory = useRAMforCentralDirectory;

            this.CopyTimeStamps = true;
            this.DryRun = false;

            // LookForEndOfZipInfo sets offsetOfStartOfCentralDirectory and sizeOfCentralDirectory,
            // which ReadCentralDirectory needs, so the order of these two calls matters.
            if (!zipping)
            {
                LookForEndOfZipInfo(this.innerStream);
                ReadCentralDirectory(this.innerStream);
            }

            // Replaces the replicator made in the private constructor so that this one reports
            // hard link failures to CreateHardLinkErrorHandler.
            localFileReplicator = new LocalFileReplicator(new Options());
            localFileReplicator.CreateHardLinkError += this.CreateHardLinkErrorHandler;
        }

        public bool CopyTimeStamps { get; set; }
        /// <summary>
        /// In dry run, files are decompressed into a NullStream and checked, while directories,
        /// links, attributes and times are left alone. CopyTimeStamps, just above, governs
        /// directory times only, since file times are always set; the constructor that takes a
        /// central directory file leaves it false.
        /// </summary>
        public bool DryRun { get; set; }

        /// <summary>
        /// Separate from totalNumberOfEntriesInCentralDirectory, though ZipFromStream raises both
        /// by one per entry.
        /// </summary>
        private ulong totalNumberOfEntries;
        /// <summary>
        /// Absolute archive offset of the Zip64 end record; read from the locator when unzipping,
        /// set by FinishZip just before writing the record.
        /// </summary>
        private ulong zip64OffsetOfZip64EndOfCentralDirectoryRecord;

        #region Zip properties

        /// <summary>
        /// Record size excluding its 4-byte signature and this 8-byte field: 2+2+4+4+8+8+8+8 = 44
        /// bytes of fixed fields.
        /// </summary>
        public ulong sizeOfZip64EndOfCentralDirectoryRecord = 22 + 22;
        public uint totalNumberOfDisk = 0;
        public uint numberOfThisDisk = 0;					// 4 bytes
        public uint numberOfDiskWithStartOfCentralDirectory = 0;		// 4 bytes
        public ulong totalNumberOfEntriesInCentralDirectoryOnThisDisk;	// 2 bytes, 8 bytes for Zip64
        public ulong totalNumberOfEntriesInCentralDirectory;			// 2 bytes, 8 bytes for Zip64
        public ulong sizeOfCentralDirectory = 0;				// 4 bytes, 8 bytes for Zip64
        public ulong offsetOfStartOfCentralDirectory = 0;			// 4 bytes, 8 bytes for Zip64
        public ushort zipFileCommentLength = 0;					// 2 bytes
        /// <summary>
        /// Defaults written into the Zip64 end record; unzip mode overwrites them from the archive
        /// or from the parameters.
        /// </summary>
        public ushort versionMadeBy = ZipConstants.VersionMadeBy;
        public ushort versionNeededToExtract = ZipConstants.VersionNeededToExtract;

        /// <summary>
        /// Written by WriteEndOfCentralDirectory only when zipFileCommentLength is above zero.
        /// </summary>
        private byte[] zipFileComment;
        private bool zip64Format = false;
        #endregion

        /// <summary>
        /// Builds a ZipFile around a central directory already stored in a file, with the end
        /// record values taken from para instead of from the archive; only one thread slot is used.
        /// </summary>
        public ZipFile(Stream stream, bool zipping, string centralDirectoryFilename, ZipFileParameters para)
        {
            centralDirectoryIsProvided = true;
            this.zipping = zipping;
            this.totalThreads = 1;
            this.innerStream = stream;
            this.tempCentralFileStream = new Stream[1];
            // FileMode.Open requires the file to exist; its contents serve as temp stream 0 for
            // all header scans.
            this.tempCentralFileStream[0] = new FileStream(centralDirectoryFilename, FileMode.Open);

            this.tmpFilenameCentralDirectory = new string[1];
            this.tmpFilenameCentralDirectory[0] = centralDirectoryFilename;

            numberOfDiskWithStartOfCentralDirectory = para.ZipNumberOfDiskWithStartOfCentralDirectory;
            numberOfThisDisk = para.ZipNumberOfThisDisk;
            offsetOfStartOfCentralDirectory = para.ZipOffsetOfStartOfCentralDirectory;
            sizeOfCentralDirectory = para.ZipSizeOfCentralDirectory;
            sizeOfZip64EndOfCentralDirectoryRecord = para.ZipSizeOfZip64EndOfCentralDirectoryRecord;
            totalNumberOfEntries = para.ZipTotalNumberOfEntriesInCentralDirectory;
            totalNumberOfEntriesInCentralDirectory = para.ZipTotalNumberOfEntriesInCentralDirectory;
            totalNumberOfEntriesInCentralDirectoryOnThisDisk = para.ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk;

            versionMadeBy = para.ZipVersionMadeBy;
            versionNeededToExtract = para.ZipVersionNeededToExtract;
            zipFileCommentLength = para.ZipZipFileCommentLength;

            this.localFileReplicator = new LocalFileReplicator(new Options());
            localFileReplicator.CreateHardLinkError += this.CreateHardLinkErrorHandler;

            this.DryRun = false;
        }


        /// <summary>
        /// Runs first in the stream constructor; the counts it resets are the ones ZipFromStream
        /// increments.
        /// </summary>
        private ZipFile()
        {
            this.TotalNumberOfEntries = 0;
            totalNumberOfEntriesInCentralDirectoryOnThisDisk = 0;
            totalNumberOfEntriesInCentralDirectory = 0;
            sizeOfCentralDirectory = 0;

            this.localFileReplicator = new LocalFileReplicator(new Options());
        }

        #region Zip properties access
        public bool InZipMode
        {
            get { return this.zipping; }
        }

        public ulong TotalNumberOfEntries
        {
            get { return this.totalNumberOfEntries; }
            internal set { this.totalNumberOfEntries = value; }
        }

        /// <summary>
        /// Set by CheckZip64 and ReadEndOfCentralDirectory; LookForEndOfZipInfo reads it to decide
        /// whether to look for the Zip64 records.
        /// </summary>
        public bool Zip64Format
        {
            get { return this.zip64Format; }
            internal set { this.zip64Format = value; }
        }
        #endregion

        /// <summary>
        /// In zip mode the size is the sum of all temp stream lengths, e.g. two threads holding
        /// 3000 and 4500 bytes give 7500; in unzip mode it is the value read from the end records
        /// or the parameters.
        /// </summary>
        public ulong SizeOfCentralDirectory
        {
            get
            {
                if (this.InZipMode)
                {
                    sizeOfCentralDirectory = 0;
                    for (int i = 0; i < this.totalThreads; i++)
                        sizeOfCentralDirectory += (ulong)this.TempCentralFileStream[i].Length;
                }
                return sizeOfCentralDirectory;
            }
        }

        /// <summary>
        /// Scans central headers from temp stream 0's current position and returns true at the
        /// first non-directory entry marked encrypted; the finally block restores the position so
        /// later scans are unaffected.
        /// </summary>
        public bool CheckIsArchiveEncrypted()
        {
            if (this.InZipMode)
                throw new Exception("CheckIsArchiveEncrypted() should be used in Unzip mode");

            bool encrypted = false;

            if (this.TempCentralFileStream[0] != null)
            {
                long savePosition = this.TempCentralFileStream[0].Position;

                ZipItemInfo itemInfo = new ZipItemInfo();

                try
                {
                    while (HeaderSignature.ScanSignature(HeaderSignature.CentralFile, this.TempCentralFileStream[0]))
                    {
                        itemInfo.ReadCentralFileHeader(this.TempCentralFileStream[0]);

                        if (!itemInfo.IsDirectory && itemInfo.IsEncrypted)
                        {
                            encrypted = true;
                            break;
                        }
                    }
                }
                finally
                {
                    this.TempCentralFileStream[0].Seek(savePosition, SeekOrigin.Begin);
                }
            }
            return encrypted;
        }

        public bool CheckZip64()
        {
            // The comparisons use >= because a field holding its maximum 16-bit or 32-bit value
            // tells readers to use the Zip64 record; exactly 65535 entries already needs Zip64.
            // SizeOfCentralDirectory is read through the property, so in zip mode it sums the temp
            // streams.
            if (numberOfThisDisk >= UInt16.MaxValue ||
                numberOfDiskWithStartOfCentralDirectory >= UInt16.MaxValue ||
                totalNumberOfEntriesInCentralDirectoryOnThisDisk >= UInt16.MaxValue ||
                totalNumberOfEntriesInCentralDirectory >= UInt16.MaxValue ||
                SizeOfCentralDirectory >= UInt32.MaxValue ||
                offsetOfStartOfCentralDirectory >= UInt32.MaxValue)
                this.Zip64Format = true;
            else
                this.Zip64Format = false;

            return this.Zip64Format;
        }


        /// <summary>
        /// Finds the end of central directory record by scanning a tail window of the stream and
        /// loads its fields. For Zip64 it then follows the locator to the Zip64 end record, whose
        /// values replace the counts, size and offset. An offset or size not smaller than the
        /// stream length is rejected.
        /// </summary>
        public void LookForEndOfZipInfo(Stream stream)
        {

            long streamLength = stream.Length;
            // The first pass covers the last 2048 bytes, or the whole stream if it is shorter.
            long lengthToCheck = Math.Min(2048, streamLength);

            while (true)
            {

                stream.Position = streamLength - lengthToCheck;
                // A hit leaves the stream just past the signature, where ReadEndOfCentralDirectory
                // starts reading; that position is kept in lengthToCheck for the locator search
                // below.
                if (HeaderSignature.ScanSignature(HeaderSignature.EndOfCentralDirectoryRecord, stream))
                {
                    lengthToCheck = stream.Position;
                    ReadEndOfCentralDirectory(stream);

                    if (offsetOfStartOfCentralDirectory >= (ulong)streamLength || sizeOfCentralDirectory >= (ulong)streamLength)
                        throw new EndOfCentralDirectoryNotFoundException(
                            String.Format("Zip: End of Central Directory is invalid. {0}:{1}:{2}",
                                                                        streamLength,
                                                                        offsetOfStartOfCentralDirectory,
                                                                        sizeOfCentralDirectory));
                    break;
                }

                // A failed second pass, or a first pass that already covered the whole stream,
                // ends the search. 22 + 65535 is the largest end record: 22 fixed bytes plus a
                // comment of at most 65535 bytes.
                if (lengthToCheck == 22 + UInt16.MaxValue || lengthToCheck >= streamLength)
                    throw new EndOfCentralDirectoryNotFoundException(
                        "Zip: End of Central Directory not found.");

                // Widens once to the largest possible end record; e.g. a 100000-byte stream is
                // searched over its last 65557 bytes.
                lengthToCheck = Math.Min(22 + UInt16.MaxValue, streamLength);

            }

            // Zip64Format was set by ReadEndOfCentralDirectory if any field held its maximum
            // value.
            if (this.Zip64Format)
            {

                // locator size plus the signature of the end of central directory record
                lengthToCheck -= 24;
                // Negative when the end record lies less than 24 bytes from the start of the
                // stream, which leaves no room for a locator.
                if (lengthToCheck < 0)
                    throw new Zip64EndOfCentralDirectoryLocatorNotFoundException(
                        "Zip64: End of Central Directory Locator not found.");
                stream.Position = lengthToCheck;

                if (HeaderSignature.ScanSignature(HeaderSignature.Zip64EndOfCentralDirectoryLocator, stream))
                {
                    ReadZip64EndOfCentralDirectoryLocator(stream);
                }
                else
                    throw new Zip64EndOfCentralDirectoryLocatorNotFoundException(
                        "Zip64: End of Central Directory Locator not found.");

                if (zip64OffsetOfZip64EndOfCentralDirectoryRecord >= (ulong)streamLength)
                    throw new Zip64EndOfCentralDirectoryNotFoundException(
                        string.Format("Zip64: End of Central Directory is invalid. {0}:{1}",
                                                                        streamLength,
                                                                        zip64OffsetOfZip64EndOfCentralDirectoryRecord));

                // The locator gives the absolute offset of the Zip64 record; the values read there
                // replace the 16-bit and 32-bit ones read earlier.
                stream.Position = (long)zip64OffsetOfZip64EndOfCentralDirectoryRecord;

                if (HeaderSignature.ScanSignature(HeaderSignature.Zip64EndOfCentralDirectoryRecord, stream))
                {
                    ReadZip64EndOfCentralDirectoryRecord(stream);
                }
                else
                    throw new Zip64EndOfCentralDirectoryNotFoundException(
                        "Zip: The Zip64 End of Central Directory Record is not found.");


                // The same bounds as for the classic record are applied to the Zip64 values.
                if (offsetOfStartOfCentralDirectory >= (ulong)streamLength || sizeOfCentralDirectory >= (ulong)streamLength)
                    throw new Zip64EndOfCentralDirectoryNotFoundException(
                        String.Format("Zip64: End of Central Directory is invalid. {0}:{1}:{2}",
                                                                        streamLength,
                                                                        offsetOfStartOfCentralDirectory,
                                                                        sizeOfCentralDirectory));
            }
        }

        /// <summary>
        /// Copies the central directory from the archive into temp stream 0 in ZLibBlockSize
        /// chunks, cutting the last one short: 40000 bytes arrive as 16384, 16384 and 7232.
        /// Afterwards a memory stream is rewound, and a temp file is closed and reopened, so the
        /// header scans start at position 0.
        /// </summary>
        public void ReadCentralDirectory(Stream zipStream)
        {
            if (this.TempCentralFileStream[0] == null)
                throw new CentralDirectoryException("Temporary central directory stream is not defined.");

            if (!this.TempCentralFileStream[0].CanWrite)
                throw new CentralDirectoryException("The temporary central directory stream is not writable.");

            // In unzip mode the property returns the field read from the end records, so an
            // archive whose central directory is empty is rejected here.
            if (this.SizeOfCentralDirectory == 0)
                throw new CentralDirectoryException("Size of Central Directory is zero.");

            if (offsetOfStartOfCentralDirectory == 0)
                throw new CentralDirectoryException("The central directory offset is zero.");

            zipStream.Seek((long)offsetOfStartOfCentralDirectory, SeekOrigin.Begin);

            int blockSize = ZLibBlockSize;
            byte[] blockBuffer = new byte[blockSize];
            int readCount;
            ulong totalRead = 0;
            while (totalRead < SizeOfCentralDirectory)
            {
                if ((ulong)(blockSize + (long)totalRead) > SizeOfCentralDirectory)
                    blockSize = (int)(SizeOfCentralDirectory - totalRead);
                readCount = zipStream.Read(blockBuffer, 0, blockSize);
                this.TempCentralFileStream[0].Write(blockBuffer, 0, readCount);
                totalRead += (ulong)readCount;
            }

            if (this.UseMemoryForTempCentralDirectory == true)
                this.TempCentralFileStream[0].Seek(0, SeekOrigin.Begin);
            else
            {
                this.TempCentralFileStream[0].Close();
                this.TempCentralFileStream[0] = new FileStream(
                    this.tmpFilenameCentralDirectory[0], FileMode.Open);
            }

        }

        /// <summary>
        /// Writes the 20-byte Zip64 locator: signature, disk number, offset of the Zip64 end record
        /// and total disk count. Returns the bytes written, 4+4+8+4 = 20.
        /// </summary>
        public int WriteZip64EndOfCentralDirectoryLocator(Stream stream)
        {
            long locatorStart = stream.Position;

            stream.Write(HeaderSignature.Zip64EndOfCentralDirectoryLocator, 0, 4);
            stream.Write(BitConverter.GetBytes(numberOfDiskWithStartOfCentralDirectory), 0, 4);
            stream.Write(BitConverter.GetBytes(zip64OffsetOfZip64EndOfCentralDirectoryRecord), 0, 8);
            stream.Write(BitConverter.GetBytes(totalNumberOfDisk), 0, 4);
            return (int)(stream.Position - locatorStart);
        }

        /// <summary>
        /// Reads the locator fields in the same order WriteZip64EndOfCentralDirectoryLocator writes
        /// them, starting after the signature the caller's scan consumed.
        /// </summary>
        public void ReadZip64EndOfCentralDirectoryLocator(Stream stream)
        {
            byte[] intBytes = new byte[4];
            byte[] uintBytes = new byte[8];

            stream.Read(intBytes, 0, 4);
            numberOfDiskWithStartOfCentralDirectory = BitConverter.ToUInt32(intBytes, 0);
            stream.Read(uintBytes, 0, 8);
            zip64OffsetOfZip64EndOfCentralDirectoryRecord = BitConverter.ToUInt64(uintBytes, 0);
            stream.Read(intBytes, 0, 4);
            totalNumberOfDisk = BitConverter.ToUInt32(intBytes, 0);
        }

        /// <summary>
        /// Writes the Zip64 end record with 64-bit counts, size and offset. With the default size
        /// field of 44, the record is 44 plus 12 bytes of signature and size field, so it returns
        /// 56.
        /// </summary>
        public int WriteZip64EndOfCentralDirectoryRecord(Stream stream)
        {
            long recordStart = stream.Position;

            stream.Write(HeaderSignature.Zip64EndOfCentralDirectoryRecord, 0, 4);
            stream.Write(BitConverter.GetBytes(sizeOfZip64EndOfCentralDirectoryRecord), 0, 8);
            stream.Write(BitConverter.GetBytes(versionMadeBy), 0, 2);
            stream.Write(BitConverter.GetBytes(versionNeededToExtract), 0, 2);
            stream.Write(BitConverter.GetBytes(numberOfThisDisk), 0, 4);
            stream.Write(BitConverter.GetBytes(numberOfDiskWithStartOfCentralDirectory), 0, 4);
            stream.Write(BitConverter.GetBytes(totalNumberOfEntriesInCentralDirectoryOnThisDisk), 0, 8);
            stream.Write(BitConverter.GetBytes(totalNumberOfEntriesInCentralDirectory), 0, 8);
            stream.Write(BitConverter.GetBytes(SizeOfCentralDirectory), 0, 8);
            stream.Write(BitConverter.GetBytes(offsetOfStartOfCentralDirectory), 0, 8);

            return (int)(stream.Position - recordStart);
        }

        /// <summary>
        /// Mirrors WriteZip64EndOfCentralDirectoryRecord field by field from just after the
        /// signature; only the fixed fields are read.
        /// </summary>
        public void ReadZip64EndOfCentralDirectoryRecord(Stream stream)
        {
            byte[] shortBytes = new byte[2];
            byte[] intBytes = new byte[4];
            byte[] uintBytes = new byte[8];

            stream.Read(uintBytes, 0, 8);
            sizeOfZip64EndOfCentralDirectoryRecord = BitConverter.ToUInt64(uintBytes, 0);
            stream.Read(shortBytes, 0, 2);
            versionMadeBy = BitConverter.ToUInt16(shortBytes, 0);
            stream.Read(shortBytes, 0, 2);
            versionNeededToExtract = BitConverter.ToUInt16(shortBytes, 0);
            stream.Read(intBytes, 0, 4);
            numberOfThisDisk = BitConverter.ToUInt32(intBytes, 0);
            stream.Read(intBytes, 0, 4);
            numberOfDiskWithStartOfCentralDirectory = BitConverter.ToUInt32(intBytes, 0);
            stream.Read(uintBytes, 0, 8);
            totalNumberOfEntriesInCentralDirectoryOnThisDisk = BitConverter.ToUInt64(uintBytes, 0);
            stream.Read(uintBytes, 0, 8);
            totalNumberOfEntriesInCentralDirectory = BitConverter.ToUInt64(uintBytes, 0);
            stream.Read(uintBytes, 0, 8);
            sizeOfCentralDirectory = BitConverter.ToUInt64(uintBytes, 0);
            stream.Read(uintBytes, 0, 8);
            offsetOfStartOfCentralDirectory = BitConverter.ToUInt64(uintBytes, 0);
        }

        /// <summary>
        /// Zips one file from disk at thread slot 0. The name in the zip is the path without its
        /// volume root, with backslashes turned into forward slashes, e.g. Docs\a.txt becomes
        /// Docs/a.txt.
        /// </summary>
        public void AddFile(Path sourcePath, ZLibCompressionLevel compressionLevel)
        {

            string path_in_zip = sourcePath.PathWithoutVolumeRoot.ToString().Replace("\\", "/");
            FileInfo fileInfo = new FileInfo(sourcePath.LogicalPath);
            // FileShare.ReadWrite allows reading a file that is held open for writing elsewhere.
            Stream sourceStream = new FileStream(sourcePath.LogicalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            this.ZipFromStream(path_in_zip, sourceStream, compressionLevel, threadNum: 0, fileInfo: fileInfo);
            sourceStream.Close();
        }

        // This method zips one file read from a stream

        public void ZipFromStream(
                                    //source file data is read from sourceStream,
                                    string pathInZip,
                                    Stream sourceStream,
                                    ZLibCompressionLevel compressionLevel,
                                    //each thread writes each separate own stream for headers,
                                    int threadNum,
                                    FileInfo fileInfo
                                )
        {

            // Both stay null unless encryption is on. basePassword supplies the salt and
            // verification bytes, and encryptionStreamMAC encrypts whatever is written through it
            // into innerStream while computing the authentication code.
            WinZipAesCrypto basePassword = null;
            Stream encryptionStreamMAC = null;

            ZipItemInfo itemInfo = new ZipItemInfo();
            // Only the bytes from the stream's current position onward are counted and zipped.
            itemInfo.UncompressedSize = (ulong)(sourceStream.Length - sourceStream.Position);
            itemInfo.CompressionLevel = compressionLevel;

            itemInfo.OriginalPath = WelmeVio.Traverser.Path.FromString(fileInfo.FullName);
            // Size and times come from the FileInfo argument, independent of how much of the
            // stream is read.
            itemInfo.FileInfo = new WelmeVio.Traverser.FileInfo((ulong)fileInfo.Length, fileInfo.LastWriteTime, fileInfo.CreationTime, 0, WelmeVio.Traverser.FileAttributesEx.CanRead);
            itemInfo.file_name = pathInZip;
            // The modification time is also stored in MS-DOS time and date form for the headers.
            Utilities.SysDateTimeToMSDOSDate(fileInfo.LastWriteTime, ref itemInfo.last_mod_file_time, ref itemInfo.last_mod_file_date);

            // Sizes and CRC are not known when the local header is written, so they follow the
            // data in a data descriptor.
            itemInfo.HasDataDescriptor = true;

            if (TextEncoding != defaultEncoding)
                itemInfo.TextEncoding = this.TextEncoding;

            if (this.IsEncrypted)
            {
                itemInfo.IsEncrypted = true;
                basePassword = WinZipAesCrypto.Generate(this.Password, 256);
                encryptionStreamMAC = new WinZipAesCipherStream(this.innerStream, basePassword, CryptoMode.Encrypt);
            }
            else
                itemInfo.IsEncrypted = false;

            // Recorded before the local header is written; the central header carries it, and
            // extraction and GenerateOffsetDictionary locate entries by it.
            itemInfo.OffsetLocalFileHeader = (ulong)this.innerStream.Position;

            // Each threadNum has its own deflate state, started here and ended after the loop; the
            // same index also chooses the temp central directory stream at the end.
            if (compressionLevel != ZLibCompressionLevel.Z_NO_COMPRESSION)
                ZLibWin32.InitDeflateState(threadNum, (int)compressionLevel);

            // Called before the header is written so the local header can carry Zip64 fields if
            // the uncompressed size already needs them; it runs again after the data, once the
            // compressed size is known.
            itemInfo.CheckZip64();


            int blockSize = ZLibBlockSize;
            // The output buffer is twice the input block, so one deflate call has room even when
            // the data grows instead of shrinking.
            uint outBlockSize = (uint)blockSize * 2;

            byte[] inBuffer = new byte[blockSize];
            byte[] outBuffer = new byte[outBlockSize];

            int readCount;
            uint outCount;

            // The CRC-32 covers the uncompressed input, which is what extraction recomputes and
            // compares.
            Crc32 crc32Sum = new Crc32();

            // Write the local file header.
            itemInfo.WriteLocalFileHeader(this.innerStream);

            // If encrypted, write the salt and the 2-byte password verification value
            // in the the output stream we'll compress and encrypt data
            // into before sending it to the target stream.
            if (this.IsEncrypted)
            {
                // Salt and verification value go straight to innerStream, unencrypted, ahead of
                // the data; extraction reads back 16 and 2 bytes in the same order.
                this.innerStream.Write(basePassword.Salt, 0, basePassword.Salt.Length);
                this.innerStream.Write(basePassword.GeneratedPV, 0, basePassword.GeneratedPV.Length);
            }

            // compresss and write with zlibwrapper

            // local header is written
            // now compress the data in chunks - cannot us DeflateBuffer method, since path + file is already written
            // thus use only DeflateBlock
            bool headerNotWritten = true;
            bool lastBlock;
            // While headerNotWritten is true, the next deflate output still begins with the 2-byte
            // zlib header. That header must be dropped so that only raw deflate data is stored,
            // the form that Inflater(true) reads back.
            while ((readCount = sourceStream.Read(inBuffer, 0, this.ZLibBlockSize)) > 0)
            {
                
                // The CRC counts every byte read, before compression or encryption.
                crc32Sum.Update(new ArraySegment<byte>(inBuffer, 0, readCount));

                int writeCount;
                // A short read or reaching the end of the source marks the final block, so a
                // source whose length is an exact multiple of the block size also gets Z_FINISH.
                lastBlock = (readCount < this.ZLibBlockSize) || (sourceStream.Position >= sourceStream.Length);

                // Stored entries copy the input unchanged, so CompressedSize grows by exactly
                // readCount.
                if (compressionLevel == ZLibCompressionLevel.Z_NO_COMPRESSION)
                {
                    writeCount = readCount;

                    if (this.IsEncrypted)
                        encryptionStreamMAC.Write(inBuffer, 0, writeCount);
                    else
                        innerStream.Write(inBuffer, 0, writeCount);

                    headerNotWritten = false;
                    itemInfo.CompressedSize += (ulong)writeCount;
                }
                else
                {
                    // Reset before each call, because DeflateBlock takes outCount as the buffer
                    // capacity and returns the number of bytes produced in it.
                    outCount = outBlockSize;
                    ZLibWin32.DeflateBlock(outBuffer, ref outCount, inBuffer, (uint)readCount,
                        lastBlock ? (int)ZLibFlush.Z_FINISH : (int)ZLibFlush.Z_NO_FLUSH, threadNum);

                    // The branches trim the zlib framing: the first chunk loses the 2-byte header,
                    // the final chunk loses the 4-byte Adler-32 trailer, and a one-chunk entry
                    // loses both. For example, output of 3000 bytes for a file of one block writes
                    // 2994 bytes from offset 2.
                    if (headerNotWritten && !lastBlock)
                    {
                        writeCount = (int)outCount - 2;
                        if (this.IsEncrypted)
                            encryptionStreamMAC.Write(outBuffer, 2, writeCount);
                        else
                            innerStream.Write(outBuffer, 2, writeCount);
                        headerNotWritten = false;
                        itemInfo.CompressedSize += (ulong)writeCount;
                    }
                    else if (headerNotWritten && lastBlock)
                    {
                        // Header and trailer together are 2 + 4 = 6 bytes.
                        writeCount = (int)outCount - 6;
                        if (this.IsEncrypted)
                            encryptionStreamMAC.Write(outBuffer, 2, writeCount);
                        else
                            innerStream.Write(outBuffer, 2, writeCount);
                        itemInfo.CompressedSize += (ulong)writeCount;
                    }
                    else if (lastBlock)
                    {
                        writeCount = (int)outCount - 4;
                        if (this.IsEncrypted)
                            encryptionStreamMAC.Write(outBuffer, 0, writeCount);
                        else
                            innerStream.Write(outBuffer, 0, writeCount);
                        itemInfo.CompressedSize += (ulong)writeCount;
                    }
                    else
                    {
                        // A middle chunk is written whole; deflate may hold input back, so it can
                        // be short or empty.
                        writeCount = (int)outCount;
                        if (this.IsEncrypted)
                            encryptionStreamMAC.Write(outBuffer, 0, writeCount);
                        else
                            innerStream.Write(outBuffer, 0, writeCount);
                        itemInfo.CompressedSize += (ulong)writeCount;
                    }
                }
            }

            // end of compression routine

            if (compressionLevel != ZLibCompressionLevel.Z_NO_COMPRESSION)
            {
                // Frees the per-thread deflate state set up by InitDeflateState.
                ZLibWin32.DeflateEnd(threadNum);
            }

            if (this.IsEncrypted)
            {
                // The integritySuite hash has to be before the auth code, and the 
                // auth data itself is not included in the hash. We can't just call
                // "integritySuite.ComputeHash" at the end, since that would hash the auth data as well.
                encryptionStreamMAC.Close();
                // The 10-byte authentication code goes after the encrypted data, outside the
                // cipher stream. The 28 added to CompressedSize covers it plus the 16-byte salt
                // and 2-byte verification value written earlier, matching what extraction
                // subtracts.
                this.innerStream.Write(((WinZipAesCipherStream)encryptionStreamMAC).FinalAuthentication, 0, 10);
                itemInfo.CompressedSize += 28;
            }

            // crc32 on decompressed data
            itemInfo.crc_32 = (uint)crc32Sum.Value;

            // finalize the item header - write CRC and update sizes
            // file name and extra fields are unchanged
            itemInfo.CheckZip64();


            // Set at the start of this method, so the CRC and final sizes are written after the
            // data here.
            if (itemInfo.HasDataDescriptor)
                itemInfo.WriteDataDescriptor(this.innerStream);

            // The central directory counts feed CheckZip64 and the end records that FinishZip
            // writes.
            this.TotalNumberOfEntries++;
            totalNumberOfEntriesInCentralDirectory++;
            totalNumberOfEntriesInCentralDirectoryOnThisDisk++;

            // prepare file header (CFH) and store to memory stream
            itemInfo.WriteCentralFileHeader(this.TempCentralFileStream[threadNum]);

        }

        /// <summary>
        /// Writes the classic end record, clamping each value to its field's maximum; a clamped
        /// field, such as 70000 entries written as 65535, points readers to the Zip64 record.
        /// Returns the bytes written: 22 without a comment.
        /// </summary>
        public int WriteEndOfCentralDirectory(Stream stream)
        {
            long locatorStart64 = stream.Position;

            stream.Write(HeaderSignature.EndOfCentralDirectoryRecord, 0, 4);
            stream.Write(BitConverter.GetBytes(this.numberOfThisDisk >= UInt16.MaxValue ? UInt16.MaxValue : (ushort)this.numberOfThisDisk), 0, 2);
            stream.Write(BitConverter.GetBytes(this.numberOfDiskWithStartOfCentralDirectory >= UInt16.MaxValue ? UInt16.MaxValue : (ushort)this.numberOfDiskWithStartOfCentralDirectory), 0, 2);
            stream.Write(BitConverter.GetBytes(this.totalNumberOfEntriesInCentralDirectoryOnThisDisk >= UInt16.MaxValue ? UInt16.MaxValue : (ushort)this.totalNumberOfEntriesInCentralDirectoryOnThisDisk), 0, 2);
            stream.Write(BitConverter.GetBytes(this.totalNumberOfEntriesInCentralDirectory >= UInt16.MaxValue ? UInt16.MaxValue : (ushort)this.totalNumberOfEntriesInCentralDirectory), 0, 2);
            stream.Write(BitConverter.GetBytes(this.SizeOfCentralDirectory >= UInt32.MaxValue ? UInt32.MaxValue : (uint)this.SizeOfCentralDirectory), 0, 4);
            stream.Write(BitConverter.GetBytes(this.offsetOfStartOfCentralDirectory >= UInt32.MaxValue ? UInt32.MaxValue : (uint)this.offsetOfStartOfCentralDirectory), 0, 4);
            stream.Write(BitConverter.GetBytes(this.zipFileCommentLength), 0, 2);
            if (this.zipFileCommentLength > 0)
                stream.Write(this.zipFileComment, 0, this.zipFileCommentLength);

            return (int)(stream.Position - locatorStart64);
        }

        /// <summary>
        /// Reads the fields that follow the signature. Any field found at its maximum value
        /// switches Zip64Format on, which makes LookForEndOfZipInfo go on to the Zip64 locator.
        /// </summary>
        public void ReadEndOfCentralDirectory(Stream stream)
        {
            byte[] shortBytes = new byte[2];
            byte[] intBytes = new byte[4];

            stream.Read(shortBytes, 0, 2);
            numberOfThisDisk = BitConverter.ToUInt16(shortBytes, 0);
            if (numberOfThisDisk == UInt16.MaxValue)
                this.Zip64Format = true;
            stream.Read(shortBytes, 0, 2);
            numberOfDiskWithStartOfCentralDirectory = BitConverter.ToUInt16(shortBytes, 0);
            if (numberOfDiskWithStartOfCentralDirectory == UInt16.MaxValue)
                this.Zip64Format = true;
            stream.Read(shortBytes, 0, 2);
            totalNumberOfEntriesInCentralDirectoryOnThisDisk = BitConverter.ToUInt16(shortBytes, 0);
            if (totalNumberOfEntriesInCentralDirectoryOnThisDisk == UInt16.MaxValue)
                this.Zip64Format = true;
            stream.Read(shortBytes, 0, 2);
            totalNumberOfEntriesInCentralDirectory = BitConverter.ToUInt16(shortBytes, 0);
            if (totalNumberOfEntriesInCentralDirectory == UInt16.MaxValue)
                this.Zip64Format = true;
            stream.Read(intBytes, 0, 4);
            sizeOfCentralDirectory = BitConverter.ToUInt32(intBytes, 0);
            if (sizeOfCentralDirectory == UInt32.MaxValue)
                this.Zip64Format = true;
            stream.Read(intBytes, 0, 4);
            offsetOfStartOfCentralDirectory = BitConverter.ToUInt32(intBytes, 0);
            if (offsetOfStartOfCentralDirectory == UInt32.MaxValue)
                this.Zip64Format = true;
            stream.Read(shortBytes, 0, 2);
            zipFileCommentLength = BitConverter.ToUInt16(shortBytes, 0);
        }

        public void FinishZip()
        {
            // here must check again if zip64. Since during the operation if one file is to big,
            // the central directory to big, or the file count > UInt16.Max, the Zip64 will become true
            // and will tell the WriteEndOfCentralDirectoryReccord() to add the zip64 info.
            // if we get Zip64 at the end, we dont know any more if while regular zipping it was in zip64
            // format, and since we don't move data arround to write any zip64 EOCDR and locator, we force
            // the zip64Format to false and set it only if necessary as follows.

            this.offsetOfStartOfCentralDirectory = (ulong)innerStream.Position;
            // Must follow setting the offset, because CheckZip64 tests
            // offsetOfStartOfCentralDirectory as well as the summed temp stream sizes.
            this.CheckZip64();
            // Thread streams are copied in index order, so the central directory groups entries by
            // thread rather than by the order their data was written.
            for (int i = 0; i < this.totalThreads; i++)
            {
                this.TempCentralFileStream[i].Seek(0, SeekOrigin.Begin);
                Utilities.StreamCopy(this.TempCentralFileStream[i], this.innerStream, (int)this.TempCentralFileStream[i].Length);
            }

            if (this.Zip64Format || this.ForceZip64)
            {
                // Taken before the record is written so that the locator written next points at
                // its start.
                this.zip64OffsetOfZip64EndOfCentralDirectoryRecord = (ulong)innerStream.Position;

                this.WriteZip64EndOfCentralDirectoryRecord(innerStream);
                this.WriteZip64EndOfCentralDirectoryLocator(innerStream);
            }
            // The classic end record is always written last, after the Zip64 pair when there is
            // one.
            this.WriteEndOfCentralDirectory(innerStream);
        }

        

        /// <summary>
        /// Restores one entry for each restore action ExtractInfo gives, returns the last restore
        /// path and sets fileSize to the bytes produced. Directories are created, with NTFS data,
        /// times and ownership where asked. Files are decrypted and inflated as needed and
        /// CRC-checked, or linked to an earlier copy with the same file ID. In dry run the same
        /// reads and checks run, but output goes to a NullStream and nothing is created.
        /// </summary>
        public Path ExtractZipItem(ZipItemInfo zipItemInfo, ExtractInfo extractInfo, out ulong fileSize)
        {
            fileSize = 0;

            Path restorePath = Path.Empty;

            foreach (RestoreAction restoreAction in extractInfo.GetRestoreAction(zipItemInfo))
            {

                // Data is written to this temporary restore path; the existence and date checks
                // below look at restoreAction.RestorePath instead.
                restorePath = extractInfo.GetTempRestorePath(restoreAction);

                // Raised once per restore action; ExtractInOrder raises the same events before
                // calling in, so handlers may see them more than once per item.
                if(zipItemInfo.IsDirectory)
                   OnEnterDirectory(restorePath);

                else
                   OnStartUnzipFile(restorePath);

                // check file + overwrite mode
                // try to open source file for reading
                // if all neeeded properties are met:
                // create dirs
                // else error
                // A skipped item gives back no path, as one with no restore action: nothing was restored.
                if (!(extractInfo.OverwriteExisting || extractInfo.UpdateOnly) || restoreAction.RestoreIfNotThere)
                {
                    if (FilesystemTraverser.FileOrDirectoryExists(restoreAction.RestorePath))
                        return Path.Empty;
                }

                // Update-only keeps a newer file: if any file found at the restore path is newer
                // than the archived modification time, the entry is skipped.
                if (extractInfo.UpdateOnly)
                {
                    foreach (WelmeVio.Traverser.FileInfo fi in WelmeVio.Traverser.FileInfo.MaybeFromPath(restoreAction.RestorePath))
                    {
                        if (zipItemInfo.FileInfo.ModificationTime < fi.ModificationTime)
                            return Path.Empty;
                    }
                }

                // OffsetLocalFileHeader comes from the central header. The local header is read
                // for its extra fields (NTFS data, hard link ID), while sizes, CRC and flags still
                // come from zipItemInfo.
                InnerStream.Seek((long)zipItemInfo.OffsetLocalFileHeader, SeekOrigin.Begin);

                ZipItemInfo localHeaderItemInfo = new ZipItemInfo();
                if (HeaderSignature.ReadVerifyHeaderSignature(HeaderSignature.LocalFile, InnerStream))
                {
                    localHeaderItemInfo.ReadLocalFileHeader(InnerStream);
                    // Since the extra bytes should be the same as the one read in reading the central directory,
                    // it is not necessary to update the extra fields.
                    localHeaderItemInfo.Zip64Format = zipItemInfo.Zip64Format;
                }
                else
                {
                    throw new LocalFileHeaderNotFoundException(
                        "Local file header not found. File = " +
                        zipItemInfo.file_name +
                        " at offset " +
                        zipItemInfo.OffsetLocalFileHeader + ".");
                }

                // Long NTFS data sits in the auxiliary zip's LongNTFSStore item. The local header
                // gives its offset and length, and the bytes loaded here replace NTFSNonData
                // before it is used below.
                if (localHeaderItemInfo.HasLongNTFSStream && extractInfo.RestoreNTFSStreams && !this.DryRun && this.HasAuxZip)
                {
                    using (Stream auxStream = new FileStream(
                        this.AuxZip.GetFullpathOfItem(AuxiliaryZipItem.ItemTypeEnum.LongNTFSStore),
                        FileMode.Open, FileAccess.Read))
                    {
                        auxStream.Seek(localHeaderItemInfo.LongNTFSOffset, SeekOrigin.Begin);
                        localHeaderItemInfo.NTFSNonData = new byte[localHeaderItemInfo.LongNTFSLength];
                        auxStream.Read(localHeaderItemInfo.NTFSNonData, 0, (int)localHeaderItemInfo.LongNTFSLength);
                    }
                }

                GladmanAESDecryptStream GladmanCryptStream = null;

                // Starts as the full stored size; for encrypted entries the salt, verification
                // value and authentication code are taken off below.
                ulong compressedByteCountToRead = zipItemInfo.CompressedSize;
                // Method 0 is read as stored data; any other method goes through the raw-deflate
                // Inflater.
                bool useInflater = (zipItemInfo.compression_method != 0);

                Inflater inflater = null;

                if (zipItemInfo.IsDirectory)
                {
                    if (!this.DryRun)
                    {
                        
                        // With NTFS data, AddNTFSStreamsToDirectory is given the path in place of
                        // the CreateFullDirectory call.
                        if (localHeaderItemInfo.HasNTFSStreams && extractInfo.RestoreNTFSStreams)
                        {
                            Utilities.AddNTFSStreamsToDirectory(localHeaderItemInfo.NTFSNonData,
                                restorePath.LogicalPath);
                            // add nonDATA streams for potential Dir
                        }

                        else
                            Utilities.CreateFullDirectory(restorePath);
                        
                        // Times and ownership are left alone on a volume root, and any failure
                        // setting times is ignored.
                        if(!restorePath.IsVolumeRoot)
                        {
                        
                            try
                            {
                                if(this.CopyTimeStamps)
                                    this.localFileReplicator.SetDestinationTimes(WelmeVio.Traverser.Path.FromString(restorePath.FullPath),
                                        zipItemInfo.FileInfo.CreationTime,
                                        zipItemInfo.FileInfo.ModificationTime);
                            }
                            catch { }

                            
                            if (extractInfo.TakeOwnership)
                                WelmeVio.Replicator.Security.TakeOwnership(restorePath, false);
                        }
                    }
                }
                else
                {
                    // If it is not a directory and target directory does not exist, create it.
                    if (!this.DryRun)
                    {
                        // The parent directory is created for each file, so a file can be restored
                        // even when its directory entry was not extracted first.
                        if (!FilesystemTraverser.FileOrDirectoryExists(restorePath.Parent))
                            Utilities.CreateFullDirectory(restorePath.Parent);
                    }

                    bool createOnlyHardLink = false;
                    Path hardLinkPath = null;
                    // The first entry seen for an ID is recorded even in dry run. Later entries
                    // with that ID are then treated as links, and their data is not read or
                    // checked.
                    if (createHardLink && localHeaderItemInfo.HasHardLinkExtraField)
                    {
                        if (dictHardLink.TryGetValue(localHeaderItemInfo.UniqueFileID, out hardLinkPath))
                        {
                            createOnlyHardLink = true;
                        }
                        else
                        {
                            dictHardLink.Add(localHeaderItemInfo.UniqueFileID, restorePath);
                        }
                    }

                    // Cleared before each attempt, because CreateHardLink reports failure only
                    // through the event that sets this flag.
                    this.createHardLinkError = false;


                    // In dry run no link is made, and since createHardLinkError stays false, the
                    // entry's data is not read.
                    if(!this.DryRun && createOnlyHardLink)
                    {
                        this.localFileReplicator.CreateHardLink(hardLinkPath, restorePath);
                    }


                    // A failed link falls back to a full extraction of this entry's data.
                    if (!createOnlyHardLink || this.createHardLinkError)
                    {
                        Stream sharpCryptStream = null;
                        // The NullStream stays in place in dry run, so data is still decrypted,
                        // inflated and CRC-checked without being written.
                        Stream destinationFileStream = new NullStream();
                        Crc32 crc32Sum = new Crc32();

                        // Stays false unless every step below finishes; the finally block then
                        // deletes the partial file.
                        bool extractionCompleted = false;

                        try
                        {
                            try
                            {
                                if (!this.DryRun)
                                {
                                    // Delete destination
                                    // Delete cannot be folder
                                    // This folder case is handled before opening this function

                                    this.localFileReplicator.DeleteDestinationFile(WelmeVio.Traverser.Path.FromString(restorePath.FullPath));

                                    // With NTFS restore, the local header's stream data is passed
                                    // to the backup-stream writer; otherwise only the data stream
                                    // is written. Both writers get the uncompressed size up front.
                                    if (extractInfo.RestoreNTFSStreams)
                                    {
                                        destinationFileStream = new FileStreamBasedOnBackupStreams(restorePath.FullPath,
                                             localHeaderItemInfo.NTFSNonData,
                                             (long)localHeaderItemInfo.UncompressedSize);
                                    }

                                    else
                                    {
                                        destinationFileStream = new FileStreamBasedOnBackupStreams(restorePath.FullPath,
                                             null, 
                                             (long)localHeaderItemInfo.UncompressedSize);
                                    }
                                }
                            }
                            catch (Exception openException)
                            {
                                // If the backup-stream writer cannot open the file, a plain
                                // FileStream truncated to length 0 is tried. If that also fails,
                                // the first exception is rethrown, so the caller sees the original
                                // cause.
                                Logging.EventLog.AlternateLog("ZipFile.ExtractZipItem", openException.ToString());
                                try
                                {
                                    destinationFileStream = new FileStream(restorePath.LogicalPath, FileMode.OpenOrCreate, FileAccess.Write);
                                    destinationFileStream.Seek(0, SeekOrigin.Begin);
                                    destinationFileStream.SetLength(0);
                                }
                                catch (Exception fallbackException)
                                {
                                    Logging.EventLog.AlternateLog("ZipFile.ExtractZipItem", fallbackException.ToString());
                                    throw openException;
                                }
                            }

                            if (useInflater)
                                inflater = new Inflater(true);
                            else
                                sharpCryptStream = destinationFileStream;

                            // If file is encypted use the AES decryption stream
                            if (zipItemInfo.IsEncrypted)
                            {
                                compressedByteCountToRead -= (
                                    16          // Salt Length
                                  + 2           // Password Verification
                                  + 10);        // Legth of AuthCode is integritySuite size in bytes

                                // The salt and 2-byte verification value sit right after the local
                                // header, in the order ZipFromStream writes them.
                                byte[] salt = new byte[16];
                                InnerStream.Read(salt, 0, 16);
                                byte[] pwd = new byte[2];
                                InnerStream.Read(pwd, 0, 2);

                                // The AES engine starts once per ZipFile and is shut down by
                                // Close.
                                if (!this.gladmanEngineCreatedForDecryption)
                                {
                                    GladmanWrapper.start_gladman_engine(1);
                                    this.gladmanEngineCreatedForDecryption = true;
                                }

                                // The decrypt stream is limited to the encrypted data length
                                // computed above, leaving the trailing authentication code to be
                                // read separately.
                                GladmanCryptStream = new GladmanAESDecryptStream(this.password, this.innerStream, salt, pwd, (long)compressedByteCountToRead);
                            }

                            // An empty entry reads no data at all, so fileSize stays 0 and the CRC
                            // compared below is that of zero bytes.
                            if (zipItemInfo.UncompressedSize > 0)
                            {
                                int blockSize = DefaultConstants.DeflateBlockSize;
                                var inBuffer = new byte[blockSize];

                                int readCount;

                                ulong totalRead = 0,
                                    totalOut = 0;

                                if (zipItemInfo.IsEncrypted)
                                {
                                    // Decryption sits under inflation, so the loop reads plain
                                    // data. IsStreamOwner = false keeps the InflaterInputStream
                                    // from closing the decrypt stream when it is closed.
                                    if (useInflater)
                                        sharpCryptStream = new InflaterInputStream(GladmanCryptStream, inflater) { IsStreamOwner = false };
                                    else
                                        sharpCryptStream = GladmanCryptStream;

                                    // Each request is cut so the total never passes
                                    // UncompressedSize; the final request asks only for what
                                    // remains.
                                    while (totalRead < zipItemInfo.UncompressedSize)
                                    {
                                        readCount = sharpCryptStream.Read(inBuffer, 0,
                                            ((totalRead + (ulong)blockSize) > zipItemInfo.UncompressedSize) ?
                                            (int)(zipItemInfo.UncompressedSize - totalRead) : blockSize);
                                        
                                        totalRead += (ulong)readCount;
                                        crc32Sum.Update(new ArraySegment<byte>(inBuffer, 0, readCount));
                                        destinationFileStream.Write(inBuffer, 0, readCount);
                                        this.OnBytesCopiedCurrentFile((ulong)readCount);
                                    }

                                    // The 10-byte authentication code follows the encrypted data
                                    // and is read straight from the archive, then compared with
                                    // the MAC the decrypt stream computed.
                                    var sharpGladmanAuthenticationCodeReadFromFile = new byte[10];
                                    InnerStream.Read(sharpGladmanAuthenticationCodeReadFromFile, 0, 10);

                                    var MacHasher = GladmanCryptStream.FinishDecryptAndGetMAC();

                                    // A mismatch is logged and thrown, so the finally block below
                                    // deletes the file written so far.
                                    if (!MacHasher.SequenceEqual(sharpGladmanAuthenticationCodeReadFromFile))
                                    {
                                        string message = 
                                            string.Format("The MAC does not match '{0}' != '{1}' for {2}",
                                            Util.FormatByteArray(sharpGladmanAuthenticationCodeReadFromFile),
                                            Util.FormatByteArray(MacHasher),
                                            zipItemInfo.OriginalPath.LogicalPath);

                                        Logging.EventLog.AlternateLog("ExtractZipItem", message);

                                        throw new Exception(message);
                                    }

                                    GladmanCryptStream.Close();
                                    sharpCryptStream.Close();

                                    // For encrypted entries fileSize counts the plain bytes
                                    // produced, which the loop bounds by UncompressedSize.
                                    fileSize = totalRead;
                                }
                                else  // not encrypted
                                {
                                    var outBufferInflater = new byte[DefaultConstants.InflaterOutputBlockSize];

                                    int readFromInflater;

                                    totalOut = 0;

                                    // The inflater gets input only when it asks for it, capped so
                                    // that no more than compressedByteCountToRead bytes are taken
                                    // from the archive.
                                    if (useInflater)
                                    {
                                        do
                                        {
                                            if (inflater.IsNeedingInput)
                                            {
                                                readCount = ((totalRead + (ulong)blockSize) > compressedByteCountToRead ?
                                                    (int)(compressedByteCountToRead - totalRead) : blockSize);
                                                readCount = this.InnerStream.Read(inBuffer, 0, readCount);
                                                totalRead += (ulong)readCount;
                                                inflater.SetInput(inBuffer, 0, readCount);
                                            }

                                            // The loop ends when the inflater finishes the deflate
                                            // stream or the output reaches UncompressedSize,
                                            // whichever comes first.
                                            readFromInflater = inflater.Inflate(outBufferInflater,
                                                0, DefaultConstants.InflaterOutputBlockSize);
                                            totalOut += (ulong)readFromInflater;

                                            crc32Sum.Update(new ArraySegment<byte>(outBufferInflater, 0, readFromInflater));

                                            destinationFileStream.Write(outBufferInflater, 0, readFromInflater);
                                            this.OnBytesCopiedCurrentFile((ulong)readFromInflater);
                                        }
                                        while ((!inflater.IsFinished) && (totalOut != zipItemInfo.UncompressedSize));

                                        // The inflated byte count may fall below UncompressedSize
                                        // if the stream ends early; the check below logs that
                                        // case.
                                        fileSize = totalOut;
                                    }
                                    else
                                    {
                                        // Stored entries copy exactly the compressed byte count,
                                        // which for method 0 is the data length.
                                        while (totalRead < compressedByteCountToRead)
                                        {
                                            readCount = ((totalRead + (ulong)blockSize) > compressedByteCountToRead ?
                                                (int)(compressedByteCountToRead - totalRead) : blockSize);
                                            readCount = InnerStream.Read(inBuffer, 0, readCount);
                                            totalRead += (ulong)readCount;
                                            crc32Sum.Update(new ArraySegment<byte>(inBuffer, 0, readCount));
                                            destinationFileStream.Write(inBuffer, 0, readCount);
                                            this.OnBytesCopiedCurrentFile((ulong)readCount);
                                        }

                                        fileSize = totalRead;
                                    }

                                    // A size mismatch is only logged; the CRC check below decides
                                    // whether the extraction fails.
                                    if (zipItemInfo.UncompressedSize != fileSize)
                                    {
                                        string errorString = String.Format(
                                            "Restored file size differs from UncompressedSize.\n" +
                                            "Original size: {1}\n" +
                                            "Restored size: {2} ({3})\nFile: {0}",
                                            restorePath.ToString(), zipItemInfo.UncompressedSize, fileSize, zipItemInfo.UncompressedSize - fileSize);

                                        Logging.EventLog.AlternateLog("Unzip", errorString);
                                    }
                                }
                            }

                            extractionCompleted = true;
                        }
                        finally
                        {
                            // Runs on success and on failure. A partial file is deleted, and any
                            // delete error is swallowed so the original exception keeps
                            // propagating.
                            destinationFileStream.Close();
                            if (!extractionCompleted)
                            {
                                try
                                {
                                    if (!this.DryRun)
                                        this.localFileReplicator.DeleteDestinationFile(WelmeVio.Traverser.Path.FromString(restorePath.FullPath));
                                }
                                catch { }
                            }
                        }

                        if (!this.DryRun)
                        {
                                try
                                {
                                    // Read-only, hidden and system bits are added to the file's
                                    // current attributes and never removed, so a bit already set
                                    // on the restored file stays set.
                                    FileAttributes atrib = GetFileAttributes(restorePath.FullPath);
                                    if (zipItemInfo.IsReadOnly)
                                        atrib |= FileAttributes.ReadOnly;
                                    if (zipItemInfo.IsHiddenFile)
                                        atrib |= FileAttributes.Hidden;
                                    if (zipItemInfo.IsSystemFile)
                                        atrib |= FileAttributes.System;
                                    SetFileAttributes(restorePath.FullPath, atrib);

                                    // Times are set after the attributes, and any failure in this
                                    // block is ignored.
                                    this.localFileReplicator.SetDestinationTimes(WelmeVio.Traverser.Path.FromString(restorePath.FullPath),
                                        zipItemInfo.FileInfo.CreationTime,
                                        zipItemInfo.FileInfo.ModificationTime);

                                }
                                catch { }

                                // Ownership is taken outside the try block above, so an error here
                                // propagates to the caller.
                                if (extractInfo.TakeOwnership)
                                    WelmeVio.Replicator.Security.TakeOwnership(restorePath, false);
                        }

                        // Reading the descriptor moves the archive stream past it; its values are
                        // not compared here.
                        if (zipItemInfo.HasDataDescriptor)
                            localHeaderItemInfo.ReadDataDescriptor(InnerStream);

                        // The CRC from the central header is compared with the one computed over
                        // the bytes produced, in dry run too.
                        if (zipItemInfo.crc_32 != (uint)crc32Sum.Value)
                        {
                            Logging.EventLog.AlternateLog("CRC", String.Format("Zip={0}  Unzip={1}  {2}",
                                zipItemInfo.crc_32, (uint)crc32Sum.Value, restorePath.ToString()));

                            throw new ZipException(
                                lsErrorCRC);
                        }
                    }

                    // Reached for each file entry that was not skipped, including one restored
                    // only as a hard link.
                    extractInfo.AddRestoreAtReboot(restorePath, restoreAction);
                }
            }
            // With no restore actions this is Path.Empty; with several, it is the last action's
            // temporary path.
            return restorePath;
        }
        // this is old way of getting the items
        // checks through all of the items, reading only headers from the Central Directory
        public bool Unzip(string pathInZip, ExtractInfo extractInfo, bool scanFromBeginning)
        {
            // Returns true once a matching entry has been handed to ExtractZipItem, even if that
            // call restored nothing.
            bool result = false;
            // Without a rewind the scan continues from where the last one stopped, just after the
            // previous match. Names are compared case-insensitively, and only the first match is
            // extracted.
            if (scanFromBeginning)
                TempCentralFileStream[0].Seek(0, SeekOrigin.Begin);
            // One ZipItemInfo is reused for every header read in the loop.
            ZipItemInfo itemInfo = new ZipItemInfo();
            while (HeaderSignature.ScanSignature(HeaderSignature.CentralFile, TempCentralFileStream[0]))
            {
                itemInfo.ReadCentralFileHeader(TempCentralFileStream[0]);
                if (string.Compare(pathInZip, itemInfo.file_name, true) == 0)
                {
                    ulong fileSize;
                    ExtractZipItem(itemInfo, extractInfo, out fileSize);
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Rewinds temp stream 0, then compares VersionNeededToExtract between the central and
        /// local headers of the first entry whose local header signature is found, and returns that
        /// result; it returns true when no such entry exists.
        /// </summary>
        public bool CheckVersionNeededToExtract()
        {
            TempCentralFileStream[0].Seek(0, SeekOrigin.Begin);
            while (HeaderSignature.ScanSignature(HeaderSignature.CentralFile, TempCentralFileStream[0]))
            {
                ZipItemInfo itemInfo = new ZipItemInfo();
                itemInfo.ReadCentralFileHeader(TempCentralFileStream[0]);

                InnerStream.Seek((long)itemInfo.OffsetLocalFileHeader, SeekOrigin.Begin);
                ZipItemInfo localHeaderItemInfo = new ZipItemInfo();
                if (HeaderSignature.ReadVerifyHeaderSignature(HeaderSignature.LocalFile, InnerStream))
                {
                    localHeaderItemInfo.ReadLocalFileHeader(InnerStream);
                    return localHeaderItemInfo.VersionNeededToExtract == itemInfo.VersionNeededToExtract;
                }
            }
            return true;
        }

        /// <summary>
        /// For each walked directory, the directory entry is looked up first, then each of its
        /// files. Every lookup rescans the central directory from the start, so the work grows with
        /// entries times lookups.
        /// </summary>
        public void Unzip(WelmeVio.Traverser.Traverser trav, ExtractInfo extractInfo, bool prefixVolumeRoot)
        {

            foreach (WelmeVio.Traverser.Walker.WalkResult w in trav.Walk())
            {
                // Directory entries are named with a trailing separator, so one is added when
                // missing.
                string dirPathZip = Utilities.GetPathInZip(w.Path, prefixVolumeRoot);
                if (!dirPathZip.EndsWith(DefaultConstants.ZipDirectorySeparator))
                    dirPathZip += DefaultConstants.ZipDirectorySeparator;
                this.Unzip(dirPathZip, extractInfo, true);
                foreach (KeyValuePair<Path.Component, WelmeVio.Traverser.FileInfo> file in w.Files)
                {
                    string filePathZip = Utilities.GetPathInZip(w.Path / file.Key, prefixVolumeRoot);
                    this.Unzip(filePathZip, extractInfo, true);
                }
            }
        }

        /// <summary>
        /// Each event has a helper that raises it only when a handler is attached.
        /// </summary>
        public event Action<Path> StartUnzipFile;
        void OnStartUnzipFile(Path path)
        {
            if (StartUnzipFile != null)
                StartUnzipFile(path);
        }
        public event Action<EndUnzipFileInfo> EndUnzipFile;
        void OnEndUnzipFile(EndUnzipFileInfo info)
        {
            if (EndUnzipFile != null)
                EndUnzipFile(info);
        }
        /// <summary>
        /// Raised once per block written, with that block's byte count rather than a running total.
        /// </summary>
        public event Action<ulong> BytesCopiedCurrentFile;
        void OnBytesCopiedCurrentFile(ulong size)
        {
            if (BytesCopiedCurrentFile != null)
                BytesCopiedCurrentFile(size);
        }
        public event Action<Path> EnterDirectory;
        void OnEnterDirectory(Path path)
        {
            if (EnterDirectory != null)
                EnterDirectory(path);
        }
        public event Action<Path, bool> LeaveDirectory;
        void OnLeaveDirectory(Path path, bool success)
        {
            if (LeaveDirectory != null)
                LeaveDirectory(path, success);
        }
        /// <summary>
        /// Raised for items missing from the central directory, for dry-run name hash mismatches,
        /// and for extraction failures in ExtractInOrder.
        /// </summary>
        public event Action<UnzipErrorInfo> OnUnzipError;
        void HandleUnzipError(UnzipErrorInfo info)
        {
            if (OnUnzipError != null)
                OnUnzipError(info);
        }


        /// <summary>
        /// Passed to EndUnzipFile once per file item in ExtractInOrder; DestinationPath is
        /// Path.Empty when the entry was skipped or extraction threw before returning a path.
        /// </summary>
        public class EndUnzipFileInfo
        {
            protected ulong fileSize;
            protected bool success;
            protected Exception optionalErrorDetails;
            protected Path originalPath = Path.Empty;
            protected Path destinationPath = Path.Empty;

            public EndUnzipFileInfo(Path _originalPath, Path _destinationPath, ulong _fileSize, bool _success, Exception _optionalErrorDetails)
            {
                this.originalPath = _originalPath;
                this.destinationPath = _destinationPath;
                this.fileSize = _fileSize;
                this.success = _success;
                this.optionalErrorDetails = _optionalErrorDetails;
            }

            public Path OriginalPath { get { return this.originalPath; } }
            public Path DestinationPath { get { return this.destinationPath; } }
            public ulong FileSize { get { return this.fileSize; } }
            public bool Success { get { return this.success; } }
            public Exception OptionalErrorDetails { get { return this.optionalErrorDetails; } }
        }

        /// <summary>
        /// Carries the item path, whether it is a file, a ZipBackupConditionEnum code and an
        /// optional exception to OnUnzipError handlers.
        /// </summary>
        public class UnzipErrorInfo
        {
            public UnzipErrorInfo(
                Path originalPath,
                bool isFile,
                ZipBackupConditionEnum errorCode, Exception exc = null)
            {
                OriginalPath = originalPath;
                IsFile = isFile;
                ErrorCode = errorCode;
                InnerException = exc;
            }

            public Path OriginalPath { get; private set; }
            public bool IsFile { get; private set; }
            public ZipBackupConditionEnum ErrorCode { get; private set; }
            public Exception InnerException { get; private set; }
        }

        /// <summary>
        /// Keeps only the hash of the entry name, which dry-run verification compares with the hash
        /// of the name FormatZipPath builds; a null name hashes to 0.
        /// </summary>
        private struct OffsetDictItem
        {
            public int HashCodeOfName { get; private set; }
            public ulong OffsetInCentralDirectory { get; private set; }
            public OffsetDictItem(string name, ulong offsetInCentralDirectory)
            {
                HashCodeOfName = (name != null ? name.GetHashCode() : 0);
                OffsetInCentralDirectory = offsetInCentralDirectory;
            }
        }

        /// <summary>
        /// Enables the backup, restore, take-ownership and security privileges for the whole run,
        /// builds the offset dictionary, collects the wanted items from all traversers, then
        /// extracts them sorted by local header offset. sortedOffsets is reset to null after the
        /// privileges are released.
        /// </summary>
        public void UnzipUsingCatalogue(IEnumerable<WelmeVio.Traverser.Traverser> traversers, ExtractInfo extractInfo)
        {
            this.sortedOffsets = new SortedDictionary<ulong, ZipOffsetAndPathPair>();

            using (Privilege privilege1 = new Privilege("SeBackupPrivilege"))
            using (Privilege privilege4 = new Privilege("SeRestorePrivilege"))
            using (Privilege privilege3 = new Privilege("SeTakeOwnershipPrivilege"))
            using (Privilege privilege5 = new Privilege("SeSecurityPrivilege"))
                {

                privilege4.Enable();
                privilege3.Enable();
                privilege5.Enable();
                privilege1.Enable();
                // Must run before unzipUsingCatalogue, which looks items up in offsetDict.
                GenerateOffsetDictionary();

                foreach(var traverser in traversers)
                    this.unzipUsingCatalogue(traverser, extractInfo);

                // Extraction starts only after all traversers have been collected, so items from
                // different traversers are mixed in archive offset order.
                this.ExtractInOrder(extractInfo);


            }

            this.sortedOffsets = null;


        }

        /// <summary>
        /// Recursively adds a catalogue directory and its matching files to sortedOffsets,
        /// returning false if any item could not be found. A missing directory returns at once, and
        /// its subdirectories are not visited. BaseTraverser is expected to be a
        /// FileCatalogueTraverser.
        /// </summary>
        private bool unzipUsingCatalogue(WelmeVio.Traverser.Traverser traverser, ExtractInfo extractInfo)
        {
            var FCT = traverser.BaseTraverser as FileCatalogueTraverser;
            bool success = true;
            
            // The catalogue stores each item's local header offset in the archive, the same key
            // GenerateOffsetDictionary used.
            ulong offsetKeyFromBackup = (ulong)FCT.DirectoryRecord.LocationInBackup.Location;

            OffsetDictItem val;
            // ignore directories that are not in this backup
            if (!offsetDict.TryGetValue(offsetKeyFromBackup, out val))
            {
                this.HandleUnzipError(new UnzipErrorInfo(
                                 traverser.GetPath(),
                                 false,
                                 ZipBackupConditionEnum.BIV_DIRECTORY_NOT_FOUND_IN_BACKUP));
                Logging.EventLog.AlternateLog("ZipFile.UnzipUsingCatalogue", string.Format("Can't find item in central directory: local offset={0}, path={1}", offsetKeyFromBackup, traverser.GetPath()));
                return false;
            }


            // Checksum is not a replacement when encyrption is used.
            // caused No password found for cipther text error.
            if (this.DryRun && !this.IsEncrypted && val.HashCodeOfName != this.FormatZipPath(traverser.GetPath(), isDirectory: true).GetHashCode())
            {
                this.HandleUnzipError(new UnzipErrorInfo(
                 traverser.GetPath(),
                 false,
                 ZipBackupConditionEnum.BIV_DIRECTORY_NOT_FOUND_IN_BACKUP));
                return false; 
            }
            
            // SortedDictionary.Add throws on a duplicate key, so two catalogue items with one
            // local header offset end the collection with an exception.
            sortedOffsets.Add(offsetKeyFromBackup, new ZipOffsetAndPathPair(val.OffsetInCentralDirectory, traverser.GetPath(), false));

            Dictionary<Path.Component, WelmeVio.Traverser.FileInfo> dictOfFiles = new Dictionary<Path.Component, WelmeVio.Traverser.FileInfo>();

            // The traverser's files act as a filter: a catalogue record is considered only if its
            // name is among them.
            foreach (var kvp in traverser.GetFiles())
                dictOfFiles[kvp.Key] = kvp.Value;

            foreach (var x in FCT.FileRecords)
            {

                Path.Component comp = new Path.Component(x.Name);
                if (dictOfFiles.ContainsKey(comp))
                {
                    Path currentItemPath = traverser.GetPath().Construct(comp);

                    // With the serial filter on, a path listed under a different serial is
                    // skipped; paths absent from the table pass.
                    if (this.filterWithPathSerialTable && this.catalogueSerialTable.ContainsKey(currentItemPath.LogicalPath) && this.catalogueSerialTable[currentItemPath.LogicalPath] != this.serialToPass)
                        continue;


                    // In dry run ShouldVerifyFile can leave files out of verification.
                    if (this.DryRun && ShouldVerifyFile != null && !ShouldVerifyFile(currentItemPath))
                        continue;

                    ulong offsetKeyFile = (ulong)x.LocationInBackup.Location;
                    if (offsetDict.TryGetValue(offsetKeyFile, out val))
                    {
                        // Checksum is not a replacement when encyrption is used.
                        // caused No password found for cipther text error.
                        if(this.DryRun && !this.IsEncrypted && this.FormatZipPath(currentItemPath).GetHashCode() != val.HashCodeOfName)
                        {
                            this.HandleUnzipError(new UnzipErrorInfo(
                            currentItemPath,
                            true,
                            ZipBackupConditionEnum.BIV_FILE_NOT_FOUND_IN_BACKUP));
                            success = false;
                        }

                        else
                        {
                            sortedOffsets.Add(offsetKeyFile, new ZipOffsetAndPathPair(val.OffsetInCentralDirectory, currentItemPath, true));
                        }
                            
                        
                    }
                    // It is not neccessary that all file must be found in the archive.
                    // eg. a backup only of folder emarch-1.60, then folder emarch-1.6 will not be found. Also inside the folders
                    // not all file signatures will match.
                    else
                    {
                        // A missing file is reported, and collection goes on with the remaining
                        // records.
                        this.HandleUnzipError(new UnzipErrorInfo(
                            currentItemPath,
                            true,
                            ZipBackupConditionEnum.BIV_FILE_NOT_FOUND_IN_BACKUP));
                        success = false;
                    }
                }
                
            }
            


            // Child directories are visited after this directory's files. Results are ANDed, so
            // one failure anywhere makes the result false while the walk still continues.
            foreach (var innerTraverser in traverser)
                success &= this.unzipUsingCatalogue(innerTraverser, extractInfo);

            return success;
        }

        /// <summary>
        /// Builds the name an entry would have in the archive: the prefix from
        /// GetZipPathPrefixFromPath, a separator and the formatted path, with a trailing separator
        /// for directories.
        /// </summary>
        string FormatZipPath(WelmeVio.Traverser.Path path, bool isDirectory = false)
        {
            string formattedPath = Utilities.GetZipPathPrefixFromPath(path) + DefaultConstants.ZipDirectorySeparator +
                                                    Utilities.FormatZipPath(path);
            if (isDirectory && !formattedPath.EndsWith(DefaultConstants.ZipDirectorySeparator))
                formattedPath += DefaultConstants.ZipDirectorySeparator;

            return formattedPath;
        }

        /// <summary>
        /// Walks sortedOffsets in ascending local header offset, so the archive is read front to
        /// back, and checks for cancellation before each item. A failed item is reported and the
        /// loop goes on.
        /// </summary>
        private bool ExtractInOrder(ExtractInfo extractInfo)
        {

            bool success = true;

            Logging.EventLog.AlternateLog("ZipFile.ExtractInOrder", 
                "Number of items to extract = " + sortedOffsets.Count);

            foreach (var item in sortedOffsets)
            {
                Exception currentErrorException = null;
                bool resultForThisFile = true;


                if (this.Cancelled)
                {
                    success = false;
                    break;
                }

                // Start and end events come in pairs: a file gets StartUnzipFile and EndUnzipFile,
                // a directory gets EnterDirectory and LeaveDirectory, even when extraction fails.
                if (item.Value.IsFile)
                    this.OnStartUnzipFile(item.Value.Path);
                else
                    this.OnEnterDirectory(item.Value.Path);

                ulong fileSize = 0;
                Path restorePath = Path.Empty;
                try
                {
                    // The offset passed is the central header's position in temp stream 0, not the
                    // archive offset used as the key.
                    restorePath = this.Unzip(item.Value.Offset, extractInfo, out fileSize);
                }
                catch(Exception ex)
                {
                    // Outside dry run a BadPasswordException leaves ExtractInOrder and
                    // UnzipUsingCatalogue, ending the run; in dry run it is reported like any
                    // other failure.
                    if (!DryRun && ex is BadPasswordException)
                        throw;
                    currentErrorException = ex;
                    this.HandleUnzipError(new UnzipErrorInfo(
                        item.Value.Path,
                        item.Value.IsFile,
                        ZipBackupConditionEnum.BIV_ONE_OR_MORE_ITEMS_FAILED_VERIFICATION,
                        exc: ex)
                        );
                    Logging.EventLog.AlternateLog("ZipFile",ex.ToString());


                    resultForThisFile = false;
                    success = false;
                }

                if(item.Value.IsFile)
                {
                    EndUnzipFileInfo endUnzipInfo = new EndUnzipFileInfo(
                        item.Value.Path,
                        restorePath,
                        fileSize,
                        resultForThisFile,
                        currentErrorException
                        );

                    this.OnEndUnzipFile(endUnzipInfo);
                }

                else
                    this.OnLeaveDirectory(item.Value.Path, resultForThisFile);

            }

            // Acknowledged once the loop has stopped at an item boundary.
            if (this.Cancelled)
                this.CancelAcknowledged = true;

            return success;
        }

        /// <summary>
        /// Seeks temp stream 0 to a central header position taken from offsetDict, reads the
        /// signature and header there, then extracts that entry.
        /// </summary>
        public Path Unzip(ulong offsetOfCentralFileHeader, ExtractInfo extractInfo, out ulong fileSize)
        {
            ZipItemInfo itemInfo = new ZipItemInfo();
            TempCentralFileStream[0].Seek((long)offsetOfCentralFileHeader, SeekOrigin.Begin);
            HeaderSignature.ReadVerifyHeaderSignature(HeaderSignature.CentralFile, TempCentralFileStream[0]);
            itemInfo.ReadCentralFileHeader(TempCentralFileStream[0]);
            return this.ExtractZipItem(itemInfo, extractInfo, out fileSize);
        }

        /// <summary>
        /// Shuts down the AES engine if extraction started it, then closes each temp central
        /// directory stream. A stream's temp file is deleted unless memory was used or the file
        /// came from the caller. An exception is logged and ends the loop, so later streams are
        /// left as they are.
        /// </summary>
        public void Close()
        {

            if (this.gladmanEngineCreatedForDecryption)
            {
                GladmanWrapper.close_gladman_engine();
            }
            try
            {
                for (int i = 0; i < this.totalThreads; i++)
                {
                    this.TempCentralFileStream[i].Close();

                    if (this.UseMemoryForTempCentralDirectory == false && !this.centralDirectoryIsProvided)
                        File.Delete(this.tmpFilenameCentralDirectory[i]);
                }
            }
            catch (Exception exc) { Logging.EventLog.AlternateLog("ZipFile", exc.ToString() + " " + exc.StackTrace); }
        }
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Reads every central header in temp stream 0 from the start and maps each entry's local
        /// header offset to its name hash and the header's own position in the temp stream. A read
        /// error or duplicate offset is wrapped in OffsetDictionaryException, and an empty result
        /// throws one as well.
        /// </summary>
        public void GenerateOffsetDictionary()
        {
            this.offsetDict = new SortedDictionary<ulong, OffsetDictItem>();

            ZipItemInfo itemInfo = new ZipItemInfo();

            try
            {
                if (this.TempCentralFileStream[0] != null)
                {
                    this.TempCentralFileStream[0].Seek(0, SeekOrigin.Begin);
                    while (HeaderSignature.ReadVerifyHeaderSignature(HeaderSignature.CentralFile, this.TempCentralFileStream[0]))
                    {
                        // The 4-byte signature has just been read, so the header starts 4 bytes
                        // back: position 150 after the signature means the header begins at 146.
                        long memCentralHeaderPos = this.TempCentralFileStream[0].Position - 4;
                        itemInfo.ReadCentralFileHeader(this.TempCentralFileStream[0]);

                        this.offsetDict.Add(itemInfo.OffsetLocalFileHeader, new OffsetDictItem(itemInfo.file_name, (ulong)memCentralHeaderPos));

                    }
                }


            }
            catch (Exception e)
            {
                throw new OffsetDictionaryException(
                    "Error generating offset dictionary. Count= " + offsetDict.Count, e);
            }
            if (this.offsetDict.Count == 0)
                throw new OffsetDictionaryException(
                    "The unzip offset dictionary is empty.");

            Logging.EventLog.AlternateLog("ZipFile.GenerateOffsetDictionary", String.Format("Number of items in offset dictionary = {0}", offsetDict.Count));

            
        }


        /// <summary>
        /// Invoked by the replicator when CreateHardLink fails; the flag makes ExtractZipItem
        /// extract the data instead.
        /// </summary>
        void CreateHardLinkErrorHandler(Path source, Path destination, int errorCode)
        {
            this.createHardLinkError = true;
        }

        /// <summary>
        /// Set only by InsertAuxZip; ExtractZipItem loads long NTFS data only when this is true.
        /// </summary>
        bool hasAuxZip = false;
        AuxiliaryZipRead auxZip;
        public bool HasAuxZip { get { return this.hasAuxZip; } }
        /// <summary>
        /// Returns null until InsertAuxZip has supplied an auxiliary zip.
        /// </summary>
        public AuxiliaryZipRead AuxZip 
        {
            get 
            {
                if (!this.hasAuxZip || this.auxZip == null)
                    return null;
                else
                    return this.auxZip;
            }
        }

        public void InsertAuxZip(AuxiliaryZipRead auxZipRead)
        {
            auxZip = auxZipRead;
            hasAuxZip = true;
        }

        bool filterWithPathSerialTable = false;
        ushort serialToPass;

        /// <summary>
        /// Turns on the serial filter in unzipUsingCatalogue. The table stays set after
        /// DisableCatalogueSerialFilter, which only clears the flag.
        /// </summary>
        public void EnableCatalogueSerialFilter(PathCatalogueSerialTable table, ushort serialToPass)
        {
            this.serialToPass = serialToPass;
            filterWithPathSerialTable = true;
            catalogueSerialTable = table;
        }

        public void DisableCatalogueSerialFilter()
        {
            this.filterWithPathSerialTable = false;
        }


        /// <summary>
        /// Win32 attribute calls on the full restore path, which ExtractZipItem uses to add
        /// attribute bits after the data is written.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetFileAttributes(string lpFileName, System.IO.FileAttributes dwFileAttributes);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern System.IO.FileAttributes GetFileAttributes(string lpFileName);

        /// <summary>
        /// Path-to-serial table that unzipUsingCatalogue consults only while
        /// filterWithPathSerialTable is true.
        /// </summary>
        PathCatalogueSerialTable catalogueSerialTable;
    }

}
