/*
 * Handles the extended timestamp extra field, which stores Unix-second times behind a flag byte
 * whose bits 0x01, 0x02 and 0x04 announce modification, access and creation times, in that order.
 * Read walks the fields the flag announces and checks the remaining size before each 4-byte value.
 * It fills access and creation times only from local records, and only when the ItemHeader has
 * none yet. Write emits a 9-byte central record with just the modification time, or a local record
 * sized by the times the header holds.
 */
using WelmeVio.Data.Utils.Dates;
using WelmeVio.Data.Utils.Exceptions;
using System;

namespace WelmeVio.Data.Zip
{
    internal class ExtendedTimeStampExtraHeader : ExtraHeader
    {
        public const short ExtendedTimeStampSignature = 0x5455;

        public ExtendedTimeStampExtraHeader() : base(ExtendedTimeStampSignature) { }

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

            if (size < 1) // Flag(1).
                throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");

            // The bits are tested on the flag byte before offset moves past it.
            bool modificationTag = (data[offset] & 0x01) == 0x01;
            bool accessTag = (data[offset] & 0x02) == 0x02;
            bool creationTag = (data[offset] & 0x04) == 0x04;

            offset++;
            size--;

            // The modification time is stepped over, not read, so LastModifiedDateTime is never
            // set from this field.
            if (modificationTag)
            {
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");

                offset += 4;
                size -= 4;
            }

            // Central records are read without consuming access or creation bytes, which matches
            // Write putting only the modification time there.
            if (accessTag && !fromCentralHeader)
            {
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");

                // An existing value wins: the time is set only while the header still holds
                // DateTime.MinValue.
                if (header.LastAccessedDateTime == DateTime.MinValue)
                    header.LastAccessedDateTime = Dates.FromUnixDateTime(BitConverter.ToUInt32(data, offset));

                offset += 4;
                size -= 4;
            }

            if (creationTag && !fromCentralHeader)
            {
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");

                if (header.CreationDateTime == DateTime.MinValue)
                    header.CreationDateTime = Dates.FromUnixDateTime(BitConverter.ToUInt32(data, offset));

                offset += 4;
                size -= 4;
            }

            return true;
        }

        public override short Write(ItemHeader header, System.IO.BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(ExtendedTimeStampSignature);

            if (forCentralHeader)
            {
                // A payload of 5 is the flag byte plus one 4-byte time; the return value of 9 adds
                // the signature and length.
                writer.Write((short)5);

                byte flag = 0x01; // NOTE: we don't support archiving the LastAccessedDateTime nor the CreationDateTime in the central directory. Bad luck. :)
                if (header.LastAccessedDateTime != DateTime.MinValue)
                    flag |= 0x02;

                if (header.CreationDateTime != DateTime.MinValue)
                    flag |= 0x04;

                // Read never consumes access or creation bytes from a central record, so these
                // bits can be set here without their values following.
                writer.Write(flag);

                writer.Write(Dates.ToUnixDateTime(header.LastModifiedDateTime));

                return 9;
            }
            else
            {
                byte flag = 0x01;
                // The size counts the flag plus the modification time and grows by 4 for each
                // optional time; with all three times present it is 13, and the method returns 17.
                short size = 5;

                if (header.LastAccessedDateTime != DateTime.MinValue)
                {
                    flag |= 0x02;
                    size += 4;
                }

                if (header.CreationDateTime != DateTime.MinValue)
                {
                    flag |= 0x04;
                    size += 4;
                }

                writer.Write(size);
                writer.Write(flag);

                writer.Write(Dates.ToUnixDateTime(header.LastModifiedDateTime));

                // The values follow in the same order as the flag bits, which is the order Read
                // expects.
                if ((flag & 0x02) == 0x02)
                    writer.Write(Dates.ToUnixDateTime(header.LastAccessedDateTime));

                if ((flag & 0x04) == 0x04)
                    writer.Write(Dates.ToUnixDateTime(header.CreationDateTime));

                return (short)(size + 4);
            }
        }
    }
}
