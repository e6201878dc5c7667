/*
 * Parses and writes the WinZip AES extra field, which marks an item as AES-encrypted and carries
 * the key strength and the item's real compression method. Read checks the 7-byte payload and
 * copies the compression method, the encryption method and the key size in bits into the
 * ItemHeader. Write does the reverse, and emits nothing unless the header is already marked for
 * WinZip AES. The instance keeps no per-item state, so one object can serve every item.
 */
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using System;
using System.IO;

namespace WelmeVio.Data.Zip
{
    internal class AesExtraHeader : ExtraHeader
    {
        public const ushort AesSignature = 0x9901;
        public const short VendorVersion = 0x0002;
        public const short VendorID = 0x4541; //ascii: AE

        /// <summary>
        /// 0x9901 is above short.MaxValue, so the unchecked cast keeps the same 16-bit pattern as a
        /// negative short for the base Signature.
        /// </summary>
        public AesExtraHeader() : base(unchecked((short)AesSignature)) { }

        /// <summary>
        /// Overrides the base default of false.
        /// </summary>
        public override bool Volatile { get { return true; } }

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

            if (size < 7) // Version(2) + Vendor(2) + KeyStrength(1) + Method(2).
                throw new InvalidZipStructureException("The FileTimes extra header's reported size is too small.");

            // Payload layout: version at 0, vendor at 2, one strength byte at 4, and the
            // compression method at 5.
            short version = BitConverter.ToInt16(data, offset);
            short vendor = BitConverter.ToInt16(data, offset + 2);
            byte strength = data[offset + 4];
            short method = BitConverter.ToInt16(data, offset + 5);

            if (version != 0x0001 && version != 0x0002)
                throw new FileSystemNotSupportedException("Unknown AES extra header version.", null);

            if (vendor != AesExtraHeader.VendorID)
                throw new FileSystemNotSupportedException("Unknown AES extra header vendor ID.", null);

            // Strength codes map to key sizes by strength * 64 + 64: 1 gives 128, 2 gives 192 and
            // 3 gives 256 bits.
            if (strength < 1 || strength > 3)
                throw new InvalidZipStructureException("The AES extra header contains an invalid strength value.");

            // Get the strength value in bits.
            int bitStrength = strength * 64 + 64;

            // The method stored here replaces whatever the main header held, so the item's
            // compression method comes from this field.
            header.CompressionMethod = (ZipCompressionMethod)(ushort)method;
            header.EncryptionMethod = EncryptionMethod.WinZipAes;
            header.EncryptionStrength = bitStrength;

            return true;
        }

        public override short Write(ItemHeader header, System.IO.BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            if (writer == null)
                throw new ArgumentNullException("writer");

            if (!header.Encrypted || header.EncryptionMethod != EncryptionMethod.WinZipAes)
                return 0;

            writer.Write(AesSignature);
            // Payload length is 7; with the 2-byte signature and 2-byte length the record takes 11
            // bytes, the value returned below.
            writer.Write((short)7);
            writer.Write(AesExtraHeader.VendorVersion);
            writer.Write(AesExtraHeader.VendorID);

            // Inverse of the mapping in Read: 256 bits gives (256 - 64) / 64 = 3. Integer division
            // means a size below 128, or of 320 and above, falls outside 1..3 and throws.
            int keyStrength = (header.EncryptionStrength - 64) / 64;

            if (keyStrength < 1 || keyStrength > 3)
                throw new FileSystemInternalException("Unexpected encryption strength while writing AES extra header.");

            writer.Write((byte)keyStrength);

            writer.Write((short)header.CompressionMethod);

            return 11;
        }
    }
}
