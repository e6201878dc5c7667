/*
 * Reads and writes the file-times extra field: 4 reserved bytes followed by tagged records, where
 * tag 1 carries three 8-byte Windows file times for modified, accessed and created. Only the
 * central-header copy sets the item's dates, and doing so also clears CanChangeDates. When
 * writing, the local header gets an empty 4-byte placeholder while the central header gets the
 * full record, with unset dates filled by the modification time.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class FileTimesExtraHeader : ExtraHeader
    {
        public const short FileTimesSignature = 0x000A;

        private const short FileTimesTag = 0x0001;

        public FileTimesExtraHeader()
            : base(FileTimesSignature)
        {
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

            if (size < 4)
                throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

            // Starts after the 4 reserved bytes; each pass reads a 2-byte tag and a 2-byte size,
            // then parses or skips that many bytes.
            int index = 4;
            while (index < size)
            {
                if (index + 4 > size)
                    throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

                short tag = BitConverter.ToInt16(data, offset + index);
                short mapSize = BitConverter.ToInt16(data, offset + index + 2);
                index += 4;

                // A record with tag and size both zero is treated as a times record when exactly
                // 24 bytes follow: for size 32, index is 8 after the record header and 32 minus 8
                // is 24.
                if (tag == 0 && mapSize == 0 && size - index == 24)
                {
                    tag = FileTimesTag;
                    mapSize = (short)(size - index);
                }

                // mapSize is a signed short, so a stored size above 32767 appears negative here.
                if (mapSize < 0)
                    throw new InvalidZipStructureException("The FileTimes extra header contains an invalid map size.");
                if (index + mapSize > size)
                    throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

                if (tag == FileTimesTag)
                {
                    // The record is size-checked in both headers, but its times are taken only
                    // from the central copy.
                    if (mapSize < 24)
                        throw new InvalidZipStructureException("The FileTimes extra header contains an invalid map size.");
                    if (fromCentralHeader)
                    {
                        header.LastModifiedDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + index));
                        header.LastAccessedDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + index + 8));
                        header.CreationDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + index + 16));
                        header.CanChangeDates = false;
                    }
                    index += mapSize; // skip it in either case
                }
                else // unknown tag;
                    index += mapSize;
            }

            return true; // volatile
        }

        public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(FileTimesSignature);

            if (forCentralHeader)
            {
                // Data size 32: 4 reserved, 2 tag, 2 record size and 24 bytes of times.
                writer.Write((short)32);
                // The int literal writes 4 zero bytes, filling the reserved field.
                writer.Write(0); // reserved
                writer.Write(FileTimesTag);
                writer.Write((short)24);
                long fileTime = header.LastModifiedDateTime.ToFileTime();
                writer.Write(fileTime);
                // Unset dates (DateTime.MinValue) are written as the modification time so all
                // three slots hold valid times.
                if (header.LastAccessedDateTime == DateTime.MinValue)
                    writer.Write(fileTime);
                else
                    writer.Write(header.LastAccessedDateTime.ToFileTime());
                if (header.CreationDateTime == DateTime.MinValue)
                    writer.Write(fileTime);
                else
                    writer.Write(header.CreationDateTime.ToFileTime());
                // 32 data bytes plus the 4-byte prefix.
                return 36;
            }
            else
            {
                // Create an empty FileTimes Header to reserve space for the central one.
                writer.Write((short)4);
                writer.Write(0); // reserved
                // The 4-byte prefix plus the 4 reserved bytes.
                return 8;
            }
        }
    }
}
