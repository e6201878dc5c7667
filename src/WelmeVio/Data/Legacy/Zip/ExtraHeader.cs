/*
 * Base for zip extra-field handlers: each instance carries the 2-byte signature it handles, reads
 * that field's data into an ItemHeader and writes it back for local or central headers, returning
 * the byte count written.
 */
using System.IO;

namespace WelmeVio.Data.Legacy.Zip
{
    internal abstract class ExtraHeader
    {
        private short m_signature;

        public abstract ExtraHeader CreateInstance(ItemHeader header);

        public abstract bool Read(ItemHeader header, byte[] data, int offset, int size, bool fromCentralHeader);

        public abstract short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader);

        /// <summary>
        /// Being private, it leaves the signature constructor as the only one derived classes can
        /// call.
        /// </summary>
        private ExtraHeader()
        {
        }

        protected ExtraHeader(short signature)
        {
            this.m_signature = signature;
        }

        public short Signature
        {
            get { return m_signature; }
        }

        public virtual bool Volatile
        {
            get { return false; }
        }
    }
}
