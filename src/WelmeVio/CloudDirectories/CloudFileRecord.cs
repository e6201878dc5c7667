/*
 * Holds one file entry of a cloud directory listing, namely name, file metadata, a compact flag,
 * hard link count, file identifier, chunk identifier and update id, and converts it to and from a
 * versioned binary record. The reader adds fields as the version rises and derives
 * IgnoreSizeIfLess from the attributes and version, since that flag is never written. Instances
 * are immutable; WithFileInfo builds a new one instead of changing fields.
 */
using System;
using System.IO;
using WelmeVio.Chunking;
using WelmeVio.Logging;
using WelmeVio.Text.Encoding;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    internal class CloudFileRecord
    {
        private readonly Path.Component fileName;
        private readonly FileInfo fileInfo;
        private readonly bool isCompact;
        private readonly uint numberOfHardLinks;
        private readonly FileIdentifier fileId;
        private readonly ChunkIdentifier chunkId;

        private readonly ulong fileUpdateId;
        /// <summary>
        /// Set only by the eight-argument constructor; the other constructors leave it false.
        /// </summary>
        private readonly bool ignoreSizeIfLess;

        /// <summary>
        /// Bit 30 of the stored attribute word marks a compact file; it shares the int with the
        /// real file attributes.
        /// </summary>
        private const int COMPACT_ATTRIBUTE_MASK = 0x40000000;

        public CloudFileRecord(Path.Component fileName, FileInfo fileInfo, bool isCompact,
            uint numberOfHardLinks, FileIdentifier fileId, ChunkIdentifier chunkId, ulong fileUpdateId)
        {
            // A count of 0 is stored as 1, so NumberOfHardLinks is never below 1.
            if (numberOfHardLinks < 1)
            {
                numberOfHardLinks = 1;
            }

            this.fileName = fileName;
            this.fileInfo = fileInfo;
            this.isCompact = isCompact;
            this.numberOfHardLinks = numberOfHardLinks;
            this.fileId = fileId;
            this.chunkId = chunkId;
            this.fileUpdateId = fileUpdateId;
        }

        public CloudFileRecord(Path.Component fileName, FileInfo fileInfo, bool isCompact,
            uint numberOfHardLinks, FileIdentifier fileId, ChunkIdentifier chunkId, ulong fileUpdateId, bool ignoreSizeIfLess)
            : this(fileName, fileInfo, isCompact, numberOfHardLinks, fileId, chunkId, fileUpdateId)
        {
            this.ignoreSizeIfLess = ignoreSizeIfLess;
        }

        /// <summary>
        /// Defaults to one hard link and an undefined update id.
        /// </summary>
        public CloudFileRecord(Path.Component fileName, FileInfo fileInfo, bool isCompact,
            FileIdentifier fileId, ChunkIdentifier chunkId)
            : this(fileName, fileInfo, isCompact, 1, fileId, chunkId, FileUpdateIdProviderConstants.UndefinedUpdateId)
        {}

        public Path.Component FileName
        {
            get { return fileName; }
        }

        public FileInfo FileInfo
        {
            get { return fileInfo; }
        }

        public bool IsCompact
        {
            get { return isCompact;}
        }

        public uint NumberOfHardLinks
        {
            get { return numberOfHardLinks; }
        }

        public FileIdentifier FileId
        {
            get { return fileId; }
        }

        public ChunkIdentifier ChunkId
        {
            get { return chunkId; }
        }

        public ChunkHash FileHash
        {
            get { return ChunkId.Hash; }
        }

        public ulong FileUpdateId
        {
            get { return fileUpdateId; }
        }

        public bool IsReparsePoint
        {
            get { return FileInfo.IsReparsePoint; }
        }

        public uint ReparsePointTag
        {
            get { return FileInfo.ReparsePointTag; }
        }

        public bool IsUserContent
        {
            get { return FileInfo.IsUserContent; }
        }

        public bool IgnoreSizeIfLess => ignoreSizeIfLess;

        public void WriteToBinary(BinaryWriter bw, int version)
        {
            // Example: attributes 0x20 on a compact file are written as 0x40000020.
            var fileAttributes = (int) FileInfo.FileAttributes;
            if (isCompact)
            {
                fileAttributes |= COMPACT_ATTRIBUTE_MASK;
            }

            bw.Write(fileAttributes);
            bw.Write(FileInfo.Size);
            writeDateTime(bw, FileInfo.ModificationTime);
            writeDateTime(bw, FileInfo.CreationTime);
            bw.Write(NumberOfHardLinks);
            bw.Write(FileId.VolumeSerialNumber);
            bw.Write(FileId.FileIndex);
            bw.Write(FileInfo.ReparsePointTag);

            // Only version 6 writes the bare hash here; version 7 and later write the full chunk
            // identifier at the end instead, and other versions write neither.
            if (version == 6)
            {
                ChunkId.Hash.WriteToBinary(bw);
            }

            Wtf8Encoding.WriteString(bw, FileName.Name);
            bw.Write(FileUpdateId);
            bw.Write(FileInfo.ActualSize);
            if (version >= 7)
            {
                ChunkId.WriteToBinary(bw, allContent: false);
            }
        }

        public static CloudFileRecord ReadFromBinary(BinaryReader br, int version)
        {
            var attributes = br.ReadInt32(); // file attributes
            FileAttributes fileAttributes;
            bool isCompact;
            // From version 2 the compact bit is split off, so 0x40000020 reads as attributes 0x20
            // with isCompact true; older records keep every bit as attributes.
            if (version >= 2)
            {
                fileAttributes = (FileAttributes)(attributes & (~COMPACT_ATTRIBUTE_MASK));
                isCompact = (attributes & COMPACT_ATTRIBUTE_MASK) == COMPACT_ATTRIBUTE_MASK;
            }
            else
            {
                fileAttributes = (FileAttributes)attributes;
                isCompact = false;
            }

            var size = br.ReadUInt64();
            var mtime = readDateTime(br);
            var ctime = readDateTime(br);
            var numberOfHardLinks = 1u;
            var fid = FileIdentifier.Default;
            // Version 0 records lack hard link count and file identifier, which fall back to 1 and
            // FileIdentifier.Default.
            if (version > 0)
            {
                numberOfHardLinks = br.ReadUInt32();
                var volumeId = br.ReadUInt32();
                var nodeId = br.ReadUInt64();
                fid = new FileIdentifier(volumeId, nodeId);
            }

            var reparsePointTag = 0u;
            if (version >= 3)
            {
                reparsePointTag = br.ReadUInt32();
            }

            ChunkIdentifier chunkId = ChunkIdentifier.Default;
            // Before version 7 the chunk identifier is built from the hash alone; from version 7
            // it is read after the actual size further down.
            if (version < 7)
            {
                chunkId = new ChunkIdentifier(ChunkHash.ReadFromBinary(br));
            }

            var fn = (Path.Component)Wtf8Encoding.ReadString(br);
            ulong fileUpdateId = FileUpdateIdProviderConstants.UndefinedUpdateId;
            if (version >= 4)
            {
                fileUpdateId = br.ReadUInt64();
            }

            // ulong.MaxValue marks an unknown actual size for records before version 6.
            ulong actualSize = ulong.MaxValue;
            if (version >= 6)
            {
                actualSize = br.ReadUInt64();
            }

            // The checks run in order and later ones override earlier ones. Example: an encrypted
            // reparse point in a version 7 record with actual size 100 is first set to true, then
            // reset to false by the reparse-point check.
            bool ignoreSizeIfLesss = false;
            if (fileAttributes.HasFlag(FileAttributes.SparseFile))
            {
                ignoreSizeIfLesss = version < 5;
            }

            if (fileAttributes.HasFlag(FileAttributes.Encrypted))
            {
                ignoreSizeIfLesss = true;
            }

            if (fileAttributes.HasFlag(FileAttributes.ReparsePoint) || fileAttributes.HasFlag(FileAttributes.Offline))
            {
                ignoreSizeIfLesss = version < 6 || actualSize == ulong.MaxValue;
            }

            if (version >= 7)
            {
                chunkId = ChunkIdentifier.ReadFromBinary(br, allContent: false);

                // Versions 8 through 10 carry one extra 64-bit value after the chunk identifier,
                // which is read and discarded.
                if (version > 7 && version <= 10)
                {
                    br.ReadInt64();
                }
            }

            // Extended attributes are not part of the record and are None after reading.
            return new CloudFileRecord(fn, new FileInfo(size, actualSize, mtime, ctime, fileAttributes, reparsePointTag,
                                                        FileAttributesEx.None),
                                       isCompact, numberOfHardLinks, fid, chunkId, fileUpdateId, ignoreSizeIfLesss);
        }

        /// <summary>
        /// Creates a copy of this record with a different file info.
        /// </summary>
        public CloudFileRecord WithFileInfo(FileInfo fileInfo)
        {
            // The copy goes through the constructor without ignoreSizeIfLess, so it has
            // IgnoreSizeIfLess false.
            return new CloudFileRecord(fileName, fileInfo, isCompact, numberOfHardLinks, fileId, chunkId, fileUpdateId);
        }

        private static void writeDateTime(BinaryWriter bw, DateTime d)
        {
            // ToBinary keeps the DateTimeKind along with the ticks, so readDateTime restores local
            // or UTC times as written.
            bw.Write(d.ToBinary());
        }

        private static DateTime readDateTime(BinaryReader br)
        {
            return DateTime.FromBinary(br.ReadInt64());
        }

        internal void Dump(CloudCoordinator coordinator)
        {
            // Skips building the message when verbose logging is off.
            if (!EventLog.VerboseLoggingEnabled)
            {
                return;
            }

            // D marks a directory and F anything else, followed by the name and chunk identifier.
            EventLog.LogDebugVerbose(nameof(CloudFileRecord),
                $"{(FileInfo.IsDirectory ? "D" : "F")} {FileName} \t {ChunkId}");
        }
    }
}
