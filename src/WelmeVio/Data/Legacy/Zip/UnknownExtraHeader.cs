/*
 * Preserves an extra field whose signature has no dedicated handler by keeping its raw bytes,
 * separately for the local and central header, and writing them back unchanged under the same
 * signature. Each Read replaces the bytes for one side, and a side that was never read is omitted
 * on Write.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class UnknownExtraHeader : ExtraHeader
    {
        private byte[] m_localData;
        private byte[] m_centralData;

        public UnknownExtraHeader(short signature)
            : base(signature)
        {
        }

        /// <summary>
        /// Each instance holds one item's bytes, so unlike the handlers that return themselves it
        /// has no shared form.
        /// </summary>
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

            if (fromCentralHeader)
            {
                // The bytes are copied so the stored array is independent of the caller's buffer.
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

            byte[] data = forCentralHeader ? m_centralData : m_localData;
            // Nothing is written and 0 returned when this side had no such field.
            if (data == null)
                return 0;

            writer.Write(Signature);
            writer.Write((short)data.Length);
            if (data.Length != 0)
                writer.Write(data);
            // Raw bytes plus the 4-byte signature and size prefix.
            return (short)(data.Length + 4);
        }
    }
}
