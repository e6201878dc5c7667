/*
 * Parses and writes the 7-byte AES extra field of a zip entry: a version, a vendor ID, a one-byte
 * strength code and the entry's real compression method. Reading marks the item header as
 * AES-encrypted and records its strength and compression method; writing emits the field only for
 * AES-encrypted headers. One instance serves every header, since CreateInstance returns itself.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class AesExtraHeader : ExtraHeader
    {
        /// <summary>
        /// 0x9901 exceeds short.MaxValue, so the constructor casts it unchecked and Signature holds
        /// the negative short with the same bit pattern.
        /// </summary>
        public const ushort AesSignature = 0x9901;

        public const short VendorVersion = 2;
        public const short VendorID = 0x4541;  // "AE"

        public AesExtraHeader()
            : base(unchecked((short)AesSignature))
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

            // Layout: version at 0, vendor at 2, strength byte at 4, compression method at 5 and
            // 6.
            if (size < 7)
                throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

            // Parse
            short vendorVersion = BitConverter.ToInt16(data, offset);
            short vendorID = BitConverter.ToInt16(data, offset + 2);
            byte strengthRaw = data[offset + 4];
            short compressionMethod = BitConverter.ToInt16(data, offset + 5);

            // Validate
            if (vendorVersion != VendorVersion && vendorVersion != 1)
                throw new FileSystemNotSupportedException("Unknown AES extra header version.", (FileSystemItem)null);
            if (vendorID != VendorID)
                throw new FileSystemNotSupportedException("Unknown AES extra header vendor ID.", (FileSystemItem)null);

            if (strengthRaw <= 0 || strengthRaw > 3)
                throw new InvalidZipStructureException("The AES extra header contains an invalid strength value.");

            // Strength code to key bits: 1 gives 128, 2 gives 192, 3 gives 256.
            int strength = strengthRaw * 64 + 64;

            // Update
            header.CompressionMethod = (ZipCompressionMethod)(ushort)compressionMethod;
            header.EncryptionMethod = EncryptionMethod.WinZipAes;
            header.EncryptionStrength = strength;

            return true;
        }

        public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (writer == null)
                throw new ArgumentNullException("writer");

            // For other items nothing is written and 0 is returned.
            if (!header.Encrypted || header.EncryptionMethod != EncryptionMethod.WinZipAes)
                return 0;

            writer.Write(Signature);
            writer.Write((short)7);

            writer.Write(VendorVersion);
            writer.Write(VendorID);

            // Inverse of the mapping in Read: 128 gives 1, 192 gives 2, 256 gives 3; strengths
            // below 128 or above 319 give 0 or 4 and throw.
            int strength = (header.EncryptionStrength - 64) / 64;
            if (strength <= 0 || strength > 3)
                throw new FileSystemInternalException("Unexpected encryption strength while writing AES extra header.");
            writer.Write((byte)strength);

            writer.Write((short)(ushort)header.CompressionMethod);

            // 4 bytes of signature and size plus the 7 data bytes.
            return 11;
        }
    }
}
