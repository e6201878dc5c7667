using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Zip
{
    /// <summary>
    /// Handles the Zip64 field: 64-bit values for whichever sizes, local header offset and disk
    /// number have saturated regular fields.
    /// </summary>
    internal class Zip64ExtraHeader : ExtraHeader
    {
        public const short Zip64Signature = 0x0001;

        public Zip64ExtraHeader()
            : base(Zip64Signature)
        {
        }

        public override bool Volatile
        {
            get { return true; }
        }

        public override ExtraHeader CreateInstance(ItemHeader header)
        {
            return this;
        }

        public override bool Read(ItemHeader header, byte[] data, int offset, int size, bool fromCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (data == null)
                throw new ArgumentNullException("data");
            if (offset < 0 || offset > data.Length)
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset is out of range.");
            if (size < 0 || offset + size > data.Length)
                ThrowException.ThrowArgumentOutOfRangeException("size", size, "The size is out of range.");

            // NOTE, this header can be placed in either the central or local headers.
            // The spec says the values should be ignored until they reach 0xFFFFFFFF.
            // We will do a simple check on the already-set fields to determine if
            // this should be ignored. We still must have set the values before
            // calling this function, though.

            // If this is signalled to be ignored, the following fields MUST be valid so we only check
            // the size once.

            bool hasSize64 = header.UncompressedSize >= 0xFFFFFFFF || (header.CompressedSize >= 0xFFFFFFFF && !fromCentralHeader);
            // In the local header both sizes appear together when either one is saturated. In the
            // central header only the saturated ones appear.
            bool hasCompressedSize64 = (header.CompressedSize >= 0xFFFFFFFF) || (hasSize64 && !fromCentralHeader);

            if (hasSize64)
            {
                if (size < 8)
                    throw new InvalidZipStructureException("The Zip64 extra header's reported size is too small.");
                // Don't assign if we have a descriptor header
                if (!header.HasDescriptorHeader)
                    header.UncompressedSize = (long)BitConverter.ToUInt64(data, offset);
                // The bytes are consumed even when not assigned, so the following fields are read
                // at the right offset.
                size -= 8;
                offset += 8;
            }

            if (hasCompressedSize64)
            {
                if (size < 8)
                    throw new InvalidZipStructureException("The Zip64 extra header's reported size is too small.");
                // Don't assign if we have a descriptor header
                if (!header.HasDescriptorHeader)
                    header.CompressedSize = (long)BitConverter.ToUInt64(data, offset);
                size -= 8;
                offset += 8;
            }

            if (fromCentralHeader)
            {
                // Offset and disk number only ever appear in the central header, after both sizes.
                if (header.LocalHeaderOffset >= 0xFFFFFFFF)
                {
                    if (size < 8)
                        throw new InvalidZipStructureException("The Zip64 extra header's reported size is too small.");
                    header.LocalHeaderOffset = (long)BitConverter.ToUInt64(data, offset);
                    size -= 8;
                    offset += 8;
                }

                // Only in the central header ...
                if (header.LocalHeaderDisk >= 0xFFFF)
                {
                    if (size < 4)
                        throw new InvalidZipStructureException("The Zip64 extra header's reported size is too small.");
                    // Stored in 4 bytes here although the regular field is 16 bits.
                    header.LocalHeaderDisk = BitConverter.ToUInt32(data, offset);
                    size -= 4;
                    offset += 4;
                }
            }

            return true; // volatile
        }

        public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (writer == null)
                throw new ArgumentNullException("writer");

            // We have to make sure we won't mistakenly write out the headers if neither the compressed size
            // nor the uncompressed size fits in the 4gb limit; below we need to detect what should be written
            // and readers need to discern what is being used.

            bool hasSize64 = header.UncompressedSize >= 0xFFFFFFFF;
            bool hasCompressedSize64 = header.CompressedSize >= 0xFFFFFFFF;
            // Local headers carry both sizes or neither. For example, with 5 GB uncompressed and 3
            // GB compressed, this writes 16 bytes here but only 8 in the central header.
            if (!forCentralHeader && (hasSize64 != hasCompressedSize64))
                hasCompressedSize64 = hasSize64 = true;

            bool hasLocalHeaderOffset = forCentralHeader && !(header.LocalHeaderOffset < 0xFFFFFFFF);
            bool hasLocalHeaderDisk = forCentralHeader && !(header.LocalHeaderDisk < 0xFFFF);

            // At most 8 + 8 + 8 + 4 = 28 bytes.
            int headerSize = (hasSize64 ? 8 : 0) + (hasCompressedSize64 ? 8 : 0) +
                             (hasLocalHeaderOffset ? 8 : 0) + (hasLocalHeaderDisk ? 4 : 0);

            // With no saturated field, no Zip64 field is written at all.
            if (headerSize == 0)
                return 0;

            // The spec says writers must write fields in uncompressed size, compressed size, local file info
            writer.Write(Zip64Signature);
            writer.Write((ushort)headerSize);

            // The order must match what Read expects: uncompressed size, compressed size, offset,
            // disk.
            if (hasSize64)
                writer.Write((ulong)header.UncompressedSize);
            if (hasCompressedSize64)
                writer.Write((ulong)header.CompressedSize);
            if (hasLocalHeaderOffset)
                writer.Write((ulong)header.LocalHeaderOffset);
            if (hasLocalHeaderDisk)
                writer.Write(header.LocalHeaderDisk);

            return (short)(headerSize + 4);
        }
    }
}
