/*
 * Stores a cloud object's storage size, MD5 hash and version id in a versioned binary layout, with
 * a stream form that adds a trailing MD5 checksum. WriteToStream writes the record from position
 * 0, hashes the stream and appends the hash at the end. FromStream reads the record back and
 * hashes exactly the bytes it consumed. It then reads the stored hash and rejects the stream if
 * bytes remain or the hashes differ. Both sides encode the version id as UTF-8 and leave the
 * stream open.
 */
using System;
using System.IO;
using System.Text;
using WelmeVio.Chunking;
using WelmeVio.Cloud;

namespace WelmeVio.CloudDirectories
{
    class CloudIdObjectFields
    {
        const int CurrentVersion = 0;
        readonly int _storageSize;
        readonly HashMD5 _hashMD5;
        readonly string _versionId;

        public int StorageSize => _storageSize;
        public HashMD5 HashMD5 => _hashMD5;
        public string VersionId => _versionId;

        public CloudIdObjectFields(int storageSize, HashMD5 hashMD5, string versionId)
        {
            _storageSize = storageSize;
            _hashMD5 = hashMD5;
            // Null becomes empty because BinaryWriter.Write(string) throws on null, so a null id
            // comes back from a round trip as an empty string.
            _versionId = string.IsNullOrEmpty(versionId) ? string.Empty : versionId;
        }

        // warning: the file format is highly sensitive! if implementation changes, be sure to update CurrentVersion const
        public void WriteToBinary(BinaryWriter bw)
        {
            bw.Write(CurrentVersion);
            bw.Write(_storageSize);
            _hashMD5.WriteToBinary(bw);
            bw.Write(_versionId);
        }

        // warning: the file format is highly sensitive! if implementation changes, be sure to update CurrentVersion const
        public static CloudIdObjectFields ReadFromBinary(BinaryReader br)
        {
            int version = br.ReadInt32();
            // Versions up to CurrentVersion are accepted and read with the same layout; only newer
            // ones are refused.
            if (version > CurrentVersion)
            {
                throw new ApplicationException(string.Format("{0}: Unsupported file format version {1} > {2}", nameof(CloudIdObjectFields), version, CurrentVersion));
            }

            var storageSize = br.ReadInt32();
            var hashMD5 = HashMD5.ReadFromBinary(br);
            var versionId = br.ReadString();

            return new CloudIdObjectFields(storageSize, hashMD5, versionId);
        }


        public static CloudIdObjectFields FromStream(MemoryStream ms, CloudObjectName objectName)
        {
            ms.Position = 0;

            CloudIdObjectFields info;
            HashMD5 actualHash, readHash;

            try
            {
                // leaveOpen is true so disposing the reader does not close ms, whose Position and
                // Length are still checked afterwards.
                using (var br = new BinaryReader(ms, new UTF8Encoding(), true))
                {
                    info = CloudIdObjectFields.ReadFromBinary(br);

                    if (!ms.TryGetBuffer(out ArraySegment<byte> buffer))
                        throw new InvalidOperationException("UNEXPECTED");

                    // The hash covers the buffer from its start up to the current position, which
                    // is exactly the record bytes just read, not the stored hash that follows.
                    actualHash = HashMD5.Compute(new MemoryStream(buffer.Array, buffer.Offset, (int)ms.Position));
                    readHash = HashMD5.ReadFromBinary(br);
                }
            }
            catch (Exception ex)
            {
                // Any failure inside, including a non-exposable buffer or a truncated stream, is
                // reported as an invalid object with the length and position reached.
                throw new CloudRootObjectInvalidException(objectName, ms.Length, ms.Position, ex);
            }

            if (ms.Position != ms.Length)
            {
                throw new CloudRootObjectInvalidException(objectName, ms.Length, ms.Position);
            }

            if (actualHash != readHash)
            {
                throw new CloudRootObjectInvalidException(objectName, $"Hash values do not match: {actualHash} != {readHash}");
            }

            return info;
        }

        public void WriteToStream(MemoryStream ms)
        {
            ms.Position = 0;

            using (var bw = new BinaryWriter(ms, new UTF8Encoding(), true))
            {
                this.WriteToBinary(bw);

                var hash = HashMD5.Compute(ms);

                ms.Position = ms.Length;
                hash.WriteToBinary(bw);
            }

            ms.Flush();
            ms.Position = 0;
        }
    }
}
