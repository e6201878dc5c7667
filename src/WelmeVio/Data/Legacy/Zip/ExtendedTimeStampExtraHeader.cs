/*
 * Handles the extended timestamp extra field: a flags byte followed by one 4-byte Unix time for
 * each flagged date, in the order modified, accessed, created. Reading skips the modification time
 * and fills the access and creation dates only from the local header and only while they are still
 * unset. Writing emits every flagged time in the local header but only the modification time in
 * the central header, whose flags still announce the dates present locally. One instance is
 * shared, as CreateInstance returns itself.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Dates;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class ExtendedTimeStampExtraHeader : ExtraHeader
    {
        public const short ExtendedTimeStampSignature = 0x5455;

        /// <summary>
        /// Bit values within the flags byte.
        /// </summary>
        private const byte LastModifiedFlag = 0x01;
        private const byte LastAccessedFlag = 0x02;
        private const byte CreationFlag = 0x04;

        public ExtendedTimeStampExtraHeader()
            : base(ExtendedTimeStampSignature)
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

            if (size < 1)
                throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");

            // Flags come from the first byte; offset and size then move past it so each size check
            // below sees only the remaining bytes.
            bool hasLastModified = (data[offset] & LastModifiedFlag) == LastModifiedFlag;
            bool hasLastAccess = (data[offset] & LastAccessedFlag) == LastAccessedFlag;
            bool hasCreationTime = (data[offset] & CreationFlag) == CreationFlag;
            offset++;
            size--;

            // The spec says that the local header always contains the LastModified and no other fields.
            // But it seems some zip implementations don't respect this.

            if (hasLastModified) // should be always
            {
                // The modification time is checked and skipped; the item's modified date is not
                // set here.
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");
                offset += 4;
                size -= 4;
            }
            // Central copies carry at most the modification time, so access and creation are
            // parsed only from the local header.
            if (hasLastAccess && !fromCentralHeader) // must validate
            {
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");
                // A date already assigned (anything other than DateTime.MinValue) is kept; this
                // field only fills gaps.
                if (header.LastAccessedDateTime == DateTime.MinValue)
                    header.LastAccessedDateTime = Dates.FromUnixDateTime(BitConverter.ToUInt32(data, offset));
                offset += 4;
                size -= 4;
            }
            if (hasCreationTime && !fromCentralHeader) // must validate
            {
                if (size < 4)
                    throw new InvalidZipStructureException("The Extended TimeStamp extra header's reported size is too small.");
                if (header.CreationDateTime == DateTime.MinValue)
                    header.CreationDateTime = Dates.FromUnixDateTime(BitConverter.ToUInt32(data, offset));
                offset += 4;
                size -= 4;
            }

            return true; // volatile
        }

        public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(ExtendedTimeStampSignature);

            if (forCentralHeader)
            {
                // The spec says that the central header must contain the LastModified only.
                writer.Write((short)5);

                // DateTime.MinValue means unset, so such a date leaves its flag clear.
                byte flags = LastModifiedFlag;
                if (header.LastAccessedDateTime != DateTime.MinValue)
                    flags |= LastAccessedFlag;
                if (header.CreationDateTime != DateTime.MinValue)
                    flags |= CreationFlag;
                writer.Write(flags);
                writer.Write(Dates.ToUnixDateTime(header.LastModifiedDateTime));
                // 4 bytes of signature and size plus 5 data bytes.
                return 9;
            }
            else
            {
                byte flags = LastModifiedFlag;
                // Data size is 1 flag byte plus 4 for the modification time, then 4 more per set
                // date; with both dates set it is 13 and the method returns 17.
                short size = 5;
                if (header.LastAccessedDateTime != DateTime.MinValue)
                {
                    flags |= LastAccessedFlag;
                    size += 4;
                }
                if (header.CreationDateTime != DateTime.MinValue)
                {
                    flags |= CreationFlag;
                    size += 4;
                }

                writer.Write(size);
                writer.Write(flags);
                writer.Write(Dates.ToUnixDateTime(header.LastModifiedDateTime));
                if ((flags & LastAccessedFlag) == LastAccessedFlag)
                    writer.Write(Dates.ToUnixDateTime(header.LastAccessedDateTime));
                if ((flags & CreationFlag) == CreationFlag)
                    writer.Write(Dates.ToUnixDateTime(header.CreationDateTime));
                // Adds the 4-byte signature and size prefix to the data size.
                return (short)(size + 4);
            }
        }
    }
}
