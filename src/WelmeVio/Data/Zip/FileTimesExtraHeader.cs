using WelmeVio.Data.Utils.Exceptions;
using System;
using System.IO;

namespace WelmeVio.Data.Zip
{
    internal class FileTimesExtraHeader : ExtraHeader
    {
        public const short FileTimesSignature = 0x0A;

        private const short FileTimesTag = 0x01;

        public FileTimesExtraHeader() : base(FileTimesSignature) { }

        public override ExtraHeader CreateInstance(ItemHeader header)
        {
            return this; // The ExtraHeader contains no in-memory state and only needs the ItemHeader to read its own fields.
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

            if (size < 4) // In-segment Recovery Signature (Not used) = 4.
                throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

            // The data is a 4-byte reserved field followed by tag, size and data attributes;
            // position counts from offset.
            int position = 4;

            while (position < size)
            {
                if (position + 4 > size) // Need a tag + size field.
                    throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

                short tag = BitConverter.ToInt16(data, offset + position);
                int tagSize = BitConverter.ToUInt16(data, offset + position + 2);

                position += 4;

                // Zip64-mode bug fix for Win7 compatibility (detection).

                if (tag == 0 && tagSize == 0 && size - position == 24)
                {   // Kludge to fix Win7 bug...
                    // A zero tag with zero size followed by exactly 24 bytes is treated as a
                    // file-times attribute spanning those bytes.
                    tag = FileTimesTag;
                    tagSize = (short)(size - position);
                }

                // tagSize is at most 65535, so an attribute running past the field is rejected
                // here instead of being read out of range.
                if (position + tagSize > size)
                    throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

                if (tag == FileTimesTag) // We only support file times. There are 3 times: Write, Access, Create.
                {
                    if (tagSize < 24)
                        throw new InvalidZipStructureException("The FileTimes extra header contains an invalid map size.");

                    // Times are applied only from the central header, and then CanChangeDates is
                    // cleared. Only the first 24 bytes are read, as Windows file times for
                    // modification, access and creation.
                    if (fromCentralHeader)
                    {
                        header.LastModifiedDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + position));
                        header.LastAccessedDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + position + 8));
                        header.CreationDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data, offset + position + 16));
                        header.CanChangeDates = false;
                    }

                    // Skips the whole tagSize, so any bytes after the three times are passed over.
                    position += tagSize;

                    // The additional file times are NEVER valid. Win2003 wants it and does define them, but they are junk. We ignore them.
                }
                else
                {
                    // The other files times do exist. We don't read them but just consider it unknown extra data.
                    position += tagSize;
                }
            }

            return true;
        }

        public override short Write(ItemHeader header, System.IO.BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            if (writer == null)
                throw new ArgumentNullException("writer");

            // The same structure between Local Header and Central Header.

            writer.Write(FileTimesSignature);

            // The payload of 32 is the reserved 4 + tag 2 + size 2 + three 8-byte times; 36 bytes
            // with signature and size.
            if (forCentralHeader)
            {
                writer.Write((short)32); // 4 + 4 + 2 + 2 + 8 + 8 + 8.

                writer.Write((int)0); // No in-segement main archive recovery signature.
                writer.Write(FileTimesTag);
                writer.Write((short)24);

                long fileTime = header.LastModifiedDateTime.ToFileTime();

                writer.Write(fileTime);

                // A missing access or creation time is written as the modification time, so all
                // three slots are always filled.
                if (header.LastAccessedDateTime == DateTime.MinValue)
                    writer.Write(fileTime);
                else
                    writer.Write(header.LastAccessedDateTime.ToFileTime());

                if (header.CreationDateTime == DateTime.MinValue)
                    writer.Write(fileTime);
                else
                    writer.Write(header.CreationDateTime.ToFileTime());

                return 36;
            }
            else
            {
                // The local copy carries only the 4-byte reserved field; 8 bytes with signature
                // and size.
                writer.Write((short)4);
                writer.Write((int)0); // No in-segement main archive recovery signature.

                return 8;
            }
        }
    }
}
