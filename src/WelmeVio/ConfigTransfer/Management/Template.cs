/*
 * Holds one encrypted configuration template and reads or writes it as a binary file. The file is
 * an Int32 version followed by three length-prefixed blocks: template ID, encrypted key and IV,
 * and encrypted config. TemplateSaver builds a template and calls Save; TemplateLoader calls Load
 * and decrypts the blocks. BinaryWriter and BinaryReader both use little-endian Int32, so the
 * lengths round-trip.
 */
using System.IO;

namespace WelmeVio.ConfigTransfer.Management
{
    internal class Template
    {
        private const int CurrentVersion = 1;

        public int Version { get; }
        public byte[] TemplateId { get; }
        public byte[] KeyAndIvEncrypted { get; }
        public byte[] ConfigEncrypted { get; }

        public Template(byte[] templateId, byte[] keyAndIvEncrypted, byte[] configEncrypted)
            : this(CurrentVersion, templateId, keyAndIvEncrypted, configEncrypted)
        {
        }

        private Template(int version, byte[] templateId, byte[] keyAndIvEncrypted, byte[] configEncrypted)
        {
            this.Version = version;
            this.TemplateId = templateId;
            this.KeyAndIvEncrypted = keyAndIvEncrypted;
            this.ConfigEncrypted = configEncrypted;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. For a 16-byte ID the layout is 4 version
        /// bytes + 4 + 16 + 4 + K + 4 + C bytes.
        /// </summary>
        public void Save(string filePath)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            using (var binaryWriter = new BinaryWriter(fileStream))
            {
                binaryWriter.Write(CurrentVersion);
                binaryWriter.Write(this.TemplateId.Length);
                binaryWriter.Write(this.TemplateId);
                binaryWriter.Write(this.KeyAndIvEncrypted.Length);
                binaryWriter.Write(this.KeyAndIvEncrypted);
                binaryWriter.Write(this.ConfigEncrypted.Length);
                binaryWriter.Write(this.ConfigEncrypted);
            }
        }

        /// <summary>
        /// Keeps the version read from the file without checking it. A missing file throws from
        /// FileMode.Open, and bytes after the third block are ignored.
        /// </summary>
        public static Template Load(string filePath)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            using (var binaryReader = new BinaryReader(fileStream))
            {
                var version = binaryReader.ReadInt32();

                var templateId = ReadLengthPrefixed(binaryReader);

                var keyAndIv = ReadLengthPrefixed(binaryReader);

                var config = ReadLengthPrefixed(binaryReader);

                return new Template(version, templateId, keyAndIv, config);
            }
        }

        private static byte[] ReadLengthPrefixed(BinaryReader binaryReader)
        {
            var length = binaryReader.ReadInt32();
            var stream = binaryReader.BaseStream;
            // Rejects negative lengths and lengths beyond the remaining bytes. At position 8 in a
            // 30-byte file, a length of 40 exceeds the 22 bytes left and throws. A length of zero
            // gives an empty array.
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Template file is malformed");
            }

            var data = new byte[length];
            binaryReader.Read(data, 0, length);
            return data;
        }
    }
}
