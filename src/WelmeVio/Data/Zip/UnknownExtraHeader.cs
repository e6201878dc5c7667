/*
 * Keeps the raw payload of an extra field that is not otherwise recognized, so it can be written
 * back unchanged. Local and central payloads are stored separately, and each is set by Read for
 * its own record kind. Write emits the signature, the length and the bytes for the requested kind.
 * Because the object carries per-item data, CreateInstance refuses to use it as a shared template.
 */
using WelmeVio.Data.Utils.Exceptions;
using System;
using System.IO;

namespace WelmeVio.Data.Zip
{
    internal class UnknownExtraHeader : ExtraHeader
    {
        private byte[]
            m_localData = null,
            m_centralData = null;

        public UnknownExtraHeader(short signature) : base(signature) { }

        public override ExtraHeader CreateInstance(ItemHeader header)
        {
            throw new NotSupportedException("An UnknownExtraHeader cannot be used as a template.");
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

            // Each call replaces the buffer for its record kind. A zero size still stores an empty
            // array, which is different from the null left when that kind was never read.
            if (fromCentralHeader)
            {
                m_centralData = new byte[size];

                if (size > 0)
                    Array.Copy(data, offset, m_centralData, 0, size);
            }
            else
            {
                m_localData = new byte[size];

                if (size > 0)
                    Array.Copy(data, offset, m_localData, 0, size);
            }

            return true;
        }

        public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            if (writer == null)
                throw new ArgumentNullException("writer");

            byte[] buffer = (forCentralHeader ? m_centralData : m_localData);

            // Null means no payload of this kind was read, so nothing is written and 0 bytes are
            // reported; an empty array still writes the 4-byte prefix.
            if (buffer == null)
                return 0;

            writer.Write(Signature);
            writer.Write((short)buffer.Length); // Maximum extra field size = 65535.

            if (buffer.Length > 0)
                writer.Write(buffer);

            return (short)(buffer.Length + 4);
        }
    }
}
